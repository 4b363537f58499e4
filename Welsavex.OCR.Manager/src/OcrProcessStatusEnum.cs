/*
 * Worker lifecycle states shared by the Recognize loop, the timers and the pipe handlers; Restart
 * asks the loop to launch again.
 */
using Welsavex.OCR.Definitions;
using Welsavex.Ocr;

namespace Welsavex.OCR.Manager
{
    internal enum OcrProcessStatusEnum
    {
        Stopping = 0,
        Stopped = 1,
        Starting = 2,
        Ready = 3,
        Processing = 4,
        Restart = 5
    }
}
