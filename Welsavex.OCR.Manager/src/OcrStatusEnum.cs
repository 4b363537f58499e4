namespace Welsavex.OCR.Manager
{
  /// <summary>
  /// The status of OCR process.
  /// </summary>
  internal enum OcrStatusEnum
  {
    /// <summary>
    /// To not process file through any OCR engine.
    /// </summary>
    Unprocessed = 0,

    /// <summary>
    /// OCR process is call the 1st times.
    /// </summary>
    OcrFirstAttempt,

    /// <summary>
    /// OCR process is call the 2nd times.
    /// </summary>
    OcrSecondAttempt,

    /// <summary>
    /// Successfully OCR pass all OCR process.
    /// </summary>
    OcrPassed,

    /// <summary>
    /// All OCR process failed.
    /// </summary>
    OcrFailed,

    /// <summary>
    /// Successfully OCR pass all OCR process and has been output to final temp processing file.
    /// </summary>
    OutputToFinalFile,

    /// <summary>
    /// Cannot uncompress the raw image from PDF image.
    /// </summary>
    OcrImageExtractionFailed,

    /// <summary>
    /// The page is a blank page.
    /// </summary>
    BlankPageDetected
  }
}
