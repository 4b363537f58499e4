using System.Collections.Generic;

namespace Welsavex.OCR.Definitions
{
  /// <summary>
  /// The recognised words of a page, in reading order.
  /// </summary>
  public interface IWords : IEnumerable<WordData>
  {
    void Add(WordData word);
  }

  /// <summary>
  /// The recognised lines of a page, in reading order.
  /// </summary>
  public interface ILines : IEnumerable<LineData>
  {
  }
}
