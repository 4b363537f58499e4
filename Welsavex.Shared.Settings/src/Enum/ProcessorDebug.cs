using System;

namespace Welsavex.Shared.Settings.Enum
{
    /// <summary>
    /// Debug output flags of the OCR worker, combined in the /debug number.
    /// </summary>
    [Flags]
    public enum ProcessorDebug
    {
        OrchestratorLog = 1,
        PreProcessing = 2,
        ErrorLog = 4,
        Debug = 8,
        AppLogging = 16,
        OcrProcess = 32,
        PipeMessages = 64,
        Program = 128,
        LogForMe = 256
    }
}
