namespace Welsavex.Shared.Definitions.Enums
{
  /// <summary>
  /// Result of an OCR Worker Thread.
  /// </summary>
  public enum OcrWorkerThreadEventOutcomeEnum
  {
    /// <summary>
    /// Success.
    /// </summary>
    SUCCESS,

    /// <summary>
    /// Exit because an error occured.
    /// </summary>
    FAILURE,

    /// <summary>
    /// Timeout.
    /// </summary>
    TIMEOUT,

    /// <summary>
    /// Cancel because an exception occurred.
    /// </summary>
    EXCEPTION
  }
}
