namespace Welsavex.OCR.Manager
{
    /// <summary>
    /// The outcome of one page as the worker reports it.
    /// </summary>
    internal enum OcrResultEnum
    {
        Failed = 0,
        Success = 1,
        OutputBlank = 2
    }
}
