/*
 * Tells a stamp given as text apart from one given as an image.
 */
namespace Welsavex.OCR.Definitions.Enums
{
  public enum StampType
  {
    Text = 0,
    Image = 1
  }
}
