/*
 * Wraps one Controller that the object owns: every property and method forwards to it, so the
 * language, page range, output switches and page count live in the Controller. Reading a source
 * passes true to ReadSource for PDF and false for TIFF and BMP. Recognize takes the pre-processing
 * options, and the page text, words and image are read back by page number. The Save methods hand
 * the Controller's PDF, text or RTF output file to SaveOutput along with the target name.
 * PageCompleted is re-raised from the Controller's event, and Dispose disposes the Controller.
 */
using System;
using System.Drawing;

using Welsavex.OCR.Definitions;
using Welsavex.OCR.Manager;

namespace Welsavex.OCR.Api
{
    /// <summary>
    /// Raised when a page has been recognised.
    /// </summary>
    public delegate void PageCompletedEventHandler(int pageNumber, bool textAvailable, bool imageAvailable, bool blankPage);

    /// <summary>
    /// Reads a TIFF, BMP or PDF source and recognises its pages through the Controller.
    /// </summary>
    public class Ocr : IDisposable
    {
        private Controller _controller = new Controller();

        public event PageCompletedEventHandler PageCompleted;

        public Ocr()
        {
            // Forwards each Controller PageCompleted to this object's subscribers; when none are
            // attached, the null-conditional call skips it and the event is dropped.
            _controller.PageCompleted += (page, text, image, blank) => PageCompleted?.Invoke(page, text, image, blank);
        }

        public string ResourceFolder { get { return _controller.ResourceFolder; } set { _controller.ResourceFolder = value; } }
        public string License { get { return _controller.LicenseString; } set { _controller.LicenseString = value; } }
        /// <summary>
        /// The Controller stores the language as an int, and the casts keep the number unchanged:
        /// Russian_English goes in as 7 and comes back as Russian_English.
        /// </summary>
        public SupportedLanguages Language { get { return (SupportedLanguages)_controller.Language; } set { _controller.Language = (int)value; } }
        public int StartPage { get { return _controller.StartPage; } set { _controller.StartPage = value; } }
        public int EndPage { get { return _controller.EndPage; } set { _controller.EndPage = value; } }
        public bool EnablePdfOutput { get { return _controller.EnablePdfOutput; } set { _controller.EnablePdfOutput = value; } }
        public bool EnableTextOutput { get { return _controller.EnableTextOutput; } set { _controller.EnableTextOutput = value; } }
        public bool EnableRtfOutput { get { return _controller.EnableRtfOutput; } set { _controller.EnableRtfOutput = value; } }
        /// <summary>
        /// Despite its name this is an int, passed unchanged to the Controller's DebugOutput.
        /// </summary>
        public int EnableDebugOutput { get { return _controller.DebugOutput; } set { _controller.DebugOutput = value; } }
        public int NumberPages { get { return _controller.NumberPages; } }

        /// <summary>
        /// TIFF and BMP share the same ReadSource call with false; only ReadPDFSource passes true.
        /// </summary>
        public bool ReadTIFFSource(string fileName) { return _controller.ReadSource(fileName, false); }
        public bool ReadPDFSource(string fileName) { return _controller.ReadSource(fileName, true); }
        public bool ReadBMPSource(string fileName) { return _controller.ReadSource(fileName, false); }

        public bool Recognize(PreProcessor preProcessor)
        {
            return _controller.Recognize(preProcessor);
        }

        public Image GetPageImage(int pageNumber) { return _controller.GetPageImage(pageNumber); }
        /// <summary>
        /// The one-argument overload sends Rectangle.Empty as the region, while the two-argument
        /// overload passes the caller's rectangle.
        /// </summary>
        public string ReadPageString(int pageNumber) { return _controller.ReadPageString(pageNumber, Rectangle.Empty); }
        public string ReadPageString(int pageNumber, Rectangle region) { return _controller.ReadPageString(pageNumber, region); }
        public Words ReadPageWords(int pageNumber) { return _controller.ReadPageWords(pageNumber); }

        /// <summary>
        /// Each Save method picks the Controller's output file for its format and passes it to
        /// SaveOutput with the target name and the overwrite flag.
        /// </summary>
        public bool SavePDFOutput(string fileName, bool overwrite) { return _controller.SaveOutput(_controller.PdfOutputFile, fileName, overwrite); }
        public bool SaveTextOutput(string fileName, bool overwrite) { return _controller.SaveOutput(_controller.TextOutputFile, fileName, overwrite); }
        public bool SaveRTFOutput(string fileName, bool overwrite) { return _controller.SaveOutput(_controller.RtfOutputFile, fileName, overwrite); }

        public void DeleteTemporaryFiles() { _controller.DeleteTemporaryFiles(); }

        public void Dispose() { _controller.Dispose(); }
    }
}
