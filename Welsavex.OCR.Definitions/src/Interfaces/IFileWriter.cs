/*
 * Declares a writer that creates a document, adds pages by file path and closes it.
 */
namespace Welsavex.OCR.Definitions.Interfaces
{
  public interface IFileWriter
  {
    int Debug { get; set; }
    void CreateDocument(string outputFilePath);
    void AddPage(string pageFilePath);
    void CloseDocument();
  }
}
