/*
 * Loads an OCR output file and exposes its words and lines.
 */
namespace Welsavex.OCR.Definitions.Interfaces
{
  public interface IOcrOutputParser
  {
    IWords Words { get; }
    ILines Lines { get; }
    void LoadFile(string filePath);
  }
}
