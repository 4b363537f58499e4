namespace Welsavex.OCR.Definitions.Interfaces
{
  public interface IPdfToImage
  {
    /// <summary>
    /// Page numbers are passed straight to the PdfReader, which numbers pages from 1.
    /// </summary>
    bool CreatePageImage(int pageNumber, string output);
    /// <summary>
    /// Visible and hidden text are checked apart, so a page with only an invisible text layer can
    /// be told from one with printed text.
    /// </summary>
    bool ContainsVisibleText(int pageNumber);
    bool ContainsHiddenText(int pageNumber);
    int PageCount { get; }
    iTextSharp.text.pdf.PdfReader PdfReader { get; }

    /// <summary>
    /// Debug output
    /// </summary>
    int DebugOutput { set; }

    /// <summary>
    /// Temporary jp2 folder
    /// </summary>
    string TempFolder { set; }

    /// <summary>
    /// Tiff library resource folder
    /// </summary>
    string ResourceFolder { set; }

    /// <summary>
    /// Write-only option applied when page images are created.
    /// </summary>
    bool RemoveExistingText { set; } 
    
    void Dispose();

    bool ContainsJBIG2 { get; set; }
  }
}
