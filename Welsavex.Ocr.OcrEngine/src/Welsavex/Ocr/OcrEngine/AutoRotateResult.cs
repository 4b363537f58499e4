namespace Welsavex.Ocr.OcrEngine
{
    /// <summary>
    /// Page orientation found by AutoRotate.RotateDecision; GetRotationAngleFromResult turns it into
    /// the angle that corrects the page.
    /// </summary>
    internal enum AutoRotateResult
    {
        Degress0 = 0,
        Degress90 = 1,
        Degress180 = 2,
        Unknown = 3,
        Degress270 = 4
    }
}
