/*
 * Builds a searchable PDF page by page with iTextSharp. CreateDocument must run first: it sets up
 * the document, the font and the output stream. Each AddPage call sizes the page to its image,
 * opens the page, draws the image, lays each word over its box as invisible text, and adds the
 * trial stamp. CloseDocument closes the document and the stream. Shared state lives in _state
 * (writer, page image, content layer, page index) and in the scale factors, so a words-only page
 * reuses the scale of the last image. Dispose closes a document that is still open.
 */
using System;
using System.Globalization;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Welsavex.OCR.Definitions;
using Welsavex.OCR.Definitions.Enums;
using Welsavex.OCR.Definitions.Interfaces;
using DocumentState = DocumentHelper.DocumentOps.DocumentState;

namespace Welsavex.OCR.PdfHandler
{
    /// <summary>
    /// Writes the searchable PDF: each page image with its recognised words as invisible text.
    /// </summary>
    public class SearchablePdfWriter : IPdfWriter
    {
        /// <summary>
        /// Space in points kept between a stamp and the page edges, used by both stamp placement
        /// methods; 18 points is a quarter inch.
        /// </summary>
        private const float Margin = 18f;

        private Document _document;
        private FileStream _outputFile;
        private BaseFont _font;
        private DocumentState _state;
        private string _outputPath;
        /// <summary>
        /// Chooses whether each word's invisible text is stretched to the width of its box.
        /// </summary>
        private bool _useWelsavexImageFontSizing;
        /// <summary>
        /// Points per image pixel, 72 divided by the image dpi. Both stay at 1 until an image is
        /// loaded and then keep the last image's values for later pages.
        /// </summary>
        private float _scaleX = 1f;
        private float _scaleY = 1f;

        public int Debug { get; set; }

        public void CreateDocument(string outputFilePath, string resourcesFolder, bool useWelsavexImageFontSizing, string license, int languageCode, DateTime tiffCreationDate, string aquaImage)
        {
            _state = new DocumentState();
            // The language number is cast to LanguageEnum; its member name is then matched against
            // culture names to pick the font's code page.
            _state.Language = (LanguageEnum)languageCode;
            // This writer holds no key reader, so no licence passes here: every document is a
            // trial and its pages carry a "Trial" text stamp.
            _state.IsEnabled = false;
            _outputPath = outputFilePath;
            _useWelsavexImageFontSizing = useWelsavexImageFontSizing;

            // The font's code page is the ANSI code page of the recognition language.
            CultureInfo culture = Array.Find(CultureInfo.GetCultures(CultureTypes.NeutralCultures), c => c.EnglishName == _state.Language.ToString()) ?? CultureInfo.InvariantCulture;
            // A neutral culture is found by comparing its English name with the enum name. English
            // or German match, while RussianEnglish, KazakhEnglish and Digits match nothing and
            // fall back to the invariant culture.
            int codePage = DocumentHelper.GetAnsiCodePage(DocumentHelper.DocumentOps.GetTextInfo(culture, 0, 0), 0, 0);
            // A code page of 0 is replaced by 1252, and the number is joined with "Cp" to give the
            // encoding name for the Helvetica base font.
            _font = DocumentHelper.CreateBaseFont(BaseFont.HELVETICA, DocumentHelper.JoinValues(new object[] { "Cp", codePage == 0 ? 1252 : codePage }, 0, 0), false, 0, 0);
            // This System.Drawing font is only used for its family in AddStampToPageAsImage;
            // Dispose releases it.
            _state.TextFont = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, 12f);

            _document = new Document();
            // FileMode.Create replaces any existing file at the path. The stream stays open until
            // CloseDocument.
            _outputFile = new FileStream(outputFilePath, FileMode.Create);
            // The PdfWriter is bound to the document before the document is opened; StartPage
            // opens it on the first page.
            _state.OutputWriter = PdfWriter.GetInstance(_document, _outputFile);
            // The document keeps the creation date of the source TIFF.
            DocumentHelper.DocumentOps.AddDocumentHeader(_document, "CreationDate", new PdfDate(tiffCreationDate).ToString(), (char)0, (char)0);
        }

        public void AddPage(string imageFile)
        {
            // Image-only page: passes null for the words.
            AddPage(imageFile, null);
        }

        public void AddPage(IWords words)
        {
            // Words-only page: passes null for the image, so no page size is set here and the
            // previous page size and scale are kept.
            AddPage(null, words);
        }

        public void AddPage(string imageFile, IWords words)
        {
            if (imageFile != null)
            {
                // Image pixels become points at the image's own resolution.
                _state.PageImage = DocumentHelper.LoadImageFromFile(imageFile, (char)0, 0);
                int dpiX = DocumentHelper.GetImageDpi(_state.PageImage, (short)5, (char)4);
                int dpiY = DocumentHelper.GetImageDpi(_state.PageImage, (short)5, (char)7);
                // A dpi of 0 counts as 72, which gives a scale of 1. At 300 dpi one pixel is 0.24
                // points, so an image 2550 pixels wide gives a page 612 points wide.
                _scaleX = 72f / (dpiX == 0 ? 72 : dpiX);
                _scaleY = 72f / (dpiY == 0 ? 72 : dpiY);
                // The page size is applied before StartPage opens the page.
                DocumentHelper.PdfOps.ApplyPageSize(_document, new Rectangle(_state.PageImage.Width * _scaleX, _state.PageImage.Height * _scaleY), 0, 0);
            }
            StartPage();
            // Read after the page opens; it is used to flip image y, which runs down from the top,
            // into PDF y, which runs up from the bottom.
            float pageHeight = _document.PageSize.Height;

            if (imageFile != null)
            {
                DocumentHelper.PdfOps.PositionImage(_state.PageImage, _document.PageSize.Width, pageHeight, 3, 4);
                DocumentHelper.PdfOps.PositionImage(_state.PageImage, 0f, 0f, 2, 4);
                DocumentHelper.DocumentOps.GetDirectContent(_state.OutputWriter, (char)32, (char)2).AddImage(_state.PageImage);
            }

            if (words != null)
            {
                // One content layer is fetched per page and reused for every word on it.
                _state.ContentLayer = DocumentHelper.DocumentOps.GetDirectContent(_state.OutputWriter, (char)32, (char)1);
                foreach (WordData word in words)
                {
                    string text = word.GetWord();
                    // The font size is the word's pixel height in points: a word 40 pixels tall at
                    // 300 dpi gets 9.6 points.
                    float size = word.GetHeight() * _scaleY;
                    // Skips words with no characters, or whose Top equals Bottom, so the scaling
                    // below never measures an empty string or uses a zero size.
                    if (text.Length == 0 || size <= 0)
                        continue;
                    _state.ContentLayer.BeginText();
                    // Invisible render mode leaves the text selectable and searchable without
                    // painting over the image.
                    DocumentHelper.DocumentOps.SetTextRenderMode(_state.ContentLayer, PdfContentByte.TEXT_RENDER_MODE_INVISIBLE, 0, 0);
                    DocumentHelper.DocumentOps.ApplyFont(_state.ContentLayer, _font, size, (char)0, 0);
                    // The word's text is stretched to its box width; without image font sizing it
                    // keeps the font's own width.
                    _state.ContentLayer.SetHorizontalScaling(_useWelsavexImageFontSizing ? 100f * word.GetWidth() * _scaleX / _font.GetWidthPoint(text, size) : 100f);
                    // The baseline is placed at the word's bottom edge: x is Left times scaleX,
                    // and y is pageHeight minus Bottom times scaleY.
                    DocumentHelper.MoveTextPosition(_state.ContentLayer, word.Left() * _scaleX, pageHeight - word.Bottom() * _scaleY, 0, 0);
                    _state.ContentLayer.ShowText(text);
                    _state.ContentLayer.EndText();
                }
            }

            // While IsEnabled is false, every page gets the 48-point "Trial" text at the Center
            // position, drawn after the words.
            if (!_state.IsEnabled)
                AddStampToPageAsText("Trial", PagePositionEnum.Center, 48);
        }

        /// <summary>
        /// Measures the text on a throwaway 1 by 1 bitmap, draws it black on white into a bitmap of
        /// the measured size rounded up, saves that bitmap as PNG bytes and places the resulting
        /// image through PlaceStamp.
        /// </summary>
        public void AddStampToPageAsImage(string stamp, PagePositionEnum position, int fontSize)
        {
            // The stamp text is drawn into a bitmap at 72 dpi, so one pixel is one point.
            using (System.Drawing.Font font = new System.Drawing.Font(_state.TextFont.FontFamily, fontSize, System.Drawing.GraphicsUnit.Pixel))
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(1, 1))
            using (System.Drawing.Graphics measuring = System.Drawing.Graphics.FromImage(bitmap))
            using (System.Drawing.Bitmap stampBitmap = new System.Drawing.Bitmap(bitmap, System.Drawing.Size.Ceiling(measuring.MeasureString(stamp, font))))
            using (System.Drawing.Graphics canvas = System.Drawing.Graphics.FromImage(stampBitmap))
            using (MemoryStream stream = new MemoryStream())
            {
                canvas.Clear(System.Drawing.Color.White);
                canvas.DrawString(stamp, font, System.Drawing.Brushes.Black, 0, 0);
                stampBitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                // The stream's buffer runs past its length: only the written bytes are the PNG.
                byte[] data = new byte[stream.Length];
                Array.Copy(DocumentHelper.DocumentOps.GetStreamBytes(stream, (char)0, 0), data, data.Length);
                PlaceStamp(DocumentHelper.LoadImageFromBytes(data, 0, (char)0), position, DocumentHelper.DocumentOps.GetPixelDimension(stampBitmap, (char)112, 3), DocumentHelper.DocumentOps.GetPixelDimension(stampBitmap, (char)112, 4));
            }
        }

        public void AddStampToPageAsText(string stamp, PagePositionEnum position, int fontSize)
        {
            // Columns give the alignment (left, centre, right) and rows run top to bottom.
            int column = (int)position % 3;
            // The position value is split into a column and a row; for example, a value of 5 gives
            // column 2 and row 1.
            int row = (int)position / 3;
            Rectangle page = _document.PageSize;
            // x is the alignment point: the left margin for column 0, the page middle for column
            // 1, the right margin for column 2. On a 612-point page, column 1 gives 18 + 576 / 2 =
            // 306.
            float x = Margin + column * (page.Width - 2 * Margin) / 2;
            // Row 0 puts the top of the text one margin below the page top and row 2 one margin
            // above the bottom. The descent term then adjusts the baseline by the font's descent
            // at this size.
            float y = page.Height - Margin - fontSize - row * (page.Height - 2 * Margin - fontSize) / 2 - _font.GetFontDescriptor(BaseFont.DESCENT, fontSize);
            PdfContentByte content = DocumentHelper.DocumentOps.GetDirectContent(_state.OutputWriter, (char)32, (char)1);
            content.BeginText();
            DocumentHelper.DocumentOps.SetTextRenderMode(content, PdfContentByte.TEXT_RENDER_MODE_FILL, 0, 0);
            DocumentHelper.DocumentOps.ApplyFont(content, _font, fontSize, (char)0, 0);
            content.SetHorizontalScaling(100f);
            // The column doubles as the iTextSharp alignment constant: 0 is left, 1 is centre and
            // 2 is right.
            content.ShowTextAligned(column, stamp, x, y, 0);
            content.EndText();
        }

        public void CloseDocument()
        {
            // The document is closed only if a page was opened, but the stream is closed either
            // way.
            if (_document.IsOpen())
                DocumentHelper.PdfOps.CloseDocument(_document, 0, 0);
            DocumentHelper.PdfOps.CloseStream(_outputFile, (char)0, (char)0);
            // With any Debug value above 0, the finished output path is passed to DeleteFileOrLog.
            if (Debug > 0)
                DocumentHelper.PdfOps.DeleteFileOrLog(_outputPath, (char)90, 1);
        }

        public void Dispose()
        {
            // A writer whose CreateDocument never ran has a null document and closes nothing.
            if (_document != null && _document.IsOpen())
                CloseDocument();
            if (_state != null && _state.TextFont != null)
                _state.TextFont.Dispose();
        }

        private void StartPage()
        {
            // The first page opens the document; every later page goes through AddNewPage.
            if (!_document.IsOpen())
                _document.Open();
            else
                DocumentHelper.AddNewPage(_document, 0, 0);
            // A page with nothing drawn on it (no image, no words) is still written.
            DocumentHelper.PdfOps.SetPageEmpty(_state.OutputWriter, false, 0, 0);
            // Increases by one for each page started.
            _state.PageIndex++;
        }

        private void PlaceStamp(Image image, PagePositionEnum position, float width, float height)
        {
            Rectangle page = _document.PageSize;
            // Unlike the text stamp, the image's own width is taken out of the free space, so
            // column 1 centres the image. On a 612-point page, a stamp 100 points wide gets x = 18
            // + (576 - 100) / 2 = 256.
            float x = Margin + (int)position % 3 * (page.Width - 2 * Margin - width) / 2;
            // y is the image's lower-left corner: for row 0 the image's top sits one margin below
            // the page top.
            float y = page.Height - Margin - height - (int)position / 3 * (page.Height - 2 * Margin - height) / 2;
            DocumentHelper.PdfOps.PositionImage(image, x, y, 2, 4);
            DocumentHelper.DocumentOps.GetDirectContent(_state.OutputWriter, (char)32, (char)1).AddImage(image);
        }
    }
}
