namespace Welsavex.OCR.Definitions.Enums
{
  /// <summary>
  /// Output formats, valued with the engine's format numbers.
  /// </summary>
  public enum OutputFormatEnum
  {
    ToFile = 0x0000,
    ToText = 0x0002,
    ToRTF = 0x0008,
    TableText = 0x0100,
    ToHtml = 0x2000,
    ToHocr = 0x4000
  }
}
