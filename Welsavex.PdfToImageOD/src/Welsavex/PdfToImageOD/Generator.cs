/*
 * Renders a single PDF page to a TIFF image file. It wraps a Parser built from the source path and
 * the PdfReader. For each page, CreatePageImage asks the parser for page details and may write a
 * text-stripped copy of the page to a temp file. It then clamps the page DPI between the minimum
 * and maximum resolution, has ImageWriter render into the temp folder, and copies the resulting
 * .tiff to the output path. TempFolder should be set before rendering, because every temp path is
 * built from it, and the bits of DebugOutput decide error printing and temp-file cleanup.
 */
using System;
using System.IO;
using Welsavex.OCR.Definitions.Interfaces;
using iTextSharp.text.pdf;
using iTextSharp.text;

namespace Welsavex.PdfToImageOD
{
    public class Generator : IPdfToImage
    {
        private string ResourcePath;
        private Parser pdfParser;
        private string tempFileName;
        private int m_startPage;
        private int minRes;
        private int maxRes;
        private bool m_includeTextInImage;
        private int m_endPage;
        private string m_tempFolder;
        private int debugOutput;

        /// <summary>
        /// The 200/500/false defaults are overwritten by the arguments a few lines down, so the
        /// caller's values take effect; the reader is handed to the Parser together with the source
        /// path.
        /// </summary>
        public Generator(string source, int startPage, int endPage, int minResolution, int maxResolution, bool includeText, PdfReader r)
        {
            tempFileName = string.Empty;
            minRes = 200;
            maxRes = 500;
            m_includeTextInImage = false;

            StartPage = startPage;
            m_endPage = endPage;
            tempFileName = string.Empty;
            MinResolution = minResolution;
            MaxResolution = maxResolution;
            m_includeTextInImage = includeText;

            pdfParser = new Parser(source, r);
        }

        public bool CreatePageImage(int pageNumber, string output)
        {
            int resolution;
            bool pageParsedSuccessfully = false;

            // For folder "C:\t" and page 7 this gives "C:\t\7.tmp"; the same path is deleted by
            // CleanTempFiles at the end.
            string tempImageFile = m_tempFolder + System.IO.Path.DirectorySeparatorChar + pageNumber + ".tmp";
            // A page that is not written to the temp file is rendered from the source itself.
            string pageSource = pdfParser.SourceFilePath;
            int sourcePage = pageNumber;

            try
            {
                // Retrieve page details from PDF
                pageParsedSuccessfully = pdfParser.GetPageDetails(pageNumber);

                // Stripping is attempted only when page details were read and text is to be left
                // out of the image.
                if (pageParsedSuccessfully && !m_includeTextInImage)
                {
                    pageParsedSuccessfully = pdfParser.StripPdfText(tempImageFile, pageNumber, StartPage);
                    // Only when stripping succeeded and RemoveExistingText is false does rendering
                    // switch to page 1 of the temp file; in every other case the original source
                    // page is rendered.
                    if (pageParsedSuccessfully && !pdfParser.RemoveExistingText)
                    {
                        pageSource = tempImageFile;
                        sourcePage = 1;
                    }
                }

                if (pageParsedSuccessfully)
                {
                    // Set image resolution
                    resolution = ParserUtilities.Max(MinResolution, pdfParser.PageDpi);
                    resolution = ParserUtilities.Min(MaxResolution, resolution);

                    // Generate image of the same resolution of input
                    pageParsedSuccessfully = (ImageWriter.GeneratePageImage(sourcePage, pageSource, m_tempFolder, resolution, pdfParser.BitsPerComponent, true, tempFileName) == Definitions.RTN_OK);
                }
                else
                {
                    // Reached when page details or stripping failed; it renders at a fixed 300 DPI
                    // and 24 bits, from the original source, because pageSource only changes after
                    // a successful strip.
                    pageParsedSuccessfully = (ImageWriter.GeneratePageImage(sourcePage, pageSource, m_tempFolder, 300, 24, true, tempFileName) == Definitions.RTN_OK);
                }

                if (pageParsedSuccessfully)
                {
                    // Copy latest version of Tiff to destination
                    File.Copy(m_tempFolder + System.IO.Path.DirectorySeparatorChar + sourcePage.ToString("000000") + ".tiff", output, true);

                    if (!File.Exists(output))
                    {
                        pageParsedSuccessfully = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Every exception becomes a false return; bit 0x100 only controls whether the
                // message is printed.
                if ((debugOutput & 0x100) > 0)
                {
                    Console.WriteLine(ex.Message);
                }
                pageParsedSuccessfully = false;
            }
            // Runs after both success and a caught failure, and removes only the .tmp file, not
            // the rendered .tiff.
            CleanTempFiles(tempImageFile);
            return pageParsedSuccessfully;
        }

        /// <summary>
        /// Deletes the temp file only when bit 0x40 of the debug flags is clear, so setting that
        /// bit keeps it; deletion errors are swallowed.
        /// </summary>
        private void CleanTempFiles(string imageFile)
        {
            try
            {
                // If output is not required then delete the files
                if ((debugOutput & 0x40) == 0)
                {
                    // Delete the temp image file
                    if (File.Exists(imageFile))
                    {
                        File.Delete(imageFile);
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing. Probably a file access problem.
            }
        }

        public int PageCount
        {
            get
            {
                return pdfParser.PageCount;
            }
        }

        public PdfReader PdfReader
        {
            get
            {
                return pdfParser.PdfReader;
            }
        }

        public int DebugOutput
        {
            set
            {
                debugOutput = value;
            }
        }

        /// <summary>
        /// Sets the folder used for temporary files
        /// </summary>
        public string TempFolder
        {
            set
            {
                m_tempFolder = value;
            }
        }

        public string ResourceFolder
        {
            set
            {
                ResourcePath = value;
            }
        }

        /// <summary>
        /// Forwarded to the parser, where CreatePageImage reads it back to choose the render
        /// source.
        /// </summary>
        public bool RemoveExistingText
        {
            set
            {
                pdfParser.RemoveExistingText = value;
            }
        }

        public int MinResolution
        {
            get
            {
                return minRes;
            }
            set
            {
                minRes = value;
            }
        }

        public int MaxResolution
        {
            get
            {
                return maxRes;
            }
            set
            {
                maxRes = value;
            }
        }

        public int StartPage
        {
            get
            {
                return m_startPage;
            }
            set
            {
                m_startPage = value;
            }
        }

        public bool ContainsVisibleText(int pageNumber)
        {
            return pdfParser.PageContainsVisibleText(pageNumber);
        }

        public bool ContainsHiddenText(int pageNumber)
        {
            return pdfParser.PageContainsHiddenText(pageNumber);
        }

        public void Dispose()
        {
            // page does nothing
        }

        /// <summary>
        /// Always reports false; assigned values are discarded.
        /// </summary>
        public bool ContainsJBIG2
        {
            get
            {
                return false;
            }
            set
            {
            }
        }
    }


}
