/*
 * Declares a disposable PDF writer that opens a document with resource, font-sizing, license,
 * language and date settings, adds pages from an image, from recognized words or from both, and
 * places text or image stamps at grid positions.
 */
using System;
using Welsavex.OCR.Definitions.Enums;
using Welsavex.OCR.Definitions.Structs;

namespace Welsavex.OCR.Definitions.Interfaces
{
    public interface IPdfWriter: IDisposable
    {
      int Debug { get; set; }
      void CreateDocument(string outputFilePath, string resourcesFolder, bool useWelsavexImageFontSizing, string license, int languageCode, DateTime tiffCreationDate, string aquaImage);
      void AddPage(string imageFile);
      void AddPage(IWords words);
      void AddPage(string imageFile, IWords words);
      void AddStampToPageAsImage(string stamp, PagePositionEnum position, int fontSize);
      void AddStampToPageAsText(string stamp, PagePositionEnum position, int fontSize);
      void CloseDocument();
      
    }
}
