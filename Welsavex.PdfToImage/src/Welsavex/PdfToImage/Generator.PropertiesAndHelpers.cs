using System;
using iTextSharp.text.pdf;
using System.IO;
using FreeImageAPI;
using System.Drawing;
using Welsavex.OCR.Definitions.Interfaces;

namespace Welsavex.PdfToImage
{
    /// <summary>
    /// Transforms and creates image files based on PDF documents.
    /// </summary>
    public partial class Generator : IDisposable, IPdfToImage
    {
        #region Functions

        /// <summary>
        /// Runs a specified command line application that will be connected to a new process.
        /// </summary>
        /// <param name="cmd">
        /// The full path to the command line application that should be started.
        /// </param>
        /// <param name="args">
        /// Arguments to be passed to the command line application.  
        /// Argument values should be formatted as per command line application and not Windows Command Prompt.
        /// </param>
        /// <returns>
        /// The exit code provided by the command line application.
        /// 0 generally indicates success.
        /// Any other value indicates a failure of which the degree depends on the command line application.
        /// If an exception occurs within RunProcess the return value will be -1.
        /// </returns>
        private int RunProcess(string cmd, string args)
        {
            int result = 0;
            try
            {
                using (System.Diagnostics.Process p = new System.Diagnostics.Process())
                {
                    p.StartInfo.FileName = cmd;
                    p.StartInfo.Arguments = args;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardError = true;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.CreateNoWindow = true;
                    p.Start();
                    // Standard error is drained in the background, so a tool that writes a lot
                    // to it cannot stall on a full pipe.
                    p.BeginErrorReadLine();
                    string line = string.Empty;
                    string path = string.Empty;
                    // Standard output has to be read to the end before WaitForExit, because a
                    // child that fills the redirected pipe blocks and WaitForExit would then never
                    // return. The text gathered here is not used further.
                    using (StreamReader reader = p.StandardOutput)
                    {
                        while ((line = reader.ReadLine()) != null)
                        {
                            path += line;
                        }
                    }
                    p.WaitForExit();
                    // A zero exit code leaves result at its initial 0. Any other code is passed
                    // back unchanged, so a tool that itself exits with -1 looks the same as an
                    // exception caught below.
                    if (p.ExitCode != 0)
                    {
                        result = p.ExitCode;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure to start or watch the process, such as a missing executable, is
                // reported as -1 rather than thrown.
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Sort images by draw order.  
        /// Order of iTextSharp.text.pdf.parser.FilteredEventListener varies based on version of iTextSharp.dll.  
        /// </summary>
        /// <param name="first">An ImageData object.</param>
        /// <param name="second">An ImageData object.</param>
        /// <returns></returns>
        private static int CompareDrawOrder(ImageData first, ImageData second)
        {
            int result = 0;
            // The result is only -1, 0 or 1, so equal draw orders compare as 0 and the order
            // between such items is left to the sort.
            if (first.drawOrder > second.drawOrder)
            {
                result = 1;
            }
            else if (first.drawOrder < second.drawOrder)
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Write Byte[] to file.
        /// </summary>
        /// <param name="bytes">
        /// Byte[]
        /// </param>
        /// <param name="path">
        /// Target file.
        /// </param>
        /// <returns>
        /// True or False
        /// </returns>
        private bool WriteBytesToFile(byte[] bytes, string path)
        {
            bool flag = false;
            try
            {
                // FileMode.Create truncates an existing file, so a failed write can leave behind a
                // file that is shorter than before or empty.
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite))
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(bytes);
                    writer.Flush();
                }
                // The result is set only after the writer has been flushed and both streams
                // disposed, so true means the bytes reached the stream without an exception.
                flag = true;
            }
            catch (Exception ex)
            {
                ImageConverter.PrintValue(BitmapUtilities.GetExceptionText(ex, 'Ɠ', 384), 565, 596);
                // When bit 16384 is set in renderOptions.MaxBitsPerComponent (the value assigned through
                // DebugOutput), a write failure ends the whole process with exit code -2 instead
                // of returning false.
                if ((renderOptions.MaxBitsPerComponent & 16384) > 0)
                {
                    Environment.Exit(-2);
                }
            }
            return flag;
        }

        #endregion

        /// <summary>
        /// Return the number of pages in the Generator.PdfReader.
        /// </summary>
        public int PageCount
        {
            get { return PdfReader.NumberOfPages; }
        }
        /// <summary>
        /// Is the PDF file a JBIG2 embedded file?
        /// </summary>
        public Boolean ContainsJBIG2
        {
            get
            {
                return renderOptions.ContainsJBIG2;
            }
            set
            {
                renderOptions.ContainsJBIG2 = value;
            }
        }

        /// <summary>
        /// Does the page contain visible text?
        /// </summary>
        /// <param name="pageNumber">
        /// The page number to query.
        /// </param>
        /// <returns>
        /// True or False.  
        /// True if the page contains visible text.
        /// </returns>
        public bool ContainsVisibleText(int pageNumber)
        {
            // Pages with no entry are reported as having no visible text, so page numbers out of
            // range return false and do not throw.
            if (!this.pageFlags.TryGetValue(pageNumber, out bool result))
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Does the page contain OCR text overlay.
        /// </summary>
        /// <param name="pageNumber">
        /// The page to query.
        /// </param>
        /// <returns>
        /// True or False.  
        /// True if the page contains OCR text overlay.
        /// </returns>
        public bool ContainsHiddenText(int pageNumber)
        {
            // Like ContainsVisibleText, a missing entry yields false rather than an exception.
            if (!this.renderOptions.PageFlags.TryGetValue(pageNumber, out bool ft))
            {
                ft = false;
            }
            return ft;
        }

        /// <summary>
        /// The path to the source file used to create the Generator.PdfFile.
        /// </summary>
        public string SourceFilePath
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// The working resource folder where executables and libraries can be found.
        /// </summary>
        public string ResourceFolder
        {
            get { return renderOptions.ResourceFolder; }
            set { renderOptions.ResourceFolder = value; }
        }

        /// <summary>
        /// An iTextSharp.text.pdf.PdfReader object based on the PDF file. 
        /// </summary>
        public PdfReader PdfReader
        {
            get { return pdfReader; }
        }
        /// <summary>
        /// Temp folder location for temporary files.
        /// </summary>
        public string TempFolder
        {
            get { return tempFolder; }
            set { tempFolder = value; }
        }
        /// <summary>
        /// Sets the debug output level.
        /// </summary>
        public Int32 DebugOutput
        {
            set
            {
                renderOptions.MaxBitsPerComponent = value;
            }
        }

        /// <summary>
        /// Should existing invisible text be removed?
        /// </summary>
        public Boolean RemoveExistingText { get { return this.removeExistingText; } set { this.removeExistingText = value; } }

        /// <summary>
        /// Clean up of images.
        /// </summary>
        private void ClearImages()
        {
            // With a null list there is nothing to release, so this is a no-op.
            if (this.renderOptions.Images != null)
            {
                foreach (ImageData im in this.renderOptions.Images)
                {
                    im.Dispose();
                }
                // The list is cleared after each item is disposed, so a second call does not
                // dispose the same images again.
                this.renderOptions.Images.Clear();
            }
        }

        /// <summary>
        /// Disposal of object.
        /// </summary>
        public void Dispose()
        {
            // Images are released before the reader is closed. The field is then set to null, so
            // PdfReader and PageCount are not usable after Dispose.
            ClearImages();
            ImageConverter.ImageUtilities.Converters.CloseReader(this.pdfReader, 640, 659);
            this.pdfReader = null;
        }

        /// <summary>
        /// Checks the kind of a PdfObject.
        /// </summary>
        /// <param name="value">
        /// PdfObject
        /// </param>
        /// <returns>
        /// True or False
        /// </returns>
        private static bool CheckPdfObject(PdfObject value)
        {
            return ImageConverter.ImageUtilities.CheckObjectKind(value, 649, '˷');
        }

        /// <summary>
        /// Is the image null?
        /// </summary>
        /// <param name="bitmap">
        /// FIBITMAP
        /// </param>
        /// <param name="key1">
        /// Selector key.
        /// </param>
        /// <param name="key2">
        /// Selector key.
        /// </param>
        /// <returns>
        /// True or False
        /// </returns>
        static internal bool IsBitmapEmpty(ref FIBITMAP bitmap, short key1, short key2)
        {
            bool r;
            // The bitmap is inspected only when key1 XOR key2 equals 59. Any other pair reports
            // the bitmap as empty without looking at it.
            switch ((key2 ^ key1) - 59)
            {
                case 0:
                    r = bitmap.IsNull;
                    break;
                default:
                    r = true;
                    break;
            }
            return r;
        }

        /// <summary>
        /// Unloads memory.
        /// </summary>
        /// <param name="bitmap">
        /// FIBITMAP
        /// </param>
        /// <param name="key1">
        /// Selector key.
        /// </param>
        /// <param name="key2">
        /// Selector key.
        /// </param>
        static internal void UnloadBitmap(FIBITMAP bitmap, int key1, char key2)
        {
            // FreeImage.Unload runs only when key1 XOR key2 equals 127. Any other pair silently
            // leaves the bitmap loaded.
            switch ((key2 ^ key1) - 127)
            {
                case 0:
                    FreeImage.Unload(bitmap);
                    break;
            }
        }

        /// <summary>
        /// Return x or y depending on arguments.
        /// </summary>
        /// <param name="point">
        /// Point
        /// </param>
        /// <param name="key1">
        /// Selector key.
        /// </param>
        /// <param name="key2">
        /// Selector key.
        /// </param>
        /// <returns></returns>
        static internal int GetPointCoordinate(ref Point point, char key1, short key2)
        {
            int r;
            // A difference of 0 selects X and 1 selects Y. Any other pair returns 0, which cannot
            // be told apart from a real coordinate of 0.
            switch ((key1 ^ key2) - 98)
            {
                case 0:
                    r = point.X;
                    break;
                case 1:
                    r = point.Y;
                    break;
                default:
                    r = 0;
                    break;
            }
            return r;
        }

        /// <summary>
        /// Return PDFReader page rotation value.
        /// </summary>
        /// <param name="reader">
        /// PdfReader
        /// </param>
        /// <param name="page">
        /// Page number.
        /// </param>
        /// <param name="key1">
        /// Selector key.
        /// </param>
        /// <param name="key2">
        /// Selector key.
        /// </param>
        /// <returns></returns>
        static internal int GetPageRotation<T0>(T0 reader, int page, int key1, char key2) where T0 : PdfReader
        {
            int r;
            // The reader is queried only when key1 XOR key2 equals 92. Otherwise 4 is returned
            // without touching the reader or checking the page number.
            switch ((key2 ^ key1) - 92)
            {
                case 0:
                    r = reader.GetPageRotation(page);
                    break;
                default:
                    r = 4;
                    break;
            }
            return r;
        }

        /// <summary>
        /// Rectangle width, height, left or bottom depending on arguments.
        /// </summary>
        /// <param name="rect">
        /// Rectangle
        /// </param>
        /// <param name="key1">
        /// Selector key.
        /// </param>
        /// <param name="key2">
        /// Selector key.
        /// </param>
        /// <returns></returns>
        static internal int GetRectangleValue(ref Rectangle rect, short key1, char key2)
        {
            int r;
            // Results 0 to 3 select Width, Height, Left and Bottom. Any other pair returns 6,
            // which could also be a genuine measurement.
            switch ((key2 ^ key1) - 104)
            {
                case 0:
                    r = rect.Width;
                    break;
                case 1:
                    r = rect.Height;
                    break;
                case 2:
                    r = rect.Left;
                    break;
                case 3:
                    r = rect.Bottom;
                    break;
                default:
                    r = 6;
                    break;
            }
            return r;
        }

        /// <summary>
        /// Is the target object null or empty?
        /// </summary>
        /// <typeparam name="T0">
        /// Target object T0 : class
        /// </typeparam>
        /// <param name="value">
        /// T0
        /// </param>
        /// <param name="key1">
        /// Selector key.
        /// </param>
        /// <param name="key2">
        /// Selector key.
        /// </param>
        /// <returns></returns>
        static internal bool IsNullOrEmptyString<T0>(T0 value, short key1, short key2) where T0 : class
        {
            bool r;
            // Only a difference of 0 performs the cast to string, which throws
            // InvalidCastException if value is some other class. Every other key pair returns
            // false, even for null.
            switch ((key2 ^ key1) - 22)
            {
                case 0:
                    r = string.IsNullOrEmpty((string)(object)value);
                    break;
                default:
                    r = false;
                    break;
            }
            return r;
        }

        /// <summary>
        /// Copy memory at unmanaged pointer to byte array address.
        /// </summary>
        /// <param name="source">
        /// IntPtr
        /// </param>
        /// <param name="destination">
        /// byte[]
        /// </param>
        /// <param name="startIndex">
        /// Start index in the destination.
        /// </param>
        /// <param name="length">
        /// Number of bytes to copy.
        /// </param>
        /// <param name="key1">
        /// Selector key.
        /// </param>
        /// <param name="key2">
        /// Selector key.
        /// </param>
        static internal void CopyToBuffer(IntPtr source, byte[] destination, int startIndex, int length, char key1, char key2)
        {
            // The copy happens only when key1 XOR key2 equals 51. With any other pair the
            // destination is left unchanged and no error is raised.
            switch ((key1 ^ key2) - 51)
            {
                case 0:
                    // Marshal.Copy does not check the unmanaged source, so length bytes must be
                    // readable there. The call also throws if startIndex plus length goes past the
                    // end of destination.
                    global::System.Runtime.InteropServices.Marshal.Copy(source, destination, startIndex, length);
                    break;
            }
        }

        /// <summary>
        /// Returns the invariant culture information.
        /// </summary>
        /// <param name="key1">
        /// Selector key.
        /// </param>
        /// <param name="key2">
        /// Selector key.
        /// </param>
        /// <returns></returns>
        static internal global::System.Globalization.CultureInfo GetInvariantCulture(char key1, int key2)
        {
            global::System.Globalization.CultureInfo r;
            // Any key pair other than a difference of 0 returns null, so callers passing the
            // result on as a format provider get the current culture's behaviour instead.
            switch ((key2 ^ key1) - 61)
            {
                case 0:
                    r = System.Globalization.CultureInfo.InvariantCulture;
                    break;
                default:
                    r = null;
                    break;
            }
            return r;
        }

        /// <summary>
        /// Resolve a PdfObject through the PdfReader.
        /// </summary>
        /// <typeparam name="T0">
        /// PdfObject
        /// </typeparam>
        /// <param name="value">
        /// T0
        /// </param>
        /// <param name="key1">
        /// Selector key.
        /// </param>
        /// <param name="key2">
        /// Selector key.
        /// </param>
        /// <returns></returns>
        static internal PdfObject ResolvePdfObject<T0>(T0 value, char key1, short key2) where T0 : PdfObject
        {
            PdfObject r;
            // Only a difference of 0 resolves through PdfReader.GetPdfObject. Other pairs return
            // null, as they do when the object itself cannot be resolved.
            switch ((key2 ^ key1) - 116)
            {
                case 0:
                    r = PdfReader.GetPdfObject(value);
                    break;
                default:
                    r = null;
                    break;
            }
            return r;
        }
    }
}
