namespace Welsavex.Ocr.OcrEngine
{
    /// <summary>
    /// Bits of the debug value (DebugOutput) that choose what the engine code writes to the console.
    /// </summary>
    internal enum DebugMask
    {
        AllLevels = 1,
        WordDetails = 2,
        Errors = 8,
        Exceptions = 16,
        Images = 32
    }
}
