/*
 * Scans PDF pages for embedded raster images and text, and rewrites page content streams with text
 * blocks removed. GetPageDetails must run for a page first. It resets the resolution and bit-depth
 * estimates, registers the page in the two text-status tables, and walks the page's XObject
 * resources, recursing into forms and groups, to derive those figures. StripPdfText then tokenises
 * that page's content stream and splits it at BT/ET blocks into one copy without invisible blocks
 * and one without any text block, setting the status flags as it meets text. Depending on
 * RemoveExistingText, the text-free copy is stamped as a one-page file built from a second reader
 * made at construction, or the copy without hidden text replaces the page in the main reader.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using iTextSharp.text.pdf;
using iTextSharp.text;

namespace Welsavex.PdfToImageOD
{
    public class Parser
    {
        private string _filePath;
        private int _pageDpi;
        private int _bitsPerComponent;
        /// <summary>
        /// Crop box size in points, set by GetPageDetails and used as divisors when GetImageDPI
        /// converts pixel counts to dots per inch.
        /// </summary>
        private float _pageHeight = 0, _pageWidth = 0;
        private bool _removeExistingText = false;

        /// <summary>
        /// Holds the main reader, the points-per-inch factor and the per-page text flags; as a
        /// struct field it is changed in place through v.
        /// </summary>
        private Variables v;
        /// <summary>
        /// Built from the main reader only in the constructor; StripPdfText makes a fresh reader
        /// from it for each one-page file it writes.
        /// </summary>
        private PdfReader readerCopy;

        public int PageCount
        {
            get
            {
                int count = PdfReader.NumberOfPages;
                return count;
            }
        }

        public string SourceFilePath
        {
            get
            {
                // return the filepath of the source pdf
                return this._filePath;
            }
            set
            {
                // set the filepath of the source pdf
                this._filePath = value;
            }
        }

        /// <summary>
        /// Backed by v._pdfReader, which every page scan reads through; assigning a new reader
        /// later redirects scans but does not rebuild readerCopy.
        /// </summary>
        public PdfReader PdfReader
        {
            get
            {
                //return the pdfreader object
                return (v._pdfReader as PdfReader);
            }
            set
            {
                // set pdfreader object
                v._pdfReader = (value as PdfReader);
            }
        }

        /// <summary>
        /// Reset to 1 by GetPageDetails, raised to the largest BitsPerComponent entry seen, and set
        /// to 24 when an image uses DCT compression.
        /// </summary>
        public int BitsPerComponent
        {
            get
            {
                //highest bits per component of the images in the page
                return _bitsPerComponent;
            }
        }
        /// <summary>
        /// Starts at 150 on each GetPageDetails call and only rises, so a page whose images are all
        /// coarser still reports 150.
        /// </summary>
        public int PageDpi
        {
            get
            {
                //image resolution of the biggest image in the page.
                return _pageDpi;
            }
        }

        public bool RemoveExistingText
        {
            get
            {
                //return the if to remove existing text or not
                return _removeExistingText;
            }
            set
            {
                // set if to remove existing text or not
                this._removeExistingText = value;
            }
        }
        /// <summary>
        /// Returns false for a page never passed to GetPageDetails, and stays false until
        /// StripPdfText meets a visible text block on that page.
        /// </summary>
        public bool PageContainsVisibleText(int pageNumber)
        {
            //visible text present in the page
            return GetBooleanDictionaryValueFromKey(v._visibleTextStatus, pageNumber);
        }

        /// <summary>
        /// Becomes true only when StripPdfText finds a text block that sets rendering mode 3 inside
        /// it, and only for a registered page.
        /// </summary>
        public bool PageContainsHiddenText(int pageNumber)
        {
            //invisible text present
            return GetBooleanDictionaryValueFromKey(v._ocrTextStatus, pageNumber);
        }

        /// <summary>
        /// r must be non-null because CopyReader builds the second reader from it at once; 72 is
        /// stored as the number of PDF points per inch.
        /// </summary>
        public Parser(string filePath, PdfReader r)
        {
            v = new Variables();
            v._userUnit = 72f;
            v._pdfReader = null;

            v._visibleTextStatus = new Dictionary<int, bool>();
            v._ocrTextStatus = new Dictionary<int, bool>();
            readerCopy = null;

            SourceFilePath = filePath;
            PdfReader = r;
            CopyReader();
        }

        private void CopyReader()
        {
            //keeping a second copy of the document for writing stripped pages
            readerCopy = new PdfReader(v._pdfReader);
        }

        /// <summary>
        /// Returns true when at least one image XObject sits directly in the page's resources;
        /// images found only inside forms still update PageDpi and BitsPerComponent but leave the
        /// result false.
        /// </summary>
        public bool GetPageDetails(int pageNumber)
        {
            //returns false if image is not found in the page
            bool status = true;
            this._pageDpi = 150;
            this._bitsPerComponent = 1;
            // Add throws for a page already registered; the exception is swallowed, so scanning a
            // page again keeps any flags already set on it.
            try
            {
                v._visibleTextStatus.Add(pageNumber, false);
                v._ocrTextStatus.Add(pageNumber, false);
            }
            catch (Exception) { }
            //retrieving page dictionary;
            PdfObject pageResource = PdfReader.GetPageN(pageNumber);
            // The crop box gives the visible page size that resolution is measured against.
            Rectangle rect = new Rectangle(PdfReader.GetCropBox(pageNumber));

            _pageHeight = rect.Height; _pageWidth = rect.Width;

            int c = GetImageDetails(pageResource as PdfDictionary);
            if (c <= 0)
            {
                status = false ;
            }
            return status;
        }

        /// <summary>
        /// Resolves the page's Resources and its XObject subdictionary, either of which may be an
        /// indirect reference; with no XObject entry the count is zero.
        /// </summary>
        private int GetImageDetails(PdfDictionary page) 
        {
            // getting image count and image resolution
            int count = 0;
            PdfObject resources = (PdfObject)PdfReader.GetPdfObject(page.Get(PdfName.Resources));
            PdfDictionary xobject = (PdfDictionary)PdfReader.GetPdfObject(((PdfDictionary)resources).Get(PdfName.Xobject));

            if ((xobject as PdfDictionary) != null) {
                count = GetImageDPI((PdfDictionary)xobject);
            }
            return count;
        }
        private int GetImageDPI(PdfDictionary xobject) {
            return GetImageDPI(xobject, new List<int>());
        }

        /// <summary>
        /// Returns the number of image XObjects directly in this dictionary, and raises _pageDpi
        /// and _bitsPerComponent as side effects. visitedForms holds object numbers of forms
        /// already entered, which stops a form that refers to itself or to an ancestor from
        /// recursing without end.
        /// </summary>
        private int GetImageDPI(PdfDictionary xobject, List<int> visitedForms) {
            // xobject is an dictionary of all images
            int count = 0, width, height, bpc;

            // then to get image details, we have to loop inside the xobject dictionary
            foreach (PdfName imageName in xobject.Keys)
            {
                PdfObject imageReference = xobject.Get(imageName);

                // only indirect objects are examined
                if (!imageReference.IsIndirect())
                {
                    continue;
                }
                PdfObject image = (PdfDictionary)PdfReader.GetPdfObject(imageReference);

                // to check if the object is an image or not(images in an pdf are XObject);
                PdfName subType = (PdfName)PdfReader.GetPdfObject(((PdfDictionary)image).Get(PdfName.Subtype));
                if (!PdfName.Image.Equals(subType))
                {
                    // a form or group xobject is searched as well, its images don't add to the count
                    if ((PdfName.Form).Equals(subType) || PdfName.Group.Equals(subType))
                    {
                        // Only indirect entries reach this point, and the form's object number
                        // identifies it in visitedForms.
                        PdfIndirectReference formReference = imageReference as PdfIndirectReference;
                        if (formReference != null && !visitedForms.Contains(formReference.Number))
                        {
                            visitedForms.Add(formReference.Number);
                            PdfDictionary formResources = (PdfDictionary)PdfReader.GetPdfObject(((PdfDictionary)image).Get(PdfName.Resources));
                            PdfDictionary formXobject = formResources == null ? null : (PdfDictionary)PdfReader.GetPdfObject(formResources.Get(PdfName.Xobject));
                            if (formXobject != null)
                            {
                                // The nested count is discarded; only the resolution and bit-depth
                                // updates from the nested scan are kept.
                                GetImageDPI(formXobject, visitedForms);
                            }
                        }
                    }
                    continue;
                }

                // our obective is to get the image size, width, height and type of stream
                count++;
                
                // image width
                width = ((PdfNumber)PdfReader.GetPdfObject(((PdfDictionary)image).Get(PdfName.Width))).IntValue;
                // Pixels across divided by page width in inches gives pixels per inch, treating
                // the image as spanning the full page: 1700 pixels on a 612-point page gives 1700
                // * 72 / 612 = 200, truncated to an integer.
                float imgWidth = (int)(width * v._userUnit / _pageWidth);

                if (PageDpi < imgWidth)
                { 
                    _pageDpi = (int)imgWidth;
                }

                //image height
                height = ((PdfNumber)PdfReader.GetPdfObject(((PdfDictionary)image).Get(PdfName.Height))).IntValue;
                // Likewise for height: 2200 pixels on a 792-point page gives 2200 * 72 / 792 =
                // 200.
                float imgHeight = (int)(height * v._userUnit / _pageHeight);

                if (PageDpi < imgHeight)
                {
                    _pageDpi = (int)imgHeight;
                }

                // bits per Component
                if (((PdfDictionary)image).Contains(PdfName.Bitspercomponent))
                {
                    bpc = ((PdfNumber)PdfReader.GetPdfObject(((PdfDictionary)image).Get(PdfName.Bitspercomponent))).IntValue;
                       
                    if (bpc > _bitsPerComponent)
                    {
                       _bitsPerComponent = bpc;
                    }
                }

                // stream type
                if (!((PdfDictionary)image).Contains(PdfName.Filter))
                {
                    continue;
                }
                // A single filter is a name whose string form is compared with DCTDecode; an array
                // of filters fails this comparison and is searched below.
                string filter = ((PdfDictionary)image).Get(PdfName.Filter).ToString();

                if (filter.Equals(PdfName.Dctdecode.ToString()))
                {
                    // DCT data is treated as 24-bit colour, replacing whatever value was found
                    // before.
                    _bitsPerComponent = 24;
                    continue;
                }
                // A single non-DCT filter name is not a PdfArray, so that image is finished here.
                PdfArray filterArray = ((PdfDictionary)image).Get(PdfName.Filter) as PdfArray;
                if (filterArray == null)
                {
                    continue;
                }
                IList<PdfObject> filters = filterArray.ArrayList;
                int i = 0;

                while (i < filters.Count)
                {
                    string filterName = filters[i].ToString();
                    if (filterName.Equals(PdfName.Dctdecode.ToString()))
                    {
                        _bitsPerComponent = 24;
                        break;
                    }
                    i++;
                }
            }
            return count;
        }

        /// <summary>
        /// page is the page number in the main reader, and the matching page in readerCopy is
        /// startPage + page - 1, so startPage 5 and page 2 write page 6 of the copy. Any exception
        /// is swallowed and false returned. The output file is created or truncated first, even in
        /// the branch that writes nothing to it.
        /// </summary>
        public bool StripPdfText(string outputFilePath, int page, int startPage)
        {
            //writes the page without its text, or sets the page content without its hidden text
            bool stripped = false;
            byte[] content, content2;
            FileStream fos = null;
            try
            {
                fos = new FileStream(outputFilePath, FileMode.Create);
                // Scanning here also sets the visible and hidden text flags for page, provided
                // GetPageDetails registered it.
                stripInvisibleText(page, out content, out content2);

                if (!RemoveExistingText)
                {
                    // Built anew on every call; SelectPages then drops all other pages, so the
                    // stamper writes a single page.
                    PdfReader pdfReader = new PdfReader(readerCopy);
                    pdfReader.SetPageContent(startPage + page - 1, content2);
                    PdfStamper pdfStamper = new PdfStamper(pdfReader, fos);
                    // writing only this page to stream
                    pdfReader.SelectPages(string.Format("{0}-{1}", startPage + page - 1, startPage + page - 1));
                    pdfStamper.Close();
                    stripped = true;
                }
                else
                {
                    // The main reader's page gets the stream with only invisible text blocks
                    // removed.
                    PdfReader.SetPageContent(page, content);
                    stripped = true;
                }
            }
            catch (Exception) { }
            finally
            {
                if (fos != null)
                {
                    fos.Close();
                }
            }
            return stripped;
        }

        /// <summary>
        /// Copies the stream in segments. Each stretch from segmentStart up to a BT goes into both
        /// buffers, and a BT..ET block goes into canvas1 only when visible. After each ET,
        /// segmentStart moves past the block. The buffers are sized to the source because each
        /// receives only a subset of its bytes. For "q BT 3 Tr (a) Tj ET BT (b) Tj ET Q", content
        /// becomes "q BT (b) Tj ET Q" and content2 becomes "q Q".
        /// </summary>
        private void stripInvisibleText(int pg, out byte[] content, out byte[] content2)
        {
            //content gets the page stream without hidden text blocks, content2 without any text block
            content = null;
            content2 = null;

            byte[] canvas = PdfReader.GetPageContent(pg);
            byte[] canvas1 = new byte[canvas.Length],
                    canvas2 = new byte[canvas.Length];

            bool invisibleText = false, hiddenTextFound = false, visibleTextFound = false;
            PdfContentParser pg_par = new PdfContentParser(new PrTokeniser(canvas));
            List<PdfObject> operands = new List<PdfObject>();
            // Parse fills operands with an operator's operands followed by the operator itself,
            // and leaves the list empty at the end of the stream, which ends the loop.
            pg_par.Parse(operands);

            int textStart = 0, textEnd = 0, tokenEnd = 0, segmentStart = 0, length1 = 0;
            int length2 = 0;
            bool begText = false, invisibleMode = false;

            while (operands.Count > 0)
            {
                tokenEnd = pg_par.Tokeniser.FilePointer;
                string pdfInstruction = operands[operands.Count - 1].ToString();

                if ("BT".Equals(pdfInstruction))
                {
                    // The tokeniser sits just past the two-character BT operator, so stepping back
                    // two bytes marks where the block begins.
                    begText = true; invisibleText = false; textStart = tokenEnd - 2;
                }

                if ("Tr".Equals(pdfInstruction))
                {
                    // rendering mode 3 is invisible text
                    if (Convert.ToInt32(operands[0].ToString()) == 3)
                    {
                        if (begText)
                        {
                            invisibleText = true;
                            if (!hiddenTextFound)
                            {
                                // The flag is set once per call and only takes effect when the
                                // page is registered.
                                SetPageStatus(v._ocrTextStatus, pg);
                                hiddenTextFound = true;
                            }
                        }
                        else
                        {
                            // A Tr 3 outside a text block sets invisible mode for the rest of the
                            // stream. It is never cleared, so every later text block is also left
                            // out of canvas1.
                            invisibleMode = true;
                        }
                    }
                }

                if ("ET".Equals(pdfInstruction))
                {
                    begText = false;
                    // One byte past the end of ET, so the delimiter after it is dropped along with
                    // the block.
                    textEnd = pg_par.Tokeniser.FilePointer + 1;
                    RandomAccessFileOrArray file = pg_par.Tokeniser.File;

                    // the stream before the text block is kept without text
                    file.Seek(segmentStart);
                    file.Read(canvas2, length2, textStart - segmentStart);
                    length2 += textStart - segmentStart;

                    // canvas1 receives the bytes between blocks, and the text block as well when
                    // it is visible, in which case the visible flag is also set.
                    if (invisibleText || invisibleMode)
                    {
                        file.Seek(segmentStart);
                        file.Read(canvas1, length1, textStart - segmentStart);
                        length1 += textStart - segmentStart;
                    }
                    else
                    {
                        file.Seek(segmentStart);
                        file.Read(canvas1, length1, textEnd - segmentStart);
                        length1 += textEnd - segmentStart;
                        if (!visibleTextFound)
                        {
                            SetPageStatus(v._visibleTextStatus, pg);
                            visibleTextFound = true;
                        }
                    }

                    // Seeking the tokeniser's own file also moves the parser, so parsing resumes
                    // after the block and the next segment starts there.
                    file.Seek(textEnd);
                    segmentStart = pg_par.Tokeniser.FilePointer;
                }

                pg_par.Parse(operands);
            }

            // reached end of the stream, the rest is copied
            RandomAccessFileOrArray rest = pg_par.Tokeniser.File;
            rest.Seek(segmentStart);
            // The tail after the last ET, or the whole stream when there was no block, always goes
            // into canvas2.
            rest.Read(canvas2, length2, rest.Length - segmentStart);
            rest.Seek(textEnd);
            length2 += rest.Length - segmentStart;

            content2 = new byte[length2];
            Array.Copy(canvas2, content2, length2);

            // canvas1 is completed only when a hidden block was found. Otherwise the source array
            // itself is returned as content, even if invisible mode left blocks out of canvas1.
            if (hiddenTextFound)
            {
                rest.Seek(segmentStart);
                rest.Read(canvas1, length1, rest.Length - segmentStart);
                rest.Seek(textEnd);
                length1 += rest.Length - segmentStart;
            }

            if (!hiddenTextFound)
            {
                content = canvas;
            }
            else
            {
                content = new byte[length1];
                Array.Copy(canvas1, content, length1);
            }
        }

        /// <summary>
        /// Sets the flag only when the page already has an entry; a page never registered by
        /// GetPageDetails gets none, so its queries keep returning false.
        /// </summary>
        private void SetPageStatus(Dictionary<int, bool> statusTable, int pg)
        {
            foreach (KeyValuePair<int, bool> item in statusTable)
            {
                if (item.Key == pg)
                {
                    statusTable[pg] = true;
                    break;
                }
            }
        }

        /// <summary>
        /// A missing page counts as false.
        /// </summary>
        private bool GetBooleanDictionaryValueFromKey(Dictionary<int, bool> a, int pgNo)
        {
            bool returnValue = false;
            bool temp;
            bool found = a.TryGetValue(pgNo, out temp);
            if (!found)
            {
                returnValue = false;
            }
            else
            {
                returnValue = temp;
            }
            return returnValue;
        }

        internal struct Variables
        { 
            internal PdfReader _pdfReader;
            /// <summary>
            /// Points per inch, used to turn pixel counts into dots per inch.
            /// </summary>
            internal float _userUnit;
            internal Dictionary<int, bool> _visibleTextStatus;
            internal Dictionary<int, bool> _ocrTextStatus;
        }
    }
}
