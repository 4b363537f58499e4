/*
 * Nine page positions on a three-by-three grid, numbered row by row from top left, so BottomCenter
 * is 2 × 3 + 1 = 7.
 */
namespace Welsavex.OCR.Definitions.Enums
{
  public enum PagePositionEnum
  {
    TopLeft = 0,
    TopCenter = 1,
    TopRight = 2,
    CenterLeft = 3,
    Center = 4,
    CenterRight = 5,
    BottomLeft = 6,
    BottomCenter = 7,
    BottomRight = 8
  }
}
