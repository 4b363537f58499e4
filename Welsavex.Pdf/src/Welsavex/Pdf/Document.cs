/*
 * Renders the images placed on one PDF page into a single TIFF file, and records for each page
 * whether its content shows visible text, hidden text and images. ExtractImagesFromPage drives
 * each run: it resets the per-page state, reads the page boxes and rotation, and collects every
 * image XObject through GetImageObjects and GetAttributes, which decode each stream to a FreeImage
 * bitmap and call external programs for some filters. ProcessContentStream then walks the content
 * stream to give each image its draw order and transformation matrix. InjectImage either saves a
 * lone unplaced image as it is, or paints all images with their stencil or soft masks onto a white
 * canvas at maxResolution and saves that. Temporary files go to TempFolder and external decoders
 * run from ResourceFolder, so both must be set first; the shared images list is disposed and
 * cleared by Close at the end of every run.
 */
using FreeImageAPI;
using iTextSharp.text.pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using Bitmap = System.Drawing.Bitmap;
using ColorPalette = System.Drawing.Imaging.ColorPalette;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using System.Linq;
using Image = System.Drawing.Image;
using System.Text;


namespace Welsavex.Pdf
{
    /// <summary>
    /// Provides the mechanism to open a PDF file for reading and editing.
    /// </summary>
    public class Document : IDisposable
    {
        #region Default Parameters
        /// <summary>
        /// The full path of the source PDF file to open.
        /// </summary>
        private string mSourceFilePath;

        /// <summary>
        /// Metadata class for initial setting of PDF metadata.
        /// </summary>
        private MetaData mMetaData;

        /// <summary>
        /// Security class for initial setting of PDF security.
        /// </summary>
        private Security mSecurity;

        /// <summary>
        /// Document options class.
        /// </summary>
        private Options mOptions;

        /// <summary>
        /// Stamp class.
        /// </summary>
        private Stamp mStamp;

        /// <summary>
        /// Compression class.
        /// </summary>
        private Compression mCompression;

        /// <summary>
        /// StandardsCompliance class.
        /// </summary>
        private StandardsCompliance mStandardsCompliance;

	    /// <summary>
        /// Hold the current images on the PDF page.
        /// </summary>
        private List<ImageData> images;

        /// <summary>
        /// Holds image transformation information for the PDF page.
        /// </summary>
        private List<CTMModifications> ctmModifications;

        /// <summary>
        /// Holds the page size for the PDF page.
        /// </summary>
        private System.Drawing.Rectangle pageSize;

        /// <summary>
        /// The page number used when naming extracted image files.
        /// </summary>
        private int PageNumber = 0;

        #region iTextSharp objects
        /// <summary>
        /// iTextSharp PdfReader.
        /// </summary>
        private PdfReader iTextPdfReader;

        /// <summary>
        /// The resource folder being used by the document.
        /// </summary>
        private string resourceFolderField;
        /// <summary>
        /// Media box of the page being processed, read by ExtractImagesFromPage; pageSize is
        /// derived from it in whole points, and CalculateDefaultCTM falls back to it when
        /// cropBoxField is null.
        /// </summary>
        private iTextSharp.text.Rectangle pageSizeField;
        /// <summary>
        /// Crop box of the current page, preferred by CalculateDefaultCTM over the media box when
        /// both were read.
        /// </summary>
        private iTextSharp.text.Rectangle cropBoxField;
        /// <summary>
        /// Backing field of TempFolder. Some paths are built as TempFolder plus a name with no
        /// separator, while GetAttributes inserts a backslash itself, so the value is concatenated
        /// exactly as given.
        /// </summary>
        private string TmpFolder;
        /// <summary>
        /// Bit flags: 0x100 lets caught exceptions be written to the console, and 0x4000 makes
        /// failures of external decoding and file writing end the process with exit code -2. It is
        /// zero by default, so most failures show only as false or null results.
        /// </summary>
        private int DebugMessagesLevel = 0;
        /// <summary>
        /// Page being processed, set by ExtractImagesFromPage; MarkVisibleText and MarkHiddenText
        /// use it as the dictionary key.
        /// </summary>
        private int CurrentPageNumber = 0;
        /// <summary>
        /// Page rotation in degrees. SaveSingleImage and InjectImage rotate for any nonzero value,
        /// while GetRotateFlip and CalculateDefaultCTM only act on 90, 180 and 270.
        /// </summary>
        private int CurrentPageRotation = 0;

        /// <summary>
        /// Flags the pages that contain visible text.
        /// </summary>
        private Dictionary<int, bool> ContainsVisibleTextField = new Dictionary<int, bool>();

        /// <summary>
        /// Flags the pages that contain hidden text.
        /// </summary>
        private Dictionary<int, bool> ContainsHiddenTextField = new Dictionary<int, bool>();

        /// <summary>
        /// Flags the pages that contain images.
        /// </summary>
        private Dictionary<int, bool> ContainsImagesField = new Dictionary<int, bool>();

        /// <summary>
        /// Backing field of RemoveExistingText; ExtractImagesFromPage passes it to
        /// ProcessContentStream, which then replaces the page content with a copy that leaves out
        /// the spans it strips.
        /// </summary>
        private bool removeExistingTextTag = false;

        /// <summary>
        /// Identity matrix in a b c d e f order; ProcessContentStream seeds new CTMModifications
        /// entries with it, and CalculateDefaultCTM overwrites its six elements in place.
        /// </summary>
        private float[] DefaultCTM = new float[6] { 1, 0, 0, 1, 0, 0 };

        /// <summary>
        /// Resolution X value.
        /// </summary>   
        private float ResolutionX_ = 72f;

        /// <summary>
        /// Resolution Y value.
        /// </summary>   
        private float ResolutionY_ = 72f;

        /// <summary>
        /// Maximum bits per component.
        /// </summary>
        private int maxBitsPerComponent = 1;

        /// <summary>
        /// The value of the maximum resolution in the extracted images.
        /// </summary>
        private float maxResolution = 150f;

        /// <summary>
        /// Page width in output pixels, set by CalculateDefaultCTM; a 612 point wide box at 150 dpi
        /// with no rotation gives 612 * 150 / 72 = 1275.
        /// </summary>
        private float pageResX;
        /// <summary>
        /// Page height in output pixels from CalculateDefaultCTM; for 90 and 270 degree rotation it
        /// is taken from the box width instead of its height.
        /// </summary>
        private float pageResY;
        #endregion

        #endregion

        // produce 0x00CCBBAA color
        private static uint RGBA(int r, int g, int b)
        {
            // Puts blue in the low byte, red in bits 8 to 15 and green in bits 16 to 23. For the
            // grey levels CreateBitmapInfo passes, all three channels are equal, so RGBA(255, 255,
            // 255) is 0x00FFFFFF and RGBA(0, 0, 0) is 0.
            return (uint)((b & 0xff) | ((r & 0xff) << 8) | ((g & 0xff) << 16));
        }
        
        #region Public methods

        /// <summary>
        /// Opens the specified PDF file.
        /// </summary>
        /// <param name="filePath">The full path of the PDF file.</param>
        /// <param name="password">The password of the PDF file.</param>
        public Document(string filePath, string password)
        {
            SourceFilePath = filePath;
            // The password is encoded as ASCII, so any character outside that range becomes a '?'
            // byte, and a null password makes GetBytes throw before a reader is opened.
            byte[] pwdBytes = System.Text.Encoding.ASCII.GetBytes(password);
            // The reader stays open until Dispose; page reads, the PdfReader property and
            // PageCount all go through it.
            iTextPdfReader = new PdfReader(filePath, pwdBytes);
        }

        /// <summary>
        /// Opens the specified PDF file.
        /// </summary>
        /// <param name="filePath">The full path of the PDF file.</param>
        public Document(string filePath)
        {
            SourceFilePath = filePath;
            iTextPdfReader = new PdfReader(filePath);
        }

        /// <summary>
        /// Create a Document object.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <param name="metadata">Metadata settings.</param>
        /// <param name="security">Security settings.</param>
        public Document(string filePath, MetaData metadata, Security security, Options options, StandardsCompliance standardsCompliance, Compression compression, Stamp stamp)
        {
            // Only stores the settings and the path; no PdfReader is opened, so PageCount throws,
            // and ExtractImagesFromPage returns false because its first reader call throws into
            // its own catch.
            StandardsCompliance = standardsCompliance;
            Compression = compression;
            Stamp = stamp;
            Options = options;
            Security = security;
            MetaData = metadata;
            SourceFilePath = filePath;
        }
        #endregion

        #region Static helpers
        private static int SRCCOPY = 0x00CC0020;           //copies the source rectangle unchanged
        private static int GM_ADVANCED = 2;           //Advanced graphics modes (compatible with WIN98/ME and NT)
        //
        private static int MM_TEXT = 1;
        private static int MM_LOMETRIC = 2;       // each unit mapping to 0.1 mm.
        private static int MM_HIMETRIC = 3;       // each unit mapping to 0.01 mm.
        private static int MM_LOENGLISH = 4;      // each unit mapping to 0.01 inch.
        private static int MM_HIENGLISH = 5;      // each unit mapping to 0.001 inch.
        private static int MM_TWIPS = 6;          // each unit mapping to 1/20 pt.
        private static int MM_ISOTROPIC = 7;          //flexible axis
        private static int MM_ANISOTROPIC = 8;        //flexible axes
        //
        private static int MapMode = MM_TEXT;
        private static int GraphicsMode = MM_ANISOTROPIC;
        private static int UnitMode = MM_TWIPS;
        //
        //Support for writing.setting of DIBSection palette
        //
        private static uint BI_RGB = 0;
        /// <summary>
        /// Usage value for CreateDIBSection meaning the cols array in BITMAPINFO holds literal
        /// colours rather than palette indices.
        /// </summary>
        private static uint DIB_RGB_COLORS = 0;
        #endregion

        /// <summary>
        /// Sequential counterpart of the Win32 POINT, used as the out parameter of
        /// SetViewportOrgEx; the implicit conversions let it stand in for System.Drawing.Point in
        /// either direction.
        /// </summary>
        public struct POINT
        {
            public int X;
            public int Y;

            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }

            public static implicit operator System.Drawing.Point(POINT p)
            {
                return new System.Drawing.Point(p.X, p.Y);
            }

            public static implicit operator POINT(System.Drawing.Point p)
            {
                return new POINT(p.X, p.Y);
            }
        }

        /// <summary>
        /// Layout of the GDI XFORM passed by reference to SetWorldTransform. The fields follow the
        /// order of Matrix.Elements, so the implicit conversions map eM11, eM12, eM21, eM22, eDx
        /// and eDy to elements 0 to 5 and back.
        /// </summary>
        public struct XFORM
        {
            public float eM11;
            public float eM12;
            public float eM21;
            public float eM22;
            public float eDx;
            public float eDy;

            public XFORM(float eM11, float eM12, float eM21, float eM22,
                float eDx, float eDy)
            {
                this.eM11 = eM11;
                this.eM12 = eM12;
                this.eM21 = eM21;
                this.eM22 = eM22;
                this.eDx = eDx;
                this.eDy = eDy;
            }

            public static implicit operator Matrix(XFORM xf)
            {
                return new Matrix(xf.eM11, xf.eM12, xf.eM21, xf.eM22,
                    xf.eDx, xf.eDy);
            }

            public static implicit operator XFORM(Matrix m)
            {
                float[] el = m.Elements;
                return new XFORM(el[0], el[1], el[2], el[3], el[4], el[5]);
            }
        }

        /// <summary>
        /// Header fields of a DIB followed by a 256-entry colour table, marshalled inline so
        /// CreateDIBSection reads header and palette from one block. CreateBitmapInfo fills it; 8
        /// bpp uses all 256 entries and 1 bpp the first two.
        /// </summary>
        public struct BITMAPINFO
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
            /// <summary>
            /// SizeConst fixes the marshalled colour table at 256 entries; CreateBitmapInfo always
            /// allocates exactly that many.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public uint[] cols;
        }

        /// <summary>
        /// The screen context is used only as the template for CreateCompatibleDC, and each GetDC
        /// is matched by a ReleaseDC at the end of the same method.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetDC")]
        public static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
        public static extern int DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        public static extern int BitBlt(IntPtr hdcDst, int xDst, int yDst,
            int w, int h, IntPtr hdcSrc, int xSrc, int ySrc, int rop);

        /// <summary>
        /// Creates a DIB of the size and depth given in bmi; drawing into it goes through the
        /// device context it is selected into, and the bits pointer is not read.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "CreateDIBSection")]
        private static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO bmi,
            uint Usage, out IntPtr bits, IntPtr hSection, uint dwOffset);

        /// <summary>
        /// Advanced graphics mode has to be set on a context before SetWorldTransform has any
        /// effect on it.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "SetGraphicsMode")]
        private static extern int SetGraphicsMode(IntPtr hdc, int iMode);

        [DllImport("gdi32.dll", EntryPoint = "SetMapMode")]
        private static extern int SetMapMode(IntPtr hdc, int fnMapMode);

        [DllImport("gdi32.dll", EntryPoint = "SetWorldTransform")]
        private static extern bool SetWorldTransform(IntPtr hdc, [In] ref XFORM lpXform);

        [DllImport("gdi32.dll", EntryPoint = "SetViewportExtEx")]
        private static extern bool SetViewportExtEx(IntPtr hdc, int nXExtent, int nYExtent, IntPtr lpSize);

        [DllImport("gdi32.dll", EntryPoint = "SetWindowExtEx")]
        private static extern bool SetWindowExtEx(IntPtr hdc, int nXExtent, int nYExtent, IntPtr lpSize);

        [DllImport("gdi32.dll", EntryPoint = "SetViewportOrgEx")]
        private static extern bool SetViewportOrgEx(IntPtr hdc, int X, int Y, out POINT lpPoint);

        /// <summary>
        /// Extract any images on the specified page to file. 
        /// </summary>
        /// <param name="pageNumber">The page index to extract from.</param>
        /// <param name="output">The file the composed page image is written to.</param>
        /// <returns>True if successful.</returns>
        public bool ExtractImagesFromPage(int pageNumber, string output)
        {
            bool bExtract = false;

            try
            {
                // Per-page state is reset first, because GetAttributes only ever raises
                // maxResolution and maxBitsPerComponent and ExtractImage only ever sets
                // hasSMaskFlag, so values would otherwise carry over from the previous page.
                maxResolution = 150;
                hasSMaskFlag = false;
                maxBitsPerComponent = 1;

                CurrentPageNumber = pageNumber;
                // The text flags are seeded with false before parsing, because MarkVisibleText and
                // MarkHiddenText only change a key that already exists; without these entries no
                // page would ever be flagged.
                ContainsVisibleTextField[pageNumber] = false;
                ContainsHiddenTextField[pageNumber] = false;

                // Fresh lists for each call; images is read by nearly every helper below and is
                // emptied by Close in the finally block.
                images = new List<ImageData>();
				ctmModifications = new List<CTMModifications>();

                PdfDictionary page;
                PageNumber = pageNumber;
                page = iTextPdfReader.GetPageN(pageNumber);
                pageSize = new System.Drawing.Rectangle();

                // PdfReader here is the instance property, so these calls go to the reader opened
                // by the constructor; both boxes are in points.
                cropBoxField = PdfReader.GetBoxSize(pageNumber, "crop");
                pageSizeField = PdfReader.GetBoxSize(pageNumber, "media");
                CurrentPageRotation = PdfReader.GetPageRotation(pageNumber);

                // pageSize is the media box truncated to whole points, with Top - Height as its
                // lower edge; a 612 by 792 box at the origin becomes X 0, Y 0, Width 612, Height
                // 792. It must be set before GetImageObjects, whose resolution estimates divide by
                // its width and height.
                pageSize.X = (int)pageSizeField.Left;
                pageSize.Y = (int)(pageSizeField.Top - pageSizeField.Height);
                pageSize.Width = (int)pageSizeField.Width;
                pageSize.Height = (int)pageSizeField.Height;

				// Collects and decodes every image reachable from the page resources. When an
				// image dictionary holds an SMask entry, GetAttributes calls Close, which disposes
				// and clears what was collected so far, and stops scanning that dictionary.
				GetImageObjects(page, images, PdfReader);
				ContainsImagesField[pageNumber] = images.Count > 0;
				
                if (images.Count > 0)
                {
					// Has to run before InjectImage, because it sets drawOrder, imageUsed and
					// rawTransformations, which InjectImage uses to choose, order and place the
					// images.
					ProcessContentStream(pageNumber, removeExistingTextTag);

                    // The result of composing and saving decides the return value; a page without
                    // images returns false.
                    bExtract = InjectImage(pageSize, output);

                }

            }
            catch (Exception e)
            {
                // Any exception from reading, decoding or composing ends up here; with debug bit
                // 0x100 its message is printed, otherwise the failure shows only as a false
                // return.
                if ((DebugMessagesLevel & 0x100) > 0)
                    Console.WriteLine(e.Message);

                bExtract = false;
            }
            finally
            {
                // Runs on success and failure alike, disposing every ImageData and clearing
                // images, so no decoded bitmap outlives the call.
                Close();
            }
            return bExtract;
        }

        /// <summary>
        /// Check the fields of the images found on the page.
        /// </summary>
        /// <param name="dict">The page to check.</param>
        private void CheckFields(PdfDictionary dict)
        {
            PdfDictionary resources =
                (PdfDictionary)PdfReader.GetPdfObject(dict.Get(PdfName.RESOURCES));
            PdfDictionary gState =
                (PdfDictionary)PdfReader.GetPdfObject(resources.Get(PdfName.EXTGSTATE));

            if (gState != null)
            {
                foreach (PdfName p in gState.Keys)
                {
                    PdfObject extGState = gState.Get(p);
                    if (extGState.IsIndirect())
                    {
                        PdfDictionary g = (PdfDictionary)PdfReader.GetPdfObject(extGState);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the page image to the specified file.
        /// </summary>
        /// <param name="filePath">The file path to save the image to.</param>
        /// <returns>True if successful.</returns>
        public bool SavePageImage(string filePath)
        {
            bool bExtract = false;
            // Needs images to be non-null, so ExtractImagesFromPage must have run at least once;
            // an empty list returns false without writing anything.
            if (images.Count > 0)
            {
                try
                {
                    FREE_IMAGE_SAVE_FLAGS flags;
                    // hasSMaskFlag is set when ExtractImage took its last fallback branch; JPEG
                    // compression is then used instead of CCITT Group 4, which only takes bitonal
                    // data.
                    if (!hasSMaskFlag)
                    {
                        flags = FREE_IMAGE_SAVE_FLAGS.TIFF_CCITTFAX4;
                    }
                    else
                    {
                        flags = FREE_IMAGE_SAVE_FLAGS.TIFF_JPEG;
                    }

                     // Only the last image in the list is saved, and it is stamped with 300 dpi in
                     // both directions whatever maxResolution is.
                     FreeImageAPI.FreeImage.SetResolutionX(images[images.Count - 1].fibitmap, 300);
                     FreeImageAPI.FreeImage.SetResolutionY(images[images.Count - 1].fibitmap, 300);
                     bExtract = FreeImageAPI.FreeImage.SaveEx(images[images.Count - 1].fibitmap, filePath, FREE_IMAGE_FORMAT.FIF_TIFF, flags);
                }
                catch (Exception)
                {
                    bExtract = false;
                }
                finally
                {
                    //dispose fibitmap
                    foreach (ImageData imageData in images)
                    {
                        // The bitmaps are released whether or not saving worked, but the list is
                        // not cleared, so the disposed ImageData entries stay in images after this
                        // call.
                        imageData.Dispose();
                    }
                }
            }
            return bExtract;
        }

        /// <summary>
        /// Gets the pixel format from the number of bits.
        /// </summary>
        /// <param name="bitsPerPixel">The number of bits to use.</param>
        /// <param name="bitMask">The bit mask to use.</param>
        /// <returns>The pixel format to use.</returns>
        private PixelFormat GetPixelFormat(int bitsPerPixel, int bitMask)
        {
            PixelFormat pf = PixelFormat.Format1bppIndexed;
            return pf;
        }
        /// <summary>
        /// Gets the pixel format from the number of bits.
        /// </summary>
        /// <param name="bits">The number of bits for the pixel.</param>
        /// <returns>The pixel format for the number of bits.</returns>
        private PixelFormat GetPixelFormat(int bits)
        {
            PixelFormat pf = PixelFormat.Format1bppIndexed;
            // Maps a bit count to a GDI+ format: 4, 8, 16 and 24 have their own cases, so 16 gives
            // Format16bppRgb555, while every other value, including 1 and 2, keeps
            // Format1bppIndexed.
            switch (bits)
            {
                case 4:
                    pf = PixelFormat.Format4bppIndexed;
                    break;
                case 8:
                    pf = PixelFormat.Format8bppIndexed;
                    break;
                case 16:
                    pf = PixelFormat.Format16bppRgb555;
                    break;
                case 24:
                    pf = PixelFormat.Format24bppRgb;
                    break;
            }
            return pf;
        }

        /// <summary>
        /// Gets the bits per pixel for the pixel format.
        /// </summary>
        /// <param name="pf">The pixel format.</param>
        /// <returns>The number of bits in the pixel format.</returns>
        private int GetBitsPerPixel(PixelFormat pf)
        {
            // Reverse of the mapping above, extended to the 32 and 64 bit formats; a format that
            // is not listed, such as Format1bppIndexed or Format48bppRgb, returns the default of
            // 1.
            int nRet = 1;

            switch (pf)
            {
                case PixelFormat.Format64bppPArgb:
                case PixelFormat.Format64bppArgb:
                    nRet = 64;
                    break;
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppRgb:
                    nRet = 32;
                    break;
                case PixelFormat.Format24bppRgb:
                    nRet = 24;
                    break;
                case PixelFormat.Format16bppArgb1555:
                case PixelFormat.Format16bppGrayScale:
                case PixelFormat.Format16bppRgb555:
                case PixelFormat.Format16bppRgb565:
                    nRet = 16;
                    break;
                case PixelFormat.Format8bppIndexed:
                    nRet = 8;
                    break;
                case PixelFormat.Format4bppIndexed:
                    nRet = 4;
                    break;

            }
            return nRet;
        }


        /// <summary>
        /// Extract the images in the PDF page.
        /// </summary>
        /// <param name="pageSize">The page size of the PDF page.</param>
        /// <param name="filePath">The file the page image is written to.</param>
        bool ExtractImages(System.Drawing.Rectangle pageSize, string filePath)
        {
            bool retVal = false;
            if (images.Count > 0)
            {
                // The canvas is the page size converted from 72 points per inch to maxResolution:
                // a 612 by 792 point page at 150 dpi gives 612 * 150 / 72 = 1275 by 792 * 150 / 72
                // = 1650 pixels, at one bit per pixel.
                Bitmap image = new Bitmap((int)(pageSize.Width * maxResolution / 72f),
                   (int)(pageSize.Height * maxResolution / 72f),
                     GetPixelFormat(1));

                foreach (ImageData imageData in images)
                {
                    try
                    {
                        // CreateMatrix reads rawTransformations, so an image that
                        // ProcessContentStream never placed throws here, and the catch below skips
                        // it.
                        using (var bitmap = FreeImageAPI.FreeImage.GetBitmap(imageData.fibitmap))
                        {
                            // The result replaces image and the file is rewritten after every
                            // image, so filePath ends up holding the output for the last image
                            // that succeeded.
                            image = CreateBitmapInRAMDirectly(image, bitmap,
                                CreateMatrix(imageData, pageSize));
                            SaveBmpToTiffForPreProcessing(image, filePath);
                        }
                    }
                    catch (Exception e)
                    {
                        if ((DebugMessagesLevel & 0x100) > 0)
                            Console.WriteLine(e.Message);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Draws an image onto a monochrome DIB section of the background size using a GDI world transform.
        /// </summary>
        /// <param name="background">The bitmap giving the target size.</param>
        /// <param name="source">The image to draw.</param>
        /// <param name="matrix">The transformation applied to the image.</param>
        /// <returns>The transformed bitmap.</returns>
        private Bitmap CreateBitmapInRAMDirectly(Bitmap background, Bitmap source, Matrix matrix)
        {
            XFORM xform;
            // Elements 1 and 2 are negated while copying the Matrix into the XFORM, so the GDI
            // transform differs from the Matrix in the sign of its two shear terms; a pure scale
            // or translation passes through unchanged.
            xform.eM11 = matrix.Elements[0];
            xform.eM12 = -matrix.Elements[1];
            xform.eM21 = -matrix.Elements[2];
            xform.eM22 = matrix.Elements[3];
            xform.eDx = matrix.Elements[4];
            xform.eDy = matrix.Elements[5];

            int width = background.Width;
            int height = background.Height;
            IntPtr hbmSource = source.GetHbitmap();
            // The destination is a 1 bpp DIB with a black and white palette, so whatever is copied
            // into it is reduced to two colours.
            BITMAPINFO bmi = CreateBitmapInfo(1, width, height);
            IntPtr bits;
            IntPtr hbmDest = CreateDIBSection(IntPtr.Zero, ref bmi, DIB_RGB_COLORS, out bits, IntPtr.Zero, 0);
            IntPtr hdcScreen = GetDC(IntPtr.Zero);
            IntPtr hdcSource = CreateCompatibleDC(hdcScreen);
            SelectObject(hdcSource, hbmSource);
            IntPtr hdcDest = CreateCompatibleDC(hdcScreen);
            SelectObject(hdcDest, hbmDest);
            // Advanced mode is set before SetWorldTransform, which has no effect in the compatible
            // mode.
            SetGraphicsMode(hdcDest, GM_ADVANCED);
            SetMapMode(hdcDest, MM_ISOTROPIC);
            POINT origin;
            SetViewportOrgEx(hdcDest, 0, 0, out origin);
            // Window and viewport extents are equal and the origin is 0, 0, so one logical unit is
            // one pixel and only the world transform moves the source.
            SetWindowExtEx(hdcDest, width, height, IntPtr.Zero);
            SetViewportExtEx(hdcDest, width, height, IntPtr.Zero);
            SetWorldTransform(hdcDest, ref xform);
            // The source is copied with its left edge at background.Width - source.Width, so it is
            // right-aligned in logical space before the world transform applies.
            BitBlt(hdcDest, background.Width - source.Width, 0, source.Width, source.Height, hdcSource, 0, 0, SRCCOPY);
            // FromHbitmap makes a managed bitmap from the DIB, which is why both GDI bitmaps and
            // both contexts can be deleted right after; the contexts are deleted before the
            // bitmaps selected into them.
            Bitmap result = Image.FromHbitmap(hbmDest);
            DeleteDC(hdcSource);
            DeleteDC(hdcDest);
            ReleaseDC(IntPtr.Zero, hdcScreen);
            DeleteObject(hbmSource);
            DeleteObject(hbmDest);
            return result;
        }

        /// <summary>
        /// Copies a bitmap into a 1 or 8 bits per pixel DIB section.
        /// </summary>
        /// <param name="bitmap">The bitmap to convert.</param>
        /// <param name="bpp">The target bits per pixel (1 or 8).</param>
        /// <returns>The converted bitmap, or the original one if it already has that depth.</returns>
        private Bitmap ConvertToBpp(ref Bitmap bitmap, int bpp)
        {
            // When the depth already matches, the same instance is returned, so a caller cannot
            // assume it owns a new bitmap.
            if (bpp == GetColorDepth(bitmap))
            {
                return bitmap;
            }
            // Only 1 and 8 bpp have palettes built by CreateBitmapInfo; any other depth throws
            // ArgumentException.
            if (!(bpp == 1 || bpp == 8))
            {
                throw new ArgumentException(NameTableReader.ax(634679771), NameTableReader.ax(634679784));
            }
            int width = bitmap.Width;
            int height = bitmap.Height;
            IntPtr hbmSource = bitmap.GetHbitmap();
            BITMAPINFO bmi = CreateBitmapInfo(bpp, width, height);
            IntPtr bits;
            IntPtr hbmDest = CreateDIBSection(IntPtr.Zero, ref bmi, DIB_RGB_COLORS, out bits, IntPtr.Zero, 0);
            IntPtr hdcScreen = GetDC(IntPtr.Zero);
            IntPtr hdcSource = CreateCompatibleDC(hdcScreen);
            SelectObject(hdcSource, hbmSource);
            IntPtr hdcDest = CreateCompatibleDC(hdcScreen);
            SelectObject(hdcDest, hbmDest);
            // A plain copy of the whole bitmap at 0, 0 into the new depth, with no transform set
            // on either context.
            BitBlt(hdcDest, 0, 0, width, height, hdcSource, 0, 0, SRCCOPY);
            Bitmap result = Image.FromHbitmap(hbmDest);
            DeleteDC(hdcSource);
            DeleteDC(hdcDest);
            ReleaseDC(IntPtr.Zero, hdcScreen);
            DeleteObject(hbmSource);
            DeleteObject(hbmDest);
            return result;
        }

        /// <summary>
        /// Builds the header and grey scale palette of a DIB section.
        /// </summary>
        /// <param name="bpp">Bits per pixel.</param>
        /// <param name="width">Width in pixels.</param>
        /// <param name="height">Height in pixels.</param>
        /// <returns>The bitmap info.</returns>
        private BITMAPINFO CreateBitmapInfo(int bpp, int width, int height)
        {
            BITMAPINFO bmi = new BITMAPINFO();
            // 40 is the size of the header part that GDI expects in biSize; the palette follows it
            // in cols.
            bmi.biSize = 40;
            bmi.biWidth = width;
            // A positive height makes the DIB bottom-up, its first row being the bottom of the
            // image.
            bmi.biHeight = height;
            bmi.biPlanes = 1;
            bmi.biBitCount = (short)bpp;
            bmi.biCompression = BI_RGB;
            // Rounds the width up to a multiple of 8 and divides by 8, the row size in bytes at
            // one bit per pixel: width 1275 becomes 1280 bits, and with height 1650 the image size
            // is 1280 * 1650 / 8 = 264000 bytes.
            bmi.biSizeImage = (uint)((((width + 7) & 0xFFFFFFF8L) * height) / 8);
            bmi.biXPelsPerMeter = 1000000;
            bmi.biYPelsPerMeter = 1000000;
            // 2 colours at 1 bpp and 256 at 8 bpp; both counts fit the 256 entries of cols.
            uint colors = 1u << bpp;
            bmi.biClrUsed = colors;
            bmi.biClrImportant = colors;
            bmi.cols = new uint[256];
            // Index 0 is black and index 1 white, so a set bit in the DIB shows white.
            if (bpp == 1)
            {
                bmi.cols[0] = RGBA(0, 0, 0);
                bmi.cols[1] = RGBA(255, 255, 255);
            }
            else
            {
                // At 8 bpp entry i is the grey level i, so a pixel value reads directly as
                // brightness from 0 to 255.
                for (int i = 0; i < colors; i++)
                {
                    bmi.cols[i] = RGBA(i, i, i);
                }
            }
            return bmi;
        }

        /// <summary>
        /// Checks whether a transformation only scales the image to its own size.
        /// </summary>
        /// <param name="matrix">Our transformation matrix</param>
        /// <param name="imageRect">The area the transformation is applied to</param>
        /// <returns>true if the matrix is a plain scaling matrix without offset</returns>
        private bool IsXFormMatrix(Matrix matrix, System.Drawing.Rectangle imageRect)
        {
            bool retVal = false;
            // A matrix counts as plain scaling only when it has no translation and elements 1 and
            // 2 are both zero.
            bool isScaleOnly = matrix.OffsetX == 0 &&
                matrix.OffsetY == 0 && matrix.Elements[1] == 0 && matrix.Elements[2] == 0;
            if (isScaleOnly)
            {
                // Passes when |a| minus the width and |d| minus the height are both below 1. On a
                // 612 by 792 page, a = 612 and d = 792 give 0 and 0 and pass, and a = 100, d = 100
                // give negative differences and also pass.
                if ((System.Math.Abs(matrix.Elements[0]) - System.Math.Abs(imageRect.Width)) < 1 &&
                (System.Math.Abs(matrix.Elements[3]) - System.Math.Abs(imageRect.Height)) < 1)
                {
                    retVal = true;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Composes the page images onto one page bitmap and saves it as TIFF.
        /// </summary>
        /// <param name="imageRect">The page area.</param>
        /// <param name="filePath">The output file.</param>
        /// <returns>True if successful.</returns>
        private bool InjectImage(System.Drawing.Rectangle imageRect,
            string filePath)
        {
            bool retVal = true;
            // Canvas size in pixels, the page in points scaled to maxResolution: 612 points at 150
            // dpi is 1275 pixels.
            float width = imageRect.Width * maxResolution / 72f;
            float height = imageRect.Height * maxResolution / 72f;

            // A lone image with no matrix, or one IsXFormMatrix accepts, is saved by
            // SaveSingleImage as it is, keeping its own pixels and bit depth instead of being
            // redrawn on the canvas.
            if (images.Count == 1 &&
                (images[0].rawTransformations == null || IsXFormMatrix(images[0].rawTransformations, imageRect)))
            {
                retVal = SaveSingleImage(filePath, retVal);
            }
            else if (images.Count > 0)
            {
                // The canvas is 24 bpp RGB so colour images and masks can be combined on it;
                // SaveBmpToTiffForPreProcessing later picks LZW for it because its depth is not 1.
                using (var XformImage = new Bitmap((int)width, (int)height, PixelFormat.Format24bppRgb))
                using (var XformGraph = Graphics.FromImage(XformImage))
                {
                    try
                    {
                        XformGraph.Clear(Color.White);
                        // Flips y and then shifts by the page bottom, so PDF coordinates with y up
                        // land on bitmap rows with y down. With pageSize 0, 0, 612, 792 at 150 dpi
                        // the shift is 0, 1650: y = 0 maps to row 1650 and y = 1650 to row 0.
                        using (var transform = new Matrix(1, 0, 0, -1, 0, 0))
                        {
                            transform.Translate(imageRect.Left * maxResolution / 72f, imageRect.Bottom * maxResolution / 72f, MatrixOrder.Append);
                            XformGraph.Transform = transform;

                            //sort the image jobs
                            images.Sort(CompareImages);

                            // Images were just sorted by drawOrder, which ProcessContentStream
                            // assigns in content stream order, so each later image is drawn over
                            // the earlier ones.
                            foreach (ImageData imageData in images)
                            {
                                // Entries the content stream never painted keep imageUsed false
                                // and are skipped, for example those added for a Mask reference,
                                // whose name is /Mask.
                                if (imageData.imageUsed)
                                {
                                    try
                                    {
                                        using (GraphicsPath path = new GraphicsPath())
                                        {
                                            // One set of destination points, the full-canvas
                                            // triangle moved by CreateMatrix, serves the soft
                                            // mask, the mask and the image below, so all three
                                            // land in the same place.
                                            PointF[] pointF =
                                                GetPointFs(imageRect, width, height, imageData, path);

                                            // sMask holds the reference text of the soft mask
                                            // image; the matching ImageData is looked up by
                                            // imageID, and Find returns null when none was
                                            // collected.
                                            if (!string.IsNullOrEmpty(imageData.sMask))
                                            {
                                                var sMaskJob = images.Find(m => m.imageID == imageData.sMask);
                                                // CreateSoftMaskedImage returns null when the soft
                                                // mask is missing or drawing fails; the Save call
                                                // then throws and the catch below marks this image,
                                                // and with it the page, as failed.
                                                Bitmap maskedImage = CreateSoftMaskedImage(imageData, sMaskJob,
                                                    width, height, transform, pointF);
                                                // The masked result replaces the image's own bitmap
                                                // by way of alpha.bmp in TempFolder; the old
                                                // FreeImage bitmap is unloaded first so it is not
                                                // lost when fibitmap is reassigned.
                                                maskedImage.Save(TempFolder + "alpha.bmp");
                                                FreeImageAPI.FreeImage.Unload(imageData.fibitmap);
                                                imageData.fibitmap = FreeImageAPI.FreeImage.LoadEx(TempFolder + "alpha.bmp");
                                            }
                                            // Stencil masks, which have imageMask set, and images
                                            // with a Mask reference go through
                                            // InjectStencilMaskImage, which combines them with the
                                            // canvas itself; everything else is drawn directly.
                                            if ((imageData.imageMask) || (!string.IsNullOrEmpty(imageData.mask)))
                                            {
                                                retVal = InjectStencilMaskImage(width, height,
                                                    XformImage,
                                                    XformGraph,
                                                    transform,
                                                    imageData,
                                                    pointF);
                                            }
                                            else
                                            {
                                                retVal = DrawImageToGraphics(XformGraph, imageData, pointF);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        retVal = false;
                                        if ((DebugMessagesLevel & 0x100) > 0)
                                            Console.WriteLine(e.Message);
                                    }
                                }
                                // The first failing image stops the loop, and a canvas with a
                                // failure is then not saved at all.
                                if (!retVal)
                                {
                                    break;
                                }
                            }
                        }

                        // The page is composed unrotated in PDF space and turned only at the end;
                        // GetRotateFlip maps 90, 180 and 270 and leaves other values unturned.
                        if (retVal)
                        {
                            //flip the image if required before saving as Tiff
                            if (CurrentPageRotation != 0)
                                XformImage.RotateFlip(GetRotateFlip(CurrentPageRotation));

                            SaveBmpToTiffForPreProcessing(XformImage, filePath);
                        }
                    }
                    catch (Exception e)
                    {
                        retVal = false;
                        if ((DebugMessagesLevel & 0x100) > 0)
                            Console.WriteLine(e.Message);
                    }
                }
            }

            return retVal;
        }


        /// <summary>
        /// Gets the destination points of an image on the page.
        /// </summary>
        /// <param name="imageRect">The page area.</param>
        /// <param name="width">The output width.</param>
        /// <param name="height">The output height.</param>
        /// <param name="imageData">The image.</param>
        /// <param name="path">The path used to transform the points.</param>
        private PointF[] GetPointFs(System.Drawing.Rectangle imageRect, float width, float height, ImageData imageData, GraphicsPath path)
        {
            // The three points are the upper-left, upper-right and lower-left corners
            // Graphics.DrawImage expects, spanning the whole canvas; because the canvas transform
            // flips y, upper-left sits at y = height. For a 1275 by 1650 canvas they are (0,
            // 1650), (1275, 1650) and (0, 0).
            Point[] p = new Point[3];
            p[0] = new Point(0, (int)height);
            p[1] = new Point((int)width, (int)height);
            p[2] = new Point(0, 0);
            // The points are put into a path only so GraphicsPath.Transform can move all of them
            // at once; PathPoints returns the transformed copy.
            path.AddPolygon(p);

            // Without rawTransformations the image covers the whole canvas.
            if (imageData.rawTransformations != null)
            {

                // CreateMatrix scales by the placement size relative to the page, so the
                // full-canvas triangle shrinks to where the image sits.
                using (var matrix = CreateMatrix(imageData, imageRect))
                {
                    path.Transform(matrix);

                }
            }
            return path.PathPoints;
        }
        /// <summary>
        /// Draws an image onto the page canvas.
        /// </summary>
        /// <param name="g">The canvas to draw the image onto</param>
        /// <param name="imageData">The image to draw</param>
        /// <param name="points">The destination points of the image</param>
        /// <returns>True if successfully drawn</returns>
        private bool DrawImageToGraphics(Graphics g, ImageData imageData, PointF[] points)
        {
            bool bDraw = true;
            IntPtr hbitmap = IntPtr.Zero;
            try
            {
                // FreeImage builds a GDI bitmap handle and FromHbitmap a managed bitmap from it;
                // the handle is freed in finally whether drawing worked or not.
                hbitmap = FreeImageAPI.FreeImage.GetHbitmap(imageData.fibitmap, hbitmap, false);
                using (Image imageHbitmap = Image.FromHbitmap(hbitmap))
                {

                    // Drawn into the parallelogram given by the three points, through the canvas
                    // transform already set on g.
                    g.DrawImage(imageHbitmap, points);

                }

            }
            catch (Exception e)
            {
                bDraw = false;
                if ((DebugMessagesLevel & 0x100) > 0)
                    Console.WriteLine(e.Message);
            }
            finally
            {
                FreeImageAPI.FreeImage.FreeHbitmap(hbitmap);
            }
            return bDraw;
        }
        /// <summary>
        /// Applies a soft mask to an image after both are transformed onto the page.
        /// </summary>
        /// <param name="imageData">The image.</param>
        /// <param name="sMaskJob">The soft mask image.</param>
        /// <param name="width">The output width.</param>
        /// <param name="height">The output height.</param>
        /// <param name="transform">The page transformation.</param>
        /// <param name="points">The destination points.</param>
        /// <returns>The masked image.</returns>
        Bitmap CreateSoftMaskedImage(ImageData imageData, ImageData sMaskJob,
            float width, float height, Matrix transform, PointF[] points)
        {
            Bitmap retVal = null;


            // Without a soft mask image the result stays null.
            if (sMaskJob != null)
            {
                try
                {
                    using (Bitmap bitmapAlphaBackImage = FreeImageAPI.FreeImage.GetBitmap(imageData.fibitmap))
                    using (Bitmap bitmapAlphaSMasklImage = FreeImageAPI.FreeImage.GetBitmap(sMaskJob.fibitmap))
                    using (Bitmap XformSMaskImage = new Bitmap((int)width, (int)height, PixelFormat.Format24bppRgb))
                    using (Bitmap XformMaskedImage = new Bitmap((int)width, (int)height, PixelFormat.Format24bppRgb))
                    {
                        // Mask and image are drawn with the same transform and points on separate
                        // white canvases, so pixel x, y of one matches pixel x, y of the other
                        // when SoftMaskImage combines them.
                        using (Graphics XformSMaskGraph = Graphics.FromImage(XformSMaskImage))
                        {
                            XformSMaskGraph.Transform = transform;
                            XformSMaskGraph.Clear(Color.White);
                            XformSMaskGraph.DrawImage(bitmapAlphaSMasklImage, points);
                            XformSMaskGraph.Dispose();
                        }

                        using (Graphics XformMaskedGraph = Graphics.FromImage(XformMaskedImage))
                        {
                            XformMaskedGraph.Transform = transform;
                            XformMaskedGraph.Clear(Color.White);
                            XformMaskedGraph.DrawImage(bitmapAlphaBackImage, points);
                            XformMaskedGraph.Dispose();
                        }
                        // The result takes its colours from the image and its alpha from the
                        // mask's grey level; SoftMaskImage inverts the alpha when decode[0] is not
                        // 0.
                        retVal = SoftMaskImage(XformMaskedImage, XformSMaskImage, sMaskJob);

                    }

                }
                catch (Exception e)
                {
                    if ((DebugMessagesLevel & 0x100) > 0)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// Combines a masked image with the canvas. For a stencil mask the image is its own mask
        /// and the canvas is blackened where the mask marks paint; for a Mask reference the mask
        /// image found by imageID becomes the alpha of a copy of the canvas. Returns false only
        /// when drawing throws, and true with nothing drawn when no mask image is found.
        /// </summary>
        bool InjectStencilMaskImage(float width, float height,
            Bitmap XformBackImage, Graphics XformBackGraph,
            Matrix transform,
            ImageData imageData, PointF[] points)
        {
            bool retVal = true;
            bool isStencilMask = true;
            Bitmap paintImage = null;
            ImageData getMaskData;
            if (imageData.imageMask)
            {
                getMaskData = imageData;
            }
            else
            {
                isStencilMask = false;
                // imageData.mask holds the text of the Mask reference, which GetAttributes also
                // used as the imageID of the mask image it loaded, so this lookup pairs the two.
                getMaskData = images.Find(i => i.imageID == imageData.mask);
            }

            if (getMaskData != null)
            {
                try
                {
                    try
                    {
                        using (Bitmap bitmapMaskImage = FreeImageAPI.FreeImage.GetBitmap(getMaskData.fibitmap))
                        using (Bitmap XformMaskImage = new Bitmap((int)width, (int)height, PixelFormat.Format24bppRgb))
                        {
                            // The mask is drawn on a white page-sized canvas with the same
                            // transform and points as the image, so its pixels line up with the
                            // canvas pixels.
                            using (Graphics XformMaskGraph = Graphics.FromImage(XformMaskImage))
                            {
                                XformMaskGraph.Transform = transform;
                                XformMaskGraph.Clear(Color.White);
                                XformMaskGraph.DrawImage(bitmapMaskImage, points);
                                XformMaskGraph.Dispose();
                            }

                            if (isStencilMask)
                            {
                                // Both paths read the current canvas as background, so the mask
                                // applies to whatever has been painted so far.
                                paintImage = StencilMaskImage(XformBackImage, XformMaskImage, getMaskData);
                            }
                            else
                            {
                                paintImage = SoftMaskImage(XformBackImage, XformMaskImage, getMaskData);
                            }
                            using (Image alphaImage = (Image)paintImage.Clone())
                            {
                                if (isStencilMask)
                                {
                                    //the points match the image dimensions because the masked image is already placed on the page.
                                    Point[] destinationPoints =
                                    {
                                        new Point(0, (int) height),
                                        new Point((int) width, (int) height),
                                        new Point(0, 0)
                                    };

                                    // The stencil result is already in canvas pixel space, so it
                                    // is laid back over the whole canvas; the three corners come
                                    // out upright after the canvas y flip.
                                    XformBackGraph.DrawImage(alphaImage, destinationPoints);
                                }
                                else
                                {
                                    XformBackGraph.DrawImage(alphaImage, points);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        retVal = false;
                        if ((DebugMessagesLevel & 0x100) > 0)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }
                finally
                {
                    // paintImage is released here even when drawing threw.
                    if (paintImage != null)
                    {
                        paintImage.Dispose();
                    }
                }
            }
            return retVal;
        }


        /// <summary>
        /// Simple saving of a single page image without Graphics injection
        /// </summary>
        /// <param name="path">The output file.</param>
        /// <param name="retVal">The value returned if saving throws.</param>
        /// <returns>True if saved.</returns>
        private bool SaveSingleImage(string path, bool retVal)
        {
            try
            {
                FREE_IMAGE_SAVE_FLAGS flags;
                // The bit depth picks the compression: 1 bpp uses CCITT Group 4, anything deeper
                // JPEG inside the TIFF.
                int bpp = (int)FreeImageAPI.FreeImage.GetBPP(images[0].fibitmap);
                if (bpp == 1)
                {
                    flags = FREE_IMAGE_SAVE_FLAGS.TIFF_CCITTFAX4;
                }
                else
                {
                    flags = FREE_IMAGE_SAVE_FLAGS.TIFF_JPEG;
                }
                if (CurrentPageRotation != 0)
                {
                    // The bitmap is turned by 360 minus the page rotation modulo 360, so 90
                    // becomes 270 and 180 stays 180; only the rotated copy gets maxResolution as
                    // its resolution.
                    FIBITMAP rotated = FreeImageAPI.FreeImage.Rotate(images[0].fibitmap, (360 - CurrentPageRotation) % 360);
                    FreeImageAPI.FreeImage.SetResolutionX(rotated, (uint)maxResolution);
                    FreeImageAPI.FreeImage.SetResolutionY(rotated, (uint)maxResolution);
                    // The original is unloaded and nulled before the rotated copy takes its place,
                    // so images[0] owns exactly one bitmap for Close to free.
                    if (!images[0].fibitmap.IsNull)
                    {
                        FreeImageAPI.FreeImage.Unload(images[0].fibitmap);
                        images[0].fibitmap.SetNull();
                    }
                    images[0].fibitmap = rotated;
                }
                // If anything above throws, the retVal passed in is returned unchanged;
                // InjectImage passes true.
                retVal = FreeImageAPI.FreeImage.Save(FREE_IMAGE_FORMAT.FIF_TIFF, images[0].fibitmap, path, flags);
            }
            catch (Exception e)
            {
                if ((DebugMessagesLevel & 0x100) > 0)
                {
                    Console.WriteLine(e.Message);
                }
            }

            return retVal;
        }
        /// <summary>
        /// Set by ExtractImage's fallback branch and reset for each page by ExtractImagesFromPage;
        /// SavePageImage reads it to choose JPEG over CCITT compression.
        /// </summary>
        bool hasSMaskFlag = false;

        /// <summary>
        /// Creates the placement matrix of an image at the output resolution.
        /// </summary>
        /// <param name="imageData">The image.</param>
        /// <param name="imageRect">The page area.</param>
        /// <returns>The placement matrix.</returns>
        private Matrix CreateMatrix(ImageData imageData, System.Drawing.Rectangle imageRect)
        {
            // Works from the a b c d e f elements, in points, of the matrix ProcessContentStream
            // recorded for the image, so rawTransformations must not be null.
            float a = imageData.rawTransformations.Elements[0];
            float b = imageData.rawTransformations.Elements[1];
            float c = imageData.rawTransformations.Elements[2];
            float d = imageData.rawTransformations.Elements[3];
            float offsetX = imageData.rawTransformations.Elements[4];
            float offsetY = imageData.rawTransformations.Elements[5];
            float scaleX, scaleY;
            float angle = 0;

            // When |b| exceeds |a| the placement is taken as a quarter turn: scaleX = -b, so b /
            // scaleX is -1 and the angle is asin(-1), -90 degrees. For a = 0, b = 200, c = -100, d
            // = 0 this gives scaleX -200 and scaleY -100 - 0 = -100.
            if (Math.Abs(b) > Math.Abs(a))
            {
                scaleX = -b;
                scaleY = c - a * d / b;
                angle = (float)(Math.Asin(b / scaleX) * 180d / Math.PI);
            }
            else
            {
                // Otherwise there is no rotation: scaleX = a and scaleY = d - b * c / a, so an
                // unsheared a = 300, b = 0, c = 0, d = 400 gives 300 and 400.
                scaleX = a;
                scaleY = d - b * c / a;
            }

            Matrix matrix = new Matrix();
            // Offsets go from points to output pixels, so e = 72 at 150 dpi moves 150 pixels.
            // Translate, Rotate and Scale each prepend, so points are scaled first, then rotated,
            // then moved.
            matrix.Translate(offsetX * maxResolution / 72f, offsetY * maxResolution / 72f);
            if (angle != 0)
            {
                matrix.Rotate(angle);
            }
            // Dividing by the page size in points turns the full-page triangle from GetPointFs
            // into the image size. On a 612 point wide page at 150 dpi the canvas is 1275 pixels,
            // and a = 306 scales it by 306 / 612 to 637.5 pixels, which is 306 points at 150 dpi.
            matrix.Scale(scaleX / imageRect.Width, scaleY / imageRect.Height);
            return matrix;
        }

        /// <summary>
        /// Saves a bitmap as TIFF at the output resolution, CCITT4 compressed for bitonal images and LZW otherwise.
        /// </summary>
        /// <param name="bitmap">The bitmap to save.</param>
        /// <param name="destination">The output file.</param>
        public void SaveBmpToTiffForPreProcessing(Bitmap bitmap, string destination)
        {
            long colorDepth = GetColorDepth(bitmap);
            // The TIFF codec is looked up through GetEncoderInfo and passed to Save together with
            // two encoder parameters.
            ImageCodecInfo codecInfo = GetEncoderInfo(ImageFormat.Tiff);
            System.Drawing.Imaging.Encoder encoder = System.Drawing.Imaging.Encoder.Compression;
            EncoderParameters encoderParameters = new EncoderParameters(2);
            EncoderParameter compression;
            // CCITT Group 4 is used only for 1 bpp bitmaps and LZW for deeper ones, so the 24 bpp
            // canvas from InjectImage is saved with LZW and colour depth 24.
            if (colorDepth == 1)
            {
                compression = new EncoderParameter(encoder, (long)EncoderValue.CompressionCCITT4);
            }
            else
            {
                compression = new EncoderParameter(encoder, (long)EncoderValue.CompressionLZW);
            }
            encoder = System.Drawing.Imaging.Encoder.ColorDepth;
            EncoderParameter depth = new EncoderParameter(encoder, colorDepth);
            encoderParameters.Param[0] = compression;
            encoderParameters.Param[1] = depth;
            // The resolution written into the TIFF is maxResolution, the same value the canvas
            // size was scaled with, so the page keeps its physical size: 1275 pixels at 150 dpi is
            // 8.5 inches.
            bitmap.SetResolution(maxResolution, maxResolution);
            bitmap.Save(destination, codecInfo, encoderParameters);
        }

        /// <summary>
        /// Gets the color depth of a bitmap.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <returns>The number of bits per pixel.</returns>
        private long GetColorDepth(Bitmap bitmap)
        {
            // Same mapping as GetBitsPerPixel but as a long, the type the ColorDepth encoder
            // parameter is built from; 1 bpp and any unlisted format give 1.
            long depth = 1;
            switch (bitmap.PixelFormat)
            {
                case PixelFormat.Format64bppPArgb:
                case PixelFormat.Format64bppArgb:
                    depth = 64;
                    break;
                case PixelFormat.Format32bppPArgb:
                case PixelFormat.Format32bppArgb:
                case PixelFormat.Format32bppRgb:
                    depth = 32;
                    break;
                case PixelFormat.Format24bppRgb:
                    depth = 24;
                    break;
                case PixelFormat.Format16bppArgb1555:
                case PixelFormat.Format16bppGrayScale:
                case PixelFormat.Format16bppRgb555:
                case PixelFormat.Format16bppRgb565:
                    depth = 16;
                    break;
                case PixelFormat.Format8bppIndexed:
                    depth = 8;
                    break;
                case PixelFormat.Format4bppIndexed:
                    depth = 4;
                    break;
            }
            return depth;
        }

        /// <summary>
        /// Gets the codec for an image format.
        /// </summary>
        /// <param name="format">The image format.</param>
        /// <returns>The codec, or null if none is found.</returns>
        private ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            // Searches the list returned by GetImageDecoders for the first entry whose FormatID
            // equals the format's Guid, and returns null if none matches.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageDecoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the rotation for a page rotation angle.
        /// </summary>
        /// <param name="rotation">The page rotation in degrees.</param>
        /// <returns>The rotate flip type.</returns>
        private RotateFlipType GetRotateFlip(int rotation)
        {
            RotateFlipType rotateFlip = RotateFlipType.RotateNoneFlipNone;
            // Only exactly 90, 180 and 270 rotate; 0, negative values and values of 360 or more
            // all map to no change.
            switch (rotation)
            {
                case 90:
                    rotateFlip = RotateFlipType.Rotate90FlipNone;
                    break;
                case 180:
                    rotateFlip = RotateFlipType.Rotate180FlipNone;
                    break;
                case 270:
                    rotateFlip = RotateFlipType.Rotate270FlipNone;
                    break;
            }
            return rotateFlip;
        }

        /// <summary>
        /// Blacks out the background pixels whose mask value equals the image's first decode value.
        /// </summary>
        /// <param name="background">The background image.</param>
        /// <param name="mask">The mask image.</param>
        /// <param name="imageData">The image holding the decode values.</param>
        /// <returns>The masked image.</returns>
        public unsafe Bitmap ApplyMask(Bitmap background, Bitmap mask, ImageData imageData)
        {
            Bitmap dest = new Bitmap(background.Width, background.Height);
            try
            {
                // All three bitmaps are locked as 24 bpp, so GDI+ converts formats where needed
                // and every pixel is three bytes in B, G, R order.
                BitmapData backgroundBmp = background.LockBits(new System.Drawing.Rectangle(0, 0, background.Width, background.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData maskBmp = mask.LockBits(new System.Drawing.Rectangle(0, 0, mask.Width, mask.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData destBmp = dest.LockBits(new System.Drawing.Rectangle(0, 0, dest.Width, dest.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                int bytesPerPixel = 3;

                // The loops stop at the smaller of dest and mask, so a mask smaller than the
                // background leaves the rest of dest untouched.
                for (int y = 0; y < dest.Height && y < mask.Height; y++)
                {
                    byte* backgroundRow = (byte*)backgroundBmp.Scan0.ToPointer() + y * backgroundBmp.Stride;
                    byte* maskRow = (byte*)maskBmp.Scan0.ToPointer() + y * maskBmp.Stride;
                    byte* destRow = (byte*)destBmp.Scan0.ToPointer() + y * destBmp.Stride;

                    for (int x = 0; x < dest.Width && x < mask.Width; x++)
                    {
                        int offset = x * bytesPerPixel;
                        // The mask's grey level is the integer average of its three bytes and is
                        // compared with decode[0] exactly; with decode[0] = 0 only mask pixels
                        // averaging below 1, such as (0, 0, 0) or (0, 0, 2), black out the
                        // background.
                        int colour = (maskRow[offset] + maskRow[offset + 1] + maskRow[offset + 2]) / 3;
                        if (colour == imageData.decode[0])
                        {
                            destRow[offset] = 0;
                            destRow[offset + 1] = 0;
                            destRow[offset + 2] = 0;
                        }
                        else
                        {
                            destRow[offset] = backgroundRow[offset];
                            destRow[offset + 1] = backgroundRow[offset + 1];
                            destRow[offset + 2] = backgroundRow[offset + 2];
                        }
                    }
                }
                // Unlocking is skipped when an exception is thrown; the catch swallows it and dest
                // is returned as far as it was written.
                dest.UnlockBits(destBmp);
                background.UnlockBits(backgroundBmp);
                mask.UnlockBits(maskBmp);
            }
            catch (Exception)
            {
            }
            return dest;
        }

        /// <summary>
        /// Applies a stencil mask to the background image.
        /// </summary>
        /// <param name="background">The background image.</param>
        /// <param name="mask">The mask image.</param>
        /// <param name="imageData">The mask image data holding the decode values.</param>
        /// <returns>The masked image.</returns>
        public unsafe Bitmap StencilMaskImage(Bitmap background, Bitmap mask, ImageData imageData)
        {
            // The output covers only the area the background and the mask share.
            int width = (background.Width < mask.Width) ? background.Width : mask.Width;
            int height = (background.Height < mask.Height) ? background.Height : mask.Height;
            Bitmap dest = new Bitmap(width, height, PixelFormat.Format24bppRgb);

            // Lock the bitmap's bits.  
            try
            {
                BitmapData backgroundBmp = background.LockBits(new System.Drawing.Rectangle(0, 0, background.Width, background.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData maskBmp = mask.LockBits(new System.Drawing.Rectangle(0, 0, mask.Width, mask.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData destBmp = dest.LockBits(new System.Drawing.Rectangle(0, 0, dest.Width, dest.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

                int bytesPerPixel = 3;  // bytes per pixel for all color formats is 3.

                byte* backgroundPtr = (byte*)backgroundBmp.Scan0.ToPointer(); 
                byte* maskPtr = (byte*)maskBmp.Scan0.ToPointer();
                byte* destPtr = (byte*)destBmp.Scan0.ToPointer();

                //Calculate pixel offsets between the end of each scanline and the beginnning of each next scanline   
                int destBmpSclinOffs = (destBmp.Width * bytesPerPixel);
                // Each row writes width * 3 bytes; the row skip then passes over the stride
                // padding and, for a wider background or mask, the columns beyond the shared
                // width. With width 1275 a row holds 3825 bytes, and a 1300 pixel background with
                // stride 3900 skips 75 bytes.
                int backBmpStrideOffset = backgroundBmp.Stride - destBmpSclinOffs;
                int maskBmpStrideOffset = maskBmp.Stride - destBmpSclinOffs;
                int destBmpStrideOffset = destBmp.Stride - destBmpSclinOffs;

                for (int j = 0; j < dest.Height; ++j)
                {
                    for (int i = 0; i < dest.Width; ++i)
                    {
                        // Grey level of the mask pixel as the integer average of B, G and R; 15 is
                        // the threshold between the two cases below.
                        int colour = (*maskPtr + *(maskPtr + 1) + *(maskPtr + 2)) / 3;

                        // With decode[0] = 0, a mask pixel above 15 lets the background through
                        // and a darker one paints black, so (10, 10, 10) averages 10 and gives
                        // black; any other decode[0] swaps the two cases.
                        if (imageData.decode[0] == 0)
                        {
                            if (colour > 15)
                            {
                                *destPtr = *backgroundPtr;	// B
                                *(destPtr + 1) = *(backgroundPtr + 1);	// G
                                *(destPtr + 2) = *(backgroundPtr + 2);	// R
                            }
                            else
                            {
                                *destPtr = 0x00;   // B 
                                *(destPtr + 1) = 0x00;   // G
                                *(destPtr + 2) = 0x00;   // R
                            }
                        }
                        else
                        {
                            if (colour > 15)
                            {
                                *destPtr = 0x00;   // B 
                                *(destPtr + 1) = 0x00;   // G
                                *(destPtr + 2) = 0x00;   // R
                            }
                            else
                            {
                                *destPtr = *backgroundPtr;	// B
                                *(destPtr + 1) = *(backgroundPtr + 1);	// G
                                *(destPtr + 2) = *(backgroundPtr + 2);	// R
                            }
                        }

                        // The pointers advance one pixel at a time; the row skip below moves each
                        // to the start of its bitmap's next row.
                        backgroundPtr += bytesPerPixel;
                        maskPtr += bytesPerPixel;
                        destPtr += bytesPerPixel;
                    }

                    // At the end of the for loops, the pointers have just
                    // passed the end of each scanline.
                    // Increment the pointers by the offset values to position
                    // them on the first byte of the respective next scanlines.
                    backgroundPtr += backBmpStrideOffset;
                    maskPtr += maskBmpStrideOffset;
                    destPtr += destBmpStrideOffset;
                }
                // Unlock the bits.
                dest.UnlockBits(destBmp);
                background.UnlockBits(backgroundBmp);
                mask.UnlockBits(maskBmp);
            }
            catch(Exception e)
            {
                if ((DebugMessagesLevel & 0x100) > 0)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
			}
            return dest;
        }

        /// <summary>
        /// Applies a soft mask to the background image as alpha channel.
        /// </summary>
        /// <param name="background">The background image.</param>
        /// <param name="mask">The mask image.</param>
        /// <param name="imageData">The mask image data holding the decode values.</param>
        /// <returns>The image with alpha channel.</returns>
        public unsafe Bitmap SoftMaskImage(Bitmap background, Bitmap mask, ImageData imageData)
        {
            int width = (background.Width < mask.Width) ? background.Width : mask.Width;
            int height = (background.Height < mask.Height) ? background.Height : mask.Height;
            // The output is 32 bpp ARGB so the mask can become its alpha channel; it covers only
            // the area both inputs share.
            Bitmap dest = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            // Lock the bitmap's bits.  
            try
            {
                BitmapData backgroundBmp = background.LockBits(new System.Drawing.Rectangle(0, 0, background.Width, background.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData maskBmp = mask.LockBits(new System.Drawing.Rectangle(0, 0, mask.Width, mask.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData destBmp = dest.LockBits(new System.Drawing.Rectangle(0, 0, dest.Width, dest.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

				int bytesPerPixel4 = 4;  // bytes per pixel for destination format is 4.
				int bytesPerPixel3 = 3;  // bytes per pixel for both background and Mask formats is 3.
				byte* backgroundPtr = (byte*)backgroundBmp.Scan0.ToPointer(); 
                byte* maskPtr = (byte*)maskBmp.Scan0.ToPointer();
                byte* destPtr = (byte*)destBmp.Scan0.ToPointer();


                //Calculate pixel offsets between the end of each scanline and the beginnning of each next scanline   
                int backBmpSclinOffs = (backgroundBmp.Width * bytesPerPixel3); 
                int destBmpSclinOffs = (destBmp.Width * bytesPerPixel4);
                // Background and mask row skips are both derived from the background's width times
                // 3, the destination's from its width times 4; a 32 bpp stride is always width *
                // 4, so the destination skip is 0.
                int backBmpStrideOffset = backgroundBmp.Stride - backBmpSclinOffs;
                int maskBmpStrideOffset = maskBmp.Stride - backBmpSclinOffs;
                int destBmpStrideOffset = destBmp.Stride - destBmpSclinOffs;

                for (int j = 0; j < dest.Height; ++j)
                {
                    for (int i = 0; i < dest.Width; ++i)
                    {
                        // Colour comes from the background and the grey level from the mask, as
                        // the integer average of its three bytes.
                        int colour = (*maskPtr + *(maskPtr + 1) + *(maskPtr + 2)) / 3;
                        
                        *destPtr = *backgroundPtr;
                        *(destPtr + 1) = *(backgroundPtr + 1);
                        *(destPtr + 2) = *(backgroundPtr + 2);
                        // With decode[0] = 0 the grey level is the alpha, otherwise its
                        // complement: a mask average of 200 gives alpha 200, or 255 - 200 = 55.
                        if (imageData.decode[0] == 0)
                        {
                            *(destPtr + 3) = (byte)colour;
                        }
                        else
                        {
                            *(destPtr + 3) = (byte)(255 - colour);
                        }

                        backgroundPtr += bytesPerPixel3;
                        maskPtr += bytesPerPixel3;
                        destPtr += bytesPerPixel4;
                    }

                    // At the end of the for loops, the pointers have just
                    // passed the end of each scanline.
                    // Increment the pointers by the offset values to position
                    // them on the first byte of the respective next scanlines.
                    backgroundPtr += backBmpStrideOffset;
                    maskPtr += maskBmpStrideOffset;
                    destPtr += destBmpStrideOffset;
                }
                // Unlock the bits.
                dest.UnlockBits(destBmp);
                background.UnlockBits(backgroundBmp);
                mask.UnlockBits(maskBmp);
            }
            catch (Exception e)
            {
                if ((DebugMessagesLevel & 0x100) > 0)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
            return dest;
        }




        /// <summary>
        /// Parses the page content stream: tracks the transformation matrix of each image,
        /// flags visible and hidden text and optionally removes hidden text objects.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="removeTextTag">True to remove hidden text objects.</param>
        void ProcessContentStream(int pageNumber, bool removeTextTag)
        {
			// Works on the decoded content bytes the reader returns for the page; stripTextBytes
			// is sized to the whole content, since the rewritten stream can only be shorter.
			byte[] contentBytes=iTextPdfReader.GetPageContent(pageNumber);
			byte[] stripTextBytes = new byte[contentBytes.Length];
			string strToken;
			bool beginTr3 = false;
			bool endTr3 = false;

			// Parse fills operands with one instruction at a time, operands first and the operator
			// last, and leaves the list empty at the end of the content, which ends the loop.
			PdfContentParser ps = new PdfContentParser(new PRTokeniser(contentBytes));
			ArrayList operands = new ArrayList();


			//Image CTM
			CTMModifications ctm_old = null;
			// ctm_new is the entry for the current nesting level and ctm_old the last one stored
			// in ctmModifications; the revert branch steps back through Parent.
			CTMModifications ctm_new = null;
			ImageData imageData = null;
            // Counter that gives each painted image its drawOrder in content order.
            int imageJob = 0;

			// Byte offsets for stripping: offset_g_Start is where the current span begins,
			// offset_lastEnd where the next kept run starts, offset_lastStart just past the
			// operator closing a span, and offset_idx how many bytes stripTextBytes holds so far.
			int offset_g_Start = 0;
			int offset_G_Stop = 0;
			int offset_lastEnd = 0;
			int offset_lastStart = 0;
			int offset_idx=0;
			
			Matrix imageMatrix;
            ps.Parse(operands);//parse operators
            while (operands.Count> 0)
			{
                // FilePointer is the tokeniser position just past the instruction that was parsed.
                offset_G_Stop = (int)ps.Tokeniser.FilePointer;
                
                strToken = operands[operands.Count - 1].ToString();

                // Records the start of a span two bytes before the file pointer, for the branch at
                // the closing operator to strip from.
                if (NameTableReader.ax(634679692).Equals(strToken))
				{
					offset_g_Start = offset_G_Stop-2;					
				}

				// This branch reads its first operand as an integer. 3 marks the current CTM level
				// as a Tr3Region and flags hidden text, once per call since endTr3 prevents a
				// second flag; any other value clears Tr3Region.
				if (NameTableReader.ax(634679701).Equals(strToken))
				{
                    if (ctm_new == null)
                    {
                        ctm_new = new CTMModifications(DefaultCTM);
                    }
                    if (Convert.ToInt32(operands[0].ToString()) == 3)
                    {
                        if (!endTr3)
                        {
                            MarkHiddenText();
                        }
                        endTr3 = true;
                        ctm_new.Tr3Region = true; 
                    }
                    else
                    {
                        ctm_new.Tr3Region = false;
                    }
                }


                // At the operator closing a span, visible text is flagged unless the span lies in
                // a Tr3Region or visible text was already flagged; beginTr3 is never reset here,
                // so this happens at most once per call.
                if (NameTableReader.ax(634679710).Equals(strToken))
                {
                    if (!(beginTr3 || (ctm_new != null && ctm_new.Tr3Region)))
                    {
                        this.MarkVisibleText();
                        beginTr3 = true;
                    }
                    // When stripping is on and the span lies in a Tr3Region, the bytes from
                    // offset_lastEnd up to the span start are kept and the span skipped. With
                    // lastEnd 0, span start 20 and the closing operator ending at 49, bytes 0 to
                    // 19 are kept, offset_idx becomes 20 and copying resumes at 50.
                    if (removeTextTag == true)
                    {
	                    offset_lastStart = (int)ps.Tokeniser.FilePointer+1;
						if (ctm_new == null)
						{
							ctm_new = new CTMModifications(DefaultCTM);
						}
						if (ctm_new.Tr3Region)
						{
							// Reading moves the tokeniser's file position, so it is sought back to
							// just past the closing operator afterwards; without that, parsing
							// would resume from the wrong place.
							ps.Tokeniser.File.Seek(offset_lastEnd);
							ps.Tokeniser.File.Read(stripTextBytes, offset_idx, offset_g_Start - offset_lastEnd);


							offset_idx += offset_g_Start - offset_lastEnd;
							ps.Tokeniser.File.Seek(offset_lastStart);
							offset_lastEnd = (int)ps.Tokeniser.FilePointer;

						}
                    }
				}


                // Starts a new CTM level. If the current level has a matrix, it is stored in
                // ctmModifications and a child built from it becomes current; otherwise a fresh
                // level seeded from DefaultCTM takes its place.
                if (NameTableReader.ax(634679719).Equals(strToken))
                {
                    if ((ctm_new != null) &&
                        (ctm_new.TransformationMatrix != null))
                    {
                        ctm_old = ctm_new;
                        ctmModifications.Add(ctm_old);
                        ctm_new = new CTMModifications(ctm_old);

                    }
                    else ctm_new = new CTMModifications(DefaultCTM);
                }

                //Modify CTM
                else if (NameTableReader.ax(634679727).Equals(strToken))
                {
                    // Six operands in a b c d e f order, parsed with the invariant culture so a
                    // decimal point reads the same under every locale.
                    imageMatrix = new Matrix(Convert.ToSingle(operands[0].ToString(),
                        CultureInfo.InvariantCulture),
                        Convert.ToSingle(operands[1].ToString(),
                        CultureInfo.InvariantCulture),
                        Convert.ToSingle(operands[2].ToString()
                        , CultureInfo.InvariantCulture),
                        Convert.ToSingle(operands[3].ToString(),
                        CultureInfo.InvariantCulture),
                        Convert.ToSingle(operands[4].ToString()
                        , CultureInfo.InvariantCulture),
                        Convert.ToSingle(operands[5].ToString(),
                        CultureInfo.InvariantCulture));

                    // Combines the new matrix with the current level: a new level takes it as it
                    // is, a level without a matrix starts from a clone of ctm_old's matrix so the
                    // stored level stays unchanged, and a level with a matrix is multiplied in
                    // place.
                    if (ctm_new == null)
                    {
                        ctm_new = new CTMModifications();
                        ctm_new.TransformationMatrix = imageMatrix;
                    }
                    else
                    {
                        if (ctm_new.TransformationMatrix == null)
                        {
                            if (ctm_old != null)
                            {
                                var matrixClone = ctm_old.TransformationMatrix.Clone();

                                // Multiply uses the default prepend order, so the new matrix
                                // applies to points before the inherited one: with an inherited
                                // translation by (100, 0) and a new scale by 2, the point (1, 1)
                                // goes first to (2, 2) and then to (102, 2).
                                matrixClone.Multiply(imageMatrix);
                                ctm_new.TransformationMatrix = matrixClone;
                            }
                            else
                            {
                                ctm_new.TransformationMatrix = imageMatrix;
                            }
                        }

                        else
                        {
                            ctm_new.TransformationMatrix.Multiply(imageMatrix);
                        }


                    }

                }

                //Image
                else if (NameTableReader.ax(634679736).Equals(strToken))
                {
                    // Operand 0 is the image's resource name as written, such as /Im1, matched
                    // against the ImageData.name set by GetAttributes; names that were not
                    // collected are ignored.
                    imageData = images.Find(m => m.name == operands[0].ToString());
                    if (imageData != null)
                    {
                        // A second occurrence of the same image overwrites drawOrder and matrix,
                        // so only its last placement is kept.
                        imageData.drawOrder = imageJob++;
                        imageData.imageUsed = true;

                        if (ctm_new != null)
                        {
                            // The matrix is copied element by element so later in-place
                            // multiplications on ctm_new do not move images already placed.
                            imageData.rawTransformations = new Matrix(ctm_new.TransformationMatrix.Elements[0],
                                ctm_new.TransformationMatrix.Elements[1],
                                ctm_new.TransformationMatrix.Elements[2],
                                ctm_new.TransformationMatrix.Elements[3],
                                ctm_new.TransformationMatrix.Elements[4],
                                ctm_new.TransformationMatrix.Elements[5]);
                        }


                    }
                }

                //Revert CTM
                else if (NameTableReader.ax(634679617).Equals(strToken))
                {
                    // Ends the current level: Tr3Region is cleared and the parent level becomes
                    // current, or a new empty level when there is no parent.
                    ctm_new.Tr3Region = false;
                    if (ctm_new.Parent == null)
                    {
                        ctm_new = new CTMModifications();
                    }
                    else
                    {
                        ctm_new = ctm_new.Parent;
                    }
                }

                ps.Parse(operands);

            }

			// After parsing, the content from offset_lastEnd to the end is appended and the page
			// content replaced. Continuing the example, 100 content bytes with lastEnd 50 add 50
			// bytes, so the new stream is 70 bytes. Nothing is rewritten unless a Tr3Region was
			// seen.
			if ((removeTextTag == true) && (endTr3 == true))
			{
				ps.Tokeniser.File.Seek(offset_lastEnd);
				ps.Tokeniser.File.Read(stripTextBytes, offset_idx, (int)ps.Tokeniser.File.Length - offset_lastEnd);
				ps.Tokeniser.File.Seek(offset_lastStart);
				offset_idx += (int)ps.Tokeniser.File.Length - offset_lastEnd;
				byte[] processedBytes = new byte[offset_idx];
				Array.Copy(stripTextBytes, processedBytes, offset_idx);
				iTextPdfReader.SetPageContent(pageNumber, processedBytes);
            }
        }

        void MarkVisibleText()
        {

            // Only a page key seeded by ExtractImagesFromPage is changed, and the loop stops right
            // after the write so the enumeration does not continue over the changed dictionary.
            foreach (KeyValuePair<int, bool> t in this.ContainsVisibleTextField)
            {
                if (t.Key == CurrentPageNumber)
                {
                    ContainsVisibleTextField[CurrentPageNumber] = true;
                    break;
                }
            }

        }
        void MarkHiddenText()
        {
            // Same rule as MarkVisibleText for ContainsHiddenTextField: nothing changes unless the
            // current page already has an entry.
            foreach (KeyValuePair<int, bool> t in this.ContainsHiddenTextField)
            {
                if (t.Key == CurrentPageNumber)
                {
                    ContainsHiddenTextField[CurrentPageNumber] = true;
                    break;
                }
            }
        }

		void AppendToStream(PdfObject pdfobject, MemoryStream ms)
		{
			// Writes the object in PDF syntax into the stream; the null writer argument is passed
			// straight to ToPdf.
			pdfobject.ToPdf(null, ms);
		}
		void AppendToStream(string pdfStreamCmd, MemoryStream ms)
		{
			// ASCII encoding, so a non-ASCII character in the command becomes '?'; the stream is
			// flushed after each write.
			ASCIIEncoding e = new ASCIIEncoding();
			byte []bytes = e.GetBytes(pdfStreamCmd);

			ms.Write(bytes, 0, bytes.Length);
			ms.Flush();
		}

        /// <summary>
        /// Removes from the page content each span in which the branch with operand 3 was hit, then
        /// stores the shorter stream. Unlike ProcessContentStream, it keeps that state in beginTr3
        /// for each span rather than for each CTM level, and it flags visible text at every span
        /// start.
        /// </summary>
        void StripEmbeddedText(int pageNumber)
        {
			byte[] contentBytes = iTextPdfReader.GetPageContent(pageNumber);
			byte[] stripEmbeddedTextBytes = new byte[contentBytes.Length];

			string strToken;
			bool beginTr3 = false;
			int offset_g_Start = 0;
			int offset_G_Stop = 0;
			int offset_lastEnd = 0;
			int offset_lastStart = 0;
			int offset_idx = 0;

			PdfContentParser pdfContentParser = new PdfContentParser(new PRTokeniser(contentBytes));
			ArrayList operands = new ArrayList();
			pdfContentParser.Parse(operands);
			while (operands.Count > 0)
			{
				offset_G_Stop = (int)pdfContentParser.Tokeniser.FilePointer;

				strToken = operands[operands.Count - 1].ToString();

				if (NameTableReader.ax(634679692).Equals(strToken))
				{
					// A new span starts: the flag is cleared and the span start is recorded two
					// bytes before the file pointer.
					beginTr3 = false;
					offset_g_Start = offset_G_Stop - 2;
					this.MarkVisibleText();
				}

				if (NameTableReader.ax(634679701).Equals(strToken))
				{
					if (Convert.ToInt32(operands[0].ToString()) == 3)
					{
						beginTr3 = true;
					}
				}


				if (NameTableReader.ax(634679710).Equals(strToken))
				{
					// As in ProcessContentStream, the bytes up to the span start are kept, copying
					// resumes just past the closing operator, and the file position is restored
					// after the read.
					offset_lastStart = (int)pdfContentParser.Tokeniser.FilePointer+1;
					if (beginTr3)
					{
						pdfContentParser.Tokeniser.File.Seek(offset_lastEnd);
						pdfContentParser.Tokeniser.File.Read(stripEmbeddedTextBytes, offset_idx, offset_g_Start-offset_lastEnd);
						
						
						offset_idx += offset_g_Start - offset_lastEnd;
						pdfContentParser.Tokeniser.File.Seek(offset_lastStart);
						offset_lastEnd = (int)pdfContentParser.Tokeniser.FilePointer;
						
					}
					beginTr3 = false;
				}

				
			pdfContentParser.Parse(operands);
            }

			// The remainder is appended and the page rewritten only when something was kept
			// before, that is when offset_idx is above 0.
			if (offset_idx > 0)
			{
				pdfContentParser.Tokeniser.File.Seek(offset_lastEnd);
                pdfContentParser.Tokeniser.File.Read(stripEmbeddedTextBytes, offset_idx, (int)pdfContentParser.Tokeniser.File.Length - offset_lastEnd);
				pdfContentParser.Tokeniser.File.Seek(offset_lastStart);
				offset_idx += (int)pdfContentParser.Tokeniser.File.Length - offset_lastEnd;
                byte[] processedBytes = new byte[offset_idx];
                Array.Copy(stripEmbeddedTextBytes, processedBytes, offset_idx);
                iTextPdfReader.SetPageContent(pageNumber, processedBytes);
			}
		}

        /// <summary>
        /// Reads the page content bytes token by token and sets the resolution of each placed image.
        /// </summary>
        /// <param name="page">The PDF page.</param>
        private void ProcessPageContentBytes(PdfDictionary page)
        {
            // Scans the joined content streams with its own tokenizer instead of PdfContentParser,
            // reading operands backwards from each operator with ReadPreviousToken.
            byte[] contentBytes = null;
            contentBytes = GetPageContentBytes(page, contentBytes);
            int position = 0;
            string strToken;
            CTMModifications ctm_old = null;
            CTMModifications ctm_new = null;
            bool textFound = false;

            // SkipWhitespace reads content[position] before any bound check, so this condition,
            // keeping position below the length, is what makes that read valid.
            while (position < contentBytes.Length)
            {
                ImageData imageData = null;
                strToken = ReadNextToken(contentBytes, ref position);

                // Only the first match of this operator flags visible text, and only when the page
                // already has a key in ContainsVisibleTextField.
                if (!textFound && strToken == NameTableReader.ax(634679692))
                {
                    textFound = true;
                    foreach (KeyValuePair<int, bool> t in ContainsVisibleTextField)
                    {
                        if (t.Key == CurrentPageNumber)
                        {
                            ContainsVisibleTextField[CurrentPageNumber] = true;
                            break;
                        }
                    }
                }

                // Same push logic as in ProcessContentStream, except that a fresh level starts
                // empty rather than seeded from DefaultCTM.
                if (strToken == NameTableReader.ax(634679719))
                {
                    if (ctm_new != null && ctm_new.TransformationMatrix != null)
                    {
                        ctm_old = ctm_new;
                        ctmModifications.Add(ctm_old);
                        ctm_new = new CTMModifications(ctm_old);
                    }
                    else
                    {
                        ctm_new = new CTMModifications();
                    }
                }
                else if (strToken == NameTableReader.ax(634679727))
                {
                    // ReadPreviousToken walks left from the operator, so operands arrive last
                    // first: for 1 0 0 1 50 60, operands[0] is 60 and operands[5] is 1, and the
                    // Matrix takes them in reverse to restore 1, 0, 0, 1, 50, 60.
                    int operandPosition = position;
                    float[] operands = new float[6];
                    for (int i = 0; i < 6; i++)
                    {
                        string operand = ReadPreviousToken(contentBytes, ref operandPosition);
                        operands[i] = (float)Convert.ToDouble(operand, CultureInfo.InvariantCulture);
                    }
                    Matrix imageMatrix = new Matrix(operands[5], operands[4], operands[3], operands[2], operands[1], operands[0]);

                    if (ctm_new == null)
                    {
                        ctm_new = new CTMModifications();
                        ctm_new.TransformationMatrix = imageMatrix;
                    }
                    else if (ctm_new.TransformationMatrix == null)
                    {
                        if (ctm_old != null)
                        {
                            var matrixClone = ctm_old.TransformationMatrix.Clone();
                            matrixClone.Multiply(imageMatrix);
                            ctm_new.TransformationMatrix = matrixClone;
                        }
                        else
                        {
                            ctm_new.TransformationMatrix = imageMatrix;
                        }
                    }
                    else
                    {
                        ctm_new.TransformationMatrix.Multiply(imageMatrix);
                    }
                }
                else if (strToken == NameTableReader.ax(634679736))
                {
                    int operandPosition = position;
                    string imageName = ReadPreviousToken(contentBytes, ref operandPosition);
                    imageData = images.Find(m => m.name == imageName);
                    if (imageData != null)
                    {
                        imageData.imageUsed = true;
                        // The vertical offset is measured from the page top: with page height 792,
                        // d = 100 and OffsetY = 600, offsetY is 792 - 700 = 92 points.
                        double offsetY = pageSize.Height - (ctm_new.TransformationMatrix.Elements[3] + ctm_new.TransformationMatrix.OffsetY);
                        // Scale per image pixel: a placement 200 points wide of a 400 pixel image
                        // gives 0.5. Both offsets use ResolutionY_, which equals ResolutionX_ at
                        // their shared default of 72.
                        Matrix transformations = new Matrix(ctm_new.TransformationMatrix.Elements[0] / imageData.width, 0, 0,
                            ctm_new.TransformationMatrix.Elements[3] / imageData.height,
                            ctm_new.TransformationMatrix.Elements[4] * ResolutionY_ / 72f,
                            (float)offsetY * ResolutionY_ / 72f);
                        imageData.transformations = transformations;
                        // The image's resolution is set so its pixels cover the placement: a scale
                        // of 0.5 points per pixel gives 72 / 0.5 = 144 dpi.
                        FreeImageAPI.FreeImage.SetResolutionX(imageData.fibitmap, (uint)(ResolutionX_ / transformations.Elements[0]));
                        FreeImageAPI.FreeImage.SetResolutionY(imageData.fibitmap, (uint)(ResolutionY_ / transformations.Elements[3]));
                    }
                }
                else if (strToken == NameTableReader.ax(634679617))
                {
                    if (ctm_new.Parent == null)
                    {
                        ctm_new = new CTMModifications();
                    }
                    else
                    {
                        ctm_new = ctm_new.Parent;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the decoded content bytes of a page, joining all content streams.
        /// </summary>
        /// <param name="page">The PDF page.</param>
        /// <param name="content">The content bytes.</param>
        /// <returns>The content bytes.</returns>
        private byte[] GetPageContentBytes(PdfDictionary page, byte[] content)
        {
            PRStream stream;
            // Contents may be an array of streams or a single reference; each entry has to be an
            // indirect reference to a stream, as the casts require.
            PdfArray contents = page.GetAsArray(PdfName.CONTENTS);
            if (contents != null)
            {
                int length = 0;
                foreach (PdfObject item in contents.ArrayList)
                {
                    PRIndirectReference reference = (PRIndirectReference)item;
                    stream = (PRStream)PdfReader.GetPdfObject(reference);
                    // The first stream is taken as it is and each later one appended after the
                    // bytes gathered so far: streams of 100 and 50 bytes give 150, the second
                    // starting at offset 100.
                    if (length == 0)
                    {
                        content = PdfReader.GetStreamBytes(stream);
                    }
                    else
                    {
                        byte[] bytes = PdfReader.GetStreamBytes(stream);
                        byte[] combined = new byte[bytes.Length + content.Length];
                        content.CopyTo(combined, 0);
                        bytes.CopyTo(combined, length);
                        content = combined;
                    }
                    length = content.Length;
                }
            }
            else
            {
                PRIndirectReference reference = (PRIndirectReference)page.Get(PdfName.CONTENTS);
                stream = (PRStream)PdfReader.GetPdfObject(reference);
                content = PdfReader.GetStreamBytes(stream);
            }
            return content;
        }

        /// <summary>
        /// Reads the next token after the given position.
        /// </summary>
        private string ReadNextToken(byte[] content, ref int position)
        {
            StringBuilder token = new StringBuilder();
            // Leaves position on the first byte after the token, where the next call or
            // ReadPreviousToken starts; returns an empty string when only whitespace remains.
            position = SkipWhitespace(content, position);
            if (position < content.Length)
            {
                char c = (char)content[position];
                while (!PRTokeniser.IsWhitespace(c) && c != '\n' && c != '\r')
                {
                    token.Append(c);
                    position++;
                    if (position >= content.Length)
                    {
                        break;
                    }
                    c = (char)content[position];
                }
            }
            return token.ToString();
        }

        /// <summary>
        /// Skips white space from the given position.
        /// </summary>
        private int SkipWhitespace(byte[] content, int position)
        {
            // Reads content[position] before testing the bound, so position must be below the
            // length when this is called.
            char c = (char)content[position];
            while ((PRTokeniser.IsWhitespace(c) || c == '\n' || c == '\r') && position < content.Length)
            {
                position++;
                if (position >= content.Length)
                {
                    break;
                }
                c = (char)content[position];
            }
            return position;
        }

        /// <summary>
        /// Reads the token before the given position.
        /// </summary>
        private string ReadPreviousToken(byte[] content, ref int position)
        {
            StringBuilder token = new StringBuilder();
            // Steps back over the token ending just before position, then over whitespace, then
            // collects the token before it right to left. In content such as q 50 60 cm, with
            // position just after cm, the result is 60 and position ends just after 60, so the
            // next call yields 50.
            position = position - 1;
            char c = (char)content[position];
            while (!PRTokeniser.IsWhitespace(c) && c != '\n' && c != '\r' && position >= 1)
            {
                position = position - 1;
                c = (char)content[position];
            }
            while ((PRTokeniser.IsWhitespace(c) || c == '\n' || c == '\r') && position >= 1)
            {
                position = position - 1;
                c = (char)content[position];
            }
            int index = position;
            position = position + 1;
            while (!PRTokeniser.IsWhitespace(c) && c != '\n' && c != '\r' && index >= 1)
            {
                token.Insert(0, c);
                index--;
                c = (char)content[index];
            }
            return token.ToString();
        }

        /// <summary>
        /// Gets the images of the page resources.
        /// </summary>
        /// <param name="page">The PDF page.</param>
        /// <param name="imageStack">The image stack.</param>
        /// <param name="pdfReader">The iTextSharp PdfReader.</param>
		private void GetImageObjects(PdfDictionary page, List<ImageData> imageStack, PdfReader pdfReader)
        {

            // Resources and the XObject entry may be indirect, so both are resolved; a page
            // without an XObject dictionary adds nothing, while a missing Resources entry makes
            // the Get call throw.
            PdfDictionary resources = (PdfDictionary)PdfReader.GetPdfObject(page.Get(PdfName.RESOURCES));
            PdfDictionary xobjects = (PdfDictionary)PdfReader.GetPdfObject(resources.Get(PdfName.XOBJECT));

            if (xobjects != null)
            {

                GetAttributes(xobjects, pdfReader, imageStack);
            }
        }

        /// <summary>
        /// Get Attributes.
        /// </summary>
        /// <param name="page">The XObject dictionary.</param>
        /// <param name="pdfReader">The iTextPdfReader.</param>
        /// <param name="imageStack">The image stack.</param>
        private void GetAttributes(PdfDictionary page, PdfReader pdfReader, List<ImageData> imageStack)
        {
            // Walks every entry of an XObject dictionary: images are decoded and added to
            // imageStack, and forms and groups are searched recursively through GetImageObjects.
            foreach (PdfName pdfObject in page.Keys)
            {
                PdfObject obj = page.Get(pdfObject);
                if (obj.IsIndirect())
                {
                    PdfDictionary pdfImage = (PdfDictionary)PdfReader.GetPdfObject(obj);
					// An image carrying an SMask entry ends the scan of this dictionary: Close
					// disposes and clears everything collected so far and the method returns.
					if (pdfImage.Contains(PdfName.SMASK))
                    {
						Close();
						if ((DebugMessagesLevel & 0x100) > 0)
						{
							Console.WriteLine("Unsupported format - Image has S-Mask, cannot process in current release");
						}
						return;
                    }
					PdfName subtype = (PdfName)PdfReader.GetPdfObject(pdfImage.Get(PdfName.SUBTYPE));

                    if (PdfName.IMAGE.Equals(subtype))
                    {
                        string imageName = pdfObject.ToString();
                        string imageID = obj.ToString();
                        // Slashes become spaces so the name can sit in a file name: /Im1 on page 3
                        // gives TempFolder\p_3_ Im1, the base path for this image's temporary
                        // files.
                        imageName = imageName.Replace('/', ' ').Replace('\\', ' ');
						string path = TempFolder + @"\" + "p_" + PageNumber + "_" + imageName;
						

                        // A null FIBITMAP, which comes back when no decoding branch succeeded,
                        // drops the image without any record.
                        FIBITMAP currentImage =  ExtractImage(obj, pdfImage, pdfReader, path);

                        if (!currentImage.IsNull)
                        {
                            ImageData imgData = new ImageData();

                            imgData.imageID = imageID;
                            imgData.name = pdfObject.ToString();
                            imgData.fibitmap =currentImage;
                           
                            foreach (PdfName key in pdfImage.Keys)
                            {

                                switch (key.ToString())
                                {

                                    case "/Width":
                                        imgData.width = pdfImage.GetAsNumber(PdfName.WIDTH).IntValue;
                                        // Estimates the image's resolution as pixels per page inch
                                        // with integer division: 2550 pixels across a 612 point
                                        // page give 2550 * 72 / 612 = 300, raising maxResolution
                                        // from 150 to 300. maxResolution only grows, so the
                                        // sharpest image sets the output resolution, and a zero
                                        // page width throws.
                                        int widthResolution = (int)(imgData.width * ResolutionX_) / pageSize.Width;
                                        if (maxResolution < widthResolution)
                                        {
                                            maxResolution = widthResolution;
                                        }
                                        break;
                                    case "/Height":
                                        imgData.height = pdfImage.GetAsNumber(PdfName.HEIGHT).IntValue;
                                        int heightResolution = (int)(imgData.height * ResolutionY_) / pageSize.Height;
                                        if (maxResolution < heightResolution)
                                        {
                                            maxResolution = heightResolution;
                                        }
                                        break;
                                    case "/BitsPerComponent":
                                        int bitsPerComponent = pdfImage.GetAsNumber(PdfName.BITSPERCOMPONENT).IntValue;
                                        // bitsPerComponent stores a pixel format mapped by
                                        // GetPixelFormat: 8 gives Format8bppIndexed and 1 gives
                                        // Format1bppIndexed.
                                        imgData.bitsPerComponent = GetPixelFormat(bitsPerComponent);
                                        if (bitsPerComponent > maxBitsPerComponent)
                                        {
                                            maxBitsPerComponent = bitsPerComponent;
                                        }
                                        break;
                                    case "/ImageMask":
                                        imgData.imageMask = pdfImage.GetAsBoolean(PdfName.IMAGEMASK).BooleanValue;
                                        break;
                                    case "/Decode":
                                        PdfArray decode = pdfImage.GetAsArray(PdfName.DECODE);
                                        // Only the first two entries are kept, and only when both
                                        // are numbers.
                                        if (decode != null && decode.Length > 0 && decode[0].IsNumber())
                                        {
                                            if (decode[1].IsNumber())
                                            {
                                                PdfNumber number1 = (PdfNumber)decode[0];
                                                var number2 = (PdfNumber)decode[1];
                                                imgData.decode[0] = number1.DoubleValue;
                                                imgData.decode[1] = number2.DoubleValue;
                                            }
                                        }
                                        break;
                                    case "/Mask":
                                        // The mask is loaded by recursing on a one-entry
                                        // dictionary holding just the Mask reference; that call
                                        // records it with imageID equal to maskObject.ToString(),
                                        // the same text stored in imgData.mask, which is how
                                        // InjectStencilMaskImage finds it. Its name becomes /Mask.
                                        PdfDictionary xobject = new PdfDictionary();
                                        if (xobject != null)
                                        {
                                            PdfObject maskObject = pdfImage.Get(PdfName.MASK);
                                            imgData.mask = maskObject.ToString();
                                            xobject.Put(PdfName.MASK, maskObject);
                                            GetAttributes(xobject, pdfReader, imageStack);
                                        }
                                        break;
                                    case "/SMask":
                                        PdfDictionary xobject1 = (PdfDictionary)PdfReader.GetPdfObject(obj);
                                        if (xobject1 != null)
                                        {
                                            PdfObject sMaskObject = pdfImage.Get(PdfName.SMASK);
                                            imgData.sMask = sMaskObject.ToString();
                                            GetAttributes(xobject1, pdfReader, imageStack);
                                        }
                                        break;
                                }
                            }
                            // The image is added after its Mask entry was processed, so a mask
                            // image comes before the image that uses it in imageStack.
                            imageStack.Add(imgData);

                        }
                    }
                    else if ((PdfName.FORM.Equals(subtype)) || (PdfName.GROUP.Equals(subtype)))
                    {
                        // Forms and groups are searched through their own Resources, so images
                        // nested in them join the same list.
                        GetImageObjects(pdfImage, imageStack, pdfReader);
                    }
                }
            }


        }

        /// <summary>
        /// Extract an image object into a FreeImage bitmap.
        /// </summary>
        /// <param name="obj">Image object</param>
        /// <param name="pdfImage">The image dictionary.</param>
        /// <param name="pdfReader">The iTextSharp PdfReader.</param>
        /// <param name="path">The base path for temporary files of the image.</param>
        /// <returns>The image.</returns>
        private FIBITMAP ExtractImage(PdfObject obj,
            PdfDictionary pdfImage, PdfReader pdfReader, string path)
        {
            FIBITMAP image = new FIBITMAP();
            try
            {
                // obj has to be an indirect reference; the stream is fetched again by its object
                // number and its raw, still encoded bytes are read.
                int objectNumber = ((PRIndirectReference)obj).Number;

                PdfObject pdfObject = pdfReader.GetPdfObject(objectNumber);

                var st = (PdfStream)pdfObject;
                var streamBuff = PdfReader.GetStreamBytesRaw((PRStream)st);
                var mem = new MemoryStream(streamBuff);
                string filterValue = string.Empty;

                try
                {
                    try
                    {
                        if (pdfImage.Contains(PdfName.FILTER))
                        {
                            // The Filter value is compared as text, so both a single name and an
                            // array of names are matched with Contains.
                            filterValue = pdfImage.Get(PdfName.FILTER).ToString();
                        }
                        // A filter text containing this name-table entry is handled as an array of
                        // filters applied in order: FlateDecode data is inflated, DCTDecode data
                        // is left for FreeImage to read, and the other listed filter is decoded by
                        // DecodeImage with its index so the matching DecodeParms entry is used.
                        if (filterValue.Contains(NameTableReader.ax(634679396)))
                        {
                            var pdfArrayList = ((PdfArray)pdfImage.Get(PdfName.FILTER)).ArrayList;
                            byte[] dctByte = PdfReader.GetStreamBytesRaw((PRStream)st);
                            for (int index = 0; index < pdfArrayList.Count; index++)
                            {
                                var pdfobject = (PdfObject)pdfArrayList[index];
                                if (pdfobject.ToString().Contains("FlateDecode"))
                                {
                                    dctByte = PdfReader.FlateDecode(dctByte);
                                }
                                else if (pdfobject.ToString().Contains("DCTDecode"))
                                {
                                    continue;
                                }
                                else if (pdfobject.ToString().Contains(NameTableReader.ax(634679315)))
                                {
                                    dctByte = DecodeImage(st, dctByte, pdfImage, path, index);
                                }
                            }

                            mem.Dispose();

                            // DecodeImage returns null when its decoder fails, leaving image null.
                            if (dctByte != null)
                            {
                                mem = new MemoryStream(dctByte);
                                image = FreeImageAPI.FreeImage.LoadFromStream(mem);
                                if (image.IsNull)
                                {
                                    // If FreeImage cannot read the decoded bytes,
                                    // SaveRawImageAsBitmap writes them as a bitmap file in
                                    // TempFolder, which is loaded instead.
                                    if (SaveRawImageAsBitmap(pdfReader, st, streamBuff) == true)
                                    {
                                        image = FreeImageAPI.FreeImage.LoadEx(TempFolder + NameTableReader.ax(634679337));
                                    }
                                }
                            }
                        }
                        else if ((filterValue.Contains("FlateDecode")) && (!pdfImage.Contains(PdfName.IMAGEMASK)))
                        {
                            // Flate data that is not an image mask is inflated; if FreeImage
                            // cannot read the result, the bytes are treated as raw samples by
                            // SaveRawImageAsBitmap.
                            var flatedecode = PdfReader.GetStreamBytesRaw((PRStream)st);
                            streamBuff = PdfReader.FlateDecode(flatedecode);
                            mem.Close();
                            mem = new MemoryStream(streamBuff);
                            mem.Position = 0;
                            image = FreeImageAPI.FreeImage.LoadFromStream(mem);
                            if (image.IsNull)
                            {
                                if (SaveRawImageAsBitmap(pdfReader, st, streamBuff) == true)
                                {
                                    image = FreeImageAPI.FreeImage.LoadEx(TempFolder + NameTableReader.ax(634679337));
                                }
                            }
                        }
                        else if (filterValue.Contains(NameTableReader.ax(634679357)))
                        {
                            // Writes the data with its globals to a file, runs the external
                            // decoder on it and loads the bitmap it produces, path\convert.bmp; a
                            // failure in either step leaves image null.
                            int globalsLength = 0, dataLength = 0;
                            if (WriteJbig2File(pdfReader, streamBuff, pdfImage, path, out globalsLength, out dataLength) == true)
                            {
                                if (RunJbig2Decoder(path, globalsLength, dataLength) == true)
                                {
                                    image = FreeImageAPI.FreeImage.LoadEx(path + @"\convert.bmp", FREE_IMAGE_LOAD_FLAGS.DEFAULT);
                                }
                            }
                        }
                        else if (filterValue.Contains(NameTableReader.ax(634679315)))
                        {
                            // Decoded by the external program, using decode parameter index 0.
                            streamBuff = DecodeImage(st, streamBuff, pdfImage, path, 0);
                            mem.Dispose();
                            if (streamBuff != null)
                            {
                                mem = new MemoryStream(streamBuff);
                                image = FreeImageAPI.FreeImage.LoadFromStream(mem);
                            }
                        }
                        else
                        {
                            // Any other filter, or none, is handed to FreeImage as it is, with the
                            // same raw-sample fallback; reaching this branch sets hasSMaskFlag,
                            // which makes SavePageImage use JPEG compression.
                            image = FreeImageAPI.FreeImage.LoadFromStream(mem);
                            if (image.IsNull)
                            {
                                if (SaveRawImageAsBitmap(pdfReader, st, streamBuff) == true)
                                {
                                    image = FreeImageAPI.FreeImage.LoadEx(TempFolder + NameTableReader.ax(634679337));
                                }
                            }
                            hasSMaskFlag = true;
                        }
                        if (!image.IsNull)
                        {
                            // With debug bit 0x100 each decoded image is also written to
                            // path\image.bmp.
                            if ((DebugMessagesLevel & 0x100) > 0)
                            {
                                FreeImage.SaveEx(image, path + @"\" + "image.bmp", FREE_IMAGE_FORMAT.FIF_BMP);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Decoding errors are swallowed here, so the caller gets a null bitmap;
                        // only failures before this point, such as obj not being an indirect
                        // reference, reach the caller.
                        if ((DebugMessagesLevel & 0x100) > 0)
                        {
                            Console.WriteLine(e.Message);
                        }

                    }
                }
                finally
                {
                    // Closes whichever stream mem refers to by now, which may be a replacement for
                    // the first one.
                    mem.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return image;
        }

        /// <summary>
        /// Converts raw image samples to a bitmap in the temporary folder according to the image color space.
        /// </summary>
        /// <param name="reader">The iTextSharp PdfReader.</param>
        /// <param name="image">The image stream.</param>
        /// <param name="imgByte">The image samples.</param>
        /// <returns>True if the bitmap was written.</returns>
        private bool SaveRawImageAsBitmap(PdfReader reader, PdfStream image, byte[] imgByte)
        {
            // Width, Height and BitsPerComponent must be present; every branch writes its result
            // to the same TempFolder file that ExtractImage loads after a true return.
            int width = image.GetAsNumber(PdfName.WIDTH).IntValue;
            int height = image.GetAsNumber(PdfName.HEIGHT).IntValue;
            int BitsPerComponent = image.GetAsNumber(PdfName.BITSPERCOMPONENT).IntValue;
            bool isExtracted = false;
            string colorSpaceValues = string.Empty;
            string alternate = string.Empty;
            int ncomp;
            byte[] iccBytes = null;

            // An array ColorSpace is identified by the first name in it: ICCBased and Indexed are
            // handled and any other kind returns false; a plain name goes to the branch at the
            // end.
            PdfArray pdfarray = image.GetAsArray(PdfName.COLORSPACE);
            if (pdfarray != null)
            {
                var pdfObjects = (PdfObject[])pdfarray.ArrayList.ToArray(typeof(PdfObject));

                var icsName = Array.Find(pdfObjects, o => o.IsName());

                if (icsName.ToString().Contains("ICCBased"))
                {
                    GetIccProfile(pdfarray, reader, out alternate, out iccBytes);

                    // One bit per component is unpacked bit by bit, and a Decode array whose first
                    // value is above 0 inverts the bits.
                    if (BitsPerComponent == 1)
                    {
                        bool reverseValue = false;
                        if (image.Contains(PdfName.DECODE) == true)
                        {
                            PdfArray pdfDecode = image.GetAsArray(PdfName.DECODE);
                            var decodeMin = (PdfNumber)pdfDecode[0];

                            if (decodeMin.DoubleValue > 0)
                                reverseValue = true;
                        }
                        isExtracted = GenerateBmpImage(new System.Collections.BitArray(imgByte),
                            width, height, reverseValue);
                    }
                    else
                    {
                        // Deeper samples are converted according to the ICC stream's Alternate
                        // space, which GenerateBmpImage accepts only as /DeviceRGB or /DeviceCMYK.
                        isExtracted = GenerateBmpImage(imgByte, width, height, BitsPerComponent, alternate);
                    }
                }
                else if (icsName.ToString().Contains("Indexed"))
                {
                    byte[] palette = null;
                    ncomp = ((PdfNumber)pdfarray[2]).IntValue;

                    // The base space is either a name, kept as colorSpaceValues, or a reference to
                    // an array; for an ICCBased array its Alternate is used, and CalRGB is refused
                    // with false.
                    if (pdfarray[1].IsName())
                    {
                        colorSpaceValues = pdfarray[1].ToString();
                    }
                    else
                    {
                        int baseNumber = ((PRIndirectReference)pdfarray[1]).Number;
                        PdfArray pdfarrayValue = (PdfArray)reader.GetPdfObject(baseNumber);


                        if (pdfarrayValue[0].ToString().Contains("ICCBased"))
                        {
                            int iccNumber = ((PRIndirectReference)pdfarrayValue[1]).Number;
                            var postScriptStream = (PdfStream)reader.GetPdfObject(iccNumber);
                            if (postScriptStream.Contains(PdfName.FILTER))
                            {
                                string filterValue = postScriptStream.Get(PdfName.FILTER).ToString();
                                if (filterValue.Contains("FlateDecode"))
                                {
                                    byte[] fileFlateBytes = PdfReader.GetStreamBytesRaw((PRStream)postScriptStream);
                                    palette = PdfReader.FlateDecode(fileFlateBytes);
                                }
                            }
                            GetIccProfile(postScriptStream, reader, out alternate, out iccBytes);
                        }
                        else if (pdfarrayValue[0].ToString().Contains("CalRGB"))
                        {
							return false;
                        }
                    }
                    // The lookup table comes from a string or from a Flate encoded stream; for a
                    // stream, its Alternate entry, if there is one, overrides the base name.
                    if (pdfarray[3].IsString())
                    {
                        palette = pdfarray[3].GetBytes();
                    }
                    else
                    {
                        int lookupNumber = ((PRIndirectReference)pdfarray[3]).Number;
                        var pdfStream = (PdfStream)reader.GetPdfObject(lookupNumber);

                        if (pdfStream.Contains(PdfName.FILTER))
                        {
                            string filterValue = pdfStream.Get(PdfName.FILTER).ToString();
                            if (filterValue.Contains("FlateDecode"))
                            {
                                byte[] fileFlateBytes = PdfReader.GetStreamBytesRaw((PRStream)pdfStream);
                                palette = PdfReader.FlateDecode(fileFlateBytes);
                            }
                        }

                        //Get Indexed Ncomp
                        if (pdfStream.Contains(PdfName.N)) ncomp = pdfStream.GetAsNumber(PdfName.N).IntValue;

                        if (pdfStream.Contains(PdfName.ALTERNATE))
                        {
                            string alternativeValue = pdfStream.Get(PdfName.ALTERNATE).ToString();
                            if (!string.IsNullOrEmpty(alternativeValue))
                                colorSpaceValues = alternativeValue;
                        }
                    }

                    // An Alternate from an ICC profile takes precedence over colorSpaceValues;
                    // with no palette or no known space nothing is written and false is returned.
                    if (palette != null)
                    {
                        if (!string.IsNullOrEmpty(alternate))
                        {
                            isExtracted = GenerateIndexedBmpImage(imgByte, palette, width, height, BitsPerComponent, alternate);
                        }
                        else if (!string.IsNullOrEmpty(colorSpaceValues))
                        {
                            isExtracted = GenerateIndexedBmpImage(imgByte, palette, width, height, BitsPerComponent, colorSpaceValues);
                        }
                    }
                }
            }
            else
            {
                // A single-name ColorSpace such as /DeviceRGB is passed on as its text, which
                // GenerateBmpImage matches exactly.
                PdfObject colorSpaceValue = image.Get(PdfName.COLORSPACE);
                colorSpaceValues = colorSpaceValue.ToString();
                if (BitsPerComponent == 1)
                {
                    bool reverseValue = false;
                    if (image.Contains(PdfName.DECODE) == true)
                    {
                        PdfArray pdfDecode = image.GetAsArray(PdfName.DECODE);
                        var decodeMin = (PdfNumber)pdfDecode[0];

                        if (decodeMin.DoubleValue > 0)
                            reverseValue = true;
                    }
                    isExtracted = GenerateBmpImage(new System.Collections.BitArray(imgByte),
                        width, height, reverseValue);
                }
                else
                {
                    isExtracted = GenerateBmpImage(imgByte, width, height, BitsPerComponent, colorSpaceValues);
                }
            }

            return isExtracted;
        }

        /// <summary>
        /// Gets the alternate color space and the decoded ICC profile of an ICC stream.
        /// </summary>
        private void GetIccProfile(PdfStream stream, PdfReader reader, out string Alt, out byte[] icc)
        {
            int i;
            string alternate = string.Empty;
            byte[] iccData = null;

            if (stream.Contains(PdfName.N))
            {
                i = stream.GetAsNumber(PdfName.N).IntValue;
            }

            // Alternate is returned as text such as /DeviceRGB; the profile bytes are returned
            // only when the stream is Flate encoded, otherwise null.
            if (stream.Contains(PdfName.ALTERNATE))
            {
                alternate = stream.Get(PdfName.ALTERNATE).ToString();
            }

            if (stream.Contains(PdfName.FILTER))
            {
                string filterValue = stream.Get(PdfName.FILTER).ToString();
                if (filterValue.Contains("FlateDecode"))
                {
                    var compressed = PdfReader.GetStreamBytesRaw((PRStream)stream);
                    iccData = PdfReader.FlateDecode(compressed);
                }
            }
            Alt = alternate;
            icc = iccData;
        }

        /// <summary>
        /// Gets the alternate color space and the decoded ICC profile of an ICCBased color space array.
        /// </summary>
        private void GetIccProfile(PdfArray array, PdfReader reader, out string Alt, out byte[] icc)
        {
            int i;
            string alternate = string.Empty;
            byte[] iccData = null;

            // Uses the first indirect entry whose stream is Flate encoded; Alternate is read from
            // each indirect stream visited up to then, so the last one seen wins.
            for (int c = 0; c < array.Size; c++)
            {
                PdfObject pdfObject = array[c];
                if (pdfObject.IsIndirect())
                {
                    int iccNumber = ((PRIndirectReference)pdfObject).Number;
                    var postScriptStream = (PdfStream)reader.GetPdfObject(iccNumber);
                    if (postScriptStream.Contains(PdfName.N))
                    {
                        i = postScriptStream.GetAsNumber(PdfName.N).IntValue;
                    }
                    if (postScriptStream.Contains(PdfName.ALTERNATE))
                    {
                        alternate = postScriptStream.Get(PdfName.ALTERNATE).ToString();
                    }
                    if (postScriptStream.Contains(PdfName.FILTER))
                    {
                        string filterValue = postScriptStream.Get(PdfName.FILTER).ToString();
                        if (filterValue.Contains("FlateDecode"))
                        {
                            var compressed = PdfReader.GetStreamBytesRaw((PRStream)postScriptStream);
                            iccData = PdfReader.FlateDecode(compressed);
                            break;
                        }
                    }
                }
            }
            Alt = alternate;
            icc = iccData;
        }

        /// <summary>
        /// Builds a bitmap from indexed samples and their palette and saves it to the temporary folder.
        /// </summary>
        private unsafe bool GenerateIndexedBmpImage(byte[] streamBuffer, byte[] palette, int width, int height, int BitsPerComponent, string Colorspace)
        {
            int bytesPerPixel = 4;
            bool retVal = false;
            PixelFormat pixelFormat = PixelFormat.Format24bppRgb;

            // Only /DeviceRGB, with 3 bytes per palette entry and 24 bpp output, and /DeviceCMYK,
            // with 4 bytes per entry converted to 32 bpp, are supported; any other space returns
            // false.
            switch (Colorspace)
            {
                case "/DeviceRGB":
                    bytesPerPixel = 3;
                    pixelFormat = PixelFormat.Format24bppRgb;
                    break;
                case "/DeviceCMYK":
                    pixelFormat = PixelFormat.Format32bppArgb;
                    bytesPerPixel = 4;
                    break;
                default:
                    {
                        return false;
                    }
            }

            // Each source byte is one palette index, so the buffer must hold at least width *
            // height bytes; the long product avoids int overflow for large images.
            if (streamBuffer == null || (long)width * height > streamBuffer.Length)
            {
                return false;
            }

            try
            {
                using (Bitmap bitmap = new Bitmap(width, height, pixelFormat))
                {
                    BitmapData bmpData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width,
                        bitmap.Height), ImageLockMode.WriteOnly,
                        bitmap.PixelFormat);
                    int widthIndex = width * bytesPerPixel;
                    // Rows are written width * bytesPerPixel bytes at a time and the stride
                    // remainder skipped: 101 RGB pixels fill 303 bytes of a 304 byte stride, so 1
                    // byte is skipped.
                    int strideIndex = bmpData.Stride - widthIndex;

                    byte* pointerx = (byte*)bmpData.Scan0.ToPointer();

                    // Work our way through all the file bytes and construct our bitmap.
                    fixed (byte* streambuffer = streamBuffer)
                    {
                        byte* streamBuffPtr = streambuffer;

                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                SetIndexedPixel(pointerx, streamBuffPtr, palette, bytesPerPixel);
                                streamBuffPtr++;
                                pointerx += bytesPerPixel;
                            }
                            pointerx += strideIndex;
                        }
                    }
                    bitmap.UnlockBits(bmpData);
                    // Written to the fixed TempFolder file that ExtractImage loads after a true
                    // return; each call overwrites it.
                    bitmap.Save(TempFolder + NameTableReader.ax(634679337));
                    retVal = true;
                }
            }
            catch (Exception e)
            {
                if ((DebugMessagesLevel & 0x100) > 0)
                {
                    Console.WriteLine(e.Message);
					Console.WriteLine(e.StackTrace);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Writes the palette color of an index to a pixel.
        /// </summary>
        private unsafe void SetIndexedPixel(byte* pixel, byte* index, byte[] palette, int bytesPerPixel)
        {
            // The index selects an entry of bytesPerPixel bytes: index 5 in an RGB palette reads
            // bytes 15, 16 and 17 and stores them as R, G, B into the B, G, R pixel layout. A
            // palette too short for the index throws, and the caller's catch returns false.
            int paletteIndex = *index * bytesPerPixel;
            if (bytesPerPixel == 3)
            {
                *(pixel + 2) = palette[paletteIndex++];
                *(pixel + 1) = palette[paletteIndex++];
                *pixel = palette[paletteIndex];
            }
            else if (bytesPerPixel == 4)
            {
                // CMYK entries go through CalculateRGB and are stored fully opaque.
                byte[] rgb = CalculateRGB(palette[paletteIndex], palette[paletteIndex + 1], palette[paletteIndex + 2], palette[paletteIndex + 3]);
                *pixel = rgb[2];
                *(pixel + 1) = rgb[1];
                *(pixel + 2) = rgb[0];
                *(pixel + 3) = 0xFF;
            }
        }

        /// <summary>
        /// Builds a 1 bit per pixel bitmap from packed bits and saves it to the temporary folder.
        /// </summary>
        bool GenerateBmpImage(System.Collections.BitArray bitArray, int width, int height, bool reverseValue)
        {
            bool retVal = false;
            bool bit;
            int bitIndex = 0;
            // Padding is the number of bits skipped at the end of each row; -1 means the data is
            // too short for the image.
            int padding = GetRowPadding(bitArray.Length, width, height);

            if (padding == -1)
            {
                return false;
            }

            const PixelFormat pixelFormat = PixelFormat.Format1bppIndexed;
            try
            {
                using (Bitmap bitmap = new Bitmap(width, height, pixelFormat))
                {
                    BitmapData data =
                        bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width,
                        bitmap.Height), ImageLockMode.WriteOnly,
                        bitmap.PixelFormat);

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            // BitArray numbers bits from the least significant bit of each byte,
                            // while image rows put the first pixel in the most significant bit, so
                            // pixel x reads bit 7 - x % 8 of the byte bitIndex falls in: pixel 0
                            // reads bit 7 of byte 0 and pixel 9 bit 6 of byte 1.
                            int bitOffset = 7 - x % 8;
                            int byteStart = bitIndex / 8 * 8;
                            bit = bitArray.Get(byteStart + bitOffset);
                            if (reverseValue)
                            {
                                bit = !bit;
                            }
                            SetBit(x, y, data, bit);
                            bitIndex++;
                        }
                        // Skipping the padding bits moves bitIndex to the byte where the next row
                        // starts: width 10 with padding 6 goes from 10 to 16.
                        bitIndex += padding;
                    }
                    bitmap.UnlockBits(data);
                    // Saved to the same TempFolder file as the other generators; the 1 bpp bitmap
                    // keeps its default black and white palette, so a set bit shows white.
                    bitmap.Save(TempFolder + NameTableReader.ax(634679337));
                    retVal = true;
                }
            }
            catch (Exception e)
            {
                if ((DebugMessagesLevel & 0x100) > 0)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
            return retVal;
        }


        int GetRowPadding(
            int length, int width, int height)
        {
            // Rows padded to the next byte boundary are tried first: width 10 gives 6 padding
            // bits, accepted when (6 + 10) * height fits the bit count, such as 64 bits for height
            // 4. A width that is a multiple of 8 gives 8 here; if padded rows do not fit, width *
            // height is tried and gives 0, so width 16 with exactly 160 bits for height 10 uses 0.
            // If neither fits, the result is -1.
            int retVal = 8 - ((width) % 8);
            bool fits = ((retVal + width) * height) <= length;
            if (!fits)
            {

                fits = (width * height <= length);
                if (!fits)
                {
                    retVal = -1;
                }
                else
                    retVal = 0;

            }
            return retVal;
        }

        /// <summary>
        /// Sets or clears a pixel of a 1 bit per pixel bitmap.
        /// </summary>
        /// <param name="x">The column.</param>
        /// <param name="y">The row.</param>
        /// <param name="bmd">The locked bitmap data.</param>
        /// <param name="bit">True to set the bit.</param>
        unsafe void SetBit(int x, int y, BitmapData bmd, bool bit)
        {
            try
            {
                byte* p = (byte*)bmd.Scan0.ToPointer();

                // The byte index is y * stride + x / 8, with the pixel's bit counted from the most
                // significant end: x = 10 in row 2 with a 4 byte stride is byte 9 with mask 0x20.
                int i = y * bmd.Stride + x / 8;
                byte mask = (byte)(0x80 >> (x & 0x7));

                if (bit == true)
                {
                    p[i] |= mask;
                }
                else
                {
                    // Clears only that bit, keeping the other seven pixels of the byte.
                    p[i] &= (byte)(mask ^ 0xFF);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        int ByteMaskShift64(byte bits, int shift, int bitmask)
        {
            // Shifts right by shift and keeps the low bitmask bits: bits 0xB4 with shift 2 and
            // bitmask 3 gives 0x2D & 7 = 5.
            return bits >> shift & ((1 << bitmask) - 1);
        }

        unsafe int GetBitMaskByteShiftFromBmpData(int x, int y, BitmapData bmd, byte* p)
        {
            int retVal;

            // Locates the byte and the one-bit mask as SetBit does, then hands ByteMaskShift64 the
            // byte index modulo 8 as the shift and the mask value as the bit count.
            int i = y * bmd.Stride + x / 8;
            byte mask = (byte)(0x80 >> (x & 0x7));

            retVal = this.ByteMaskShift64(p[i], i % 8, mask);

            return retVal;
        }

        /// <summary>
        /// Builds a bitmap from RGB or CMYK samples and saves it to the temporary folder.
        /// </summary>
        unsafe bool GenerateBmpImage(byte[] streamBuffer, int width, int height, int BitsPerComponent, string colorSpaceValues)
        {
            int bytesPerPixel = 4;
            bool isICCBased = true;
            bool retVal = false;

            PixelFormat pixelFormat = PixelFormat.Format24bppRgb;

            // The colour space text must be exactly /DeviceRGB or /DeviceCMYK, and isICCBased
            // selects the CMYK conversion path.
            switch (colorSpaceValues)
            {
                case "/DeviceRGB":
                    bytesPerPixel = 3;
                    pixelFormat = PixelFormat.Format24bppRgb;
                    isICCBased = false;
                    break;
                case "/DeviceCMYK":
                    pixelFormat = PixelFormat.Format32bppArgb;
                    bytesPerPixel = 4;
                    isICCBased = true;
                    break;
                default:
                    {
                        return false;
                    }
            }
            try
            {
                using (var bitmap = new Bitmap(width, height, pixelFormat))
                {
                    long samples = (long)width * height;
                    long required = samples * bytesPerPixel;
                    // Checks that the buffer holds width * height * bytesPerPixel bytes before
                    // writing; a 100 by 50 RGB image needs 15000. A short buffer returns false
                    // without writing the file.
                    if (BitsPerComponent > 0 && required <= streamBuffer.Length &&
                        (BitsPerComponent + width) * height <= streamBuffer.Length)
                    {
                        BitmapData bmpData =
                            bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width,
                            bitmap.Height), ImageLockMode.WriteOnly,
                            bitmap.PixelFormat);
                        int widthIndex = width * bytesPerPixel;
                        int strideIndex = bmpData.Stride - widthIndex;
                        byte* bmpPtr = (byte*)bmpData.Scan0.ToPointer();

                        // Work our way through all the file bytes and construct our bitmap.
                        fixed (byte* streambuffer = streamBuffer)
                        {
                            byte* streamBuffPtr = streambuffer;
                            for (int y = 0; y < height; y++)
                            {
                                for (int x = 0; x < width; x++)
                                {
                                    // CMYK samples are converted and stored opaque in the 32 bpp
                                    // bitmap; RGB samples are copied with R and B swapped into the
                                    // B, G, R layout.
                                    if (isICCBased == true)
                                    {
                                        byte[] rgb = CalculateRGB(*streamBuffPtr, *(streamBuffPtr + 1), *(streamBuffPtr + 2), *(streamBuffPtr + 3));
                                        *(bmpPtr + 0) = rgb[2];
                                        *(bmpPtr + 1) = rgb[1];
                                        *(bmpPtr + 2) = rgb[0];
                                        *(bmpPtr + 3) = 0xFF;
                                    }
                                    else
                                    {
                                        *(bmpPtr + 2) = *(streamBuffPtr + 0);
                                        *(bmpPtr + 1) = *(streamBuffPtr + 1);
                                        *(bmpPtr) = *(streamBuffPtr + 2);
                                    }
                                    streamBuffPtr += bytesPerPixel;
                                    bmpPtr += bytesPerPixel;
                                }
                                bmpPtr += strideIndex;
                            }
                        }
                        bitmap.UnlockBits(bmpData);
                        bitmap.Save(TempFolder + NameTableReader.ax(634679337));
                        retVal = true;
                    }
                }
            }
            catch (Exception e)
            {
                if ((DebugMessagesLevel & 0x100) > 0)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Converts a CMYK color to RGB.
        /// </summary>
        /// <param name="c">Cyan.</param>
        /// <param name="m">Magenta.</param>
        /// <param name="y">Yellow.</param>
        /// <param name="k">Black.</param>
        /// <returns>The red, green and blue values.</returns>
        byte[] CalculateRGB(byte c, byte m, byte y, byte k)
        {
            //
            // Convert the value of each primary color from 0-255 to 0-1. For
            // example, convert the Cyan value of 197 to 0.773. We do this 
            // To make the arithmetic operations easier
            //
            double cValue = c;
            double mValue = m;
            double yValue = y;
            double kValue = k;

            cValue = cValue / 255;
            mValue = mValue / 255;
            yValue = yValue / 255;
            kValue = kValue / 255;

            // Each channel is 1 - (ink * (1 - k) + k), scaled to 0 to 255 and rounded by adding
            // 0.5 before truncation. Pure cyan, c = 255 and m = y = k = 0, gives r = 0.5, stored
            // as 0, and g = b = 255.5, stored as 255; k = 255 gives black whatever the other inks
            // are.
            double r = cValue * (1 - kValue) + kValue;
            double g = mValue * (1 - kValue) + kValue;
            double b = yValue * (1 - kValue) + kValue;

            r = (1 - r) * 255 + 0.5;
            g = (1 - g) * 255 + 0.5;
            b = (1 - b) * 255 + 0.5;

            var rgb = new byte[3];
            rgb[0] = (byte)r;
            rgb[1] = (byte)g;
            rgb[2] = (byte)b;
            return rgb;
        }

        /// <summary>
        /// Decodes a CCITT fax image with the external decoder.
        /// </summary>
        /// <param name="pdfStream">The image stream.</param>
        /// <param name="streamBuff">The encoded image data.</param>
        /// <param name="pdfDictionary">The image dictionary.</param>
        /// <param name="outputDirectory">The base path for temporary files.</param>
        /// <param name="index">The index of the decode parameters when they are an array.</param>
        /// <returns>The decoded image file bytes, or null.</returns>
        private byte[] DecodeImage(PdfStream pdfStream, byte[] streamBuff, PdfDictionary pdfDictionary, string outputDirectory, int index)
        {
            // Reads size and decode parameters from the image dictionary, writes the encoded bytes
            // to outputDirectory.bin, runs the external decoder from ResourceFolder and returns
            // the bytes of the file it writes, or null when that fails. Unset parameters keep
            // these defaults: EndOfBlock true, EndOfLine, EncodedByteAlign and BlackIs1 false, K
            // 0.
            int height = 0, width = 0, BitsPerComponent = 0, k = 0, length = 0;
            int ncomp = 1;
            int columns = 0, rows = 0;
            bool blackIs1 = false, invertDecode = false;
            bool EndOfBlock = true, EndOfLine = false, EncodedByteAlign = false;
            byte[] decoded = null;
            string filterType = String.Empty;

            PdfDictionary decodeParamsValue = null;

            try
            {
                foreach (PdfName key in pdfDictionary.Keys)
                {
                    string keyName = key.ToString();
                    switch (keyName)
                    {
                        case "/Decode":
                            var pdfDecode = pdfDictionary.GetAsArray(PdfName.DECODE);

                            if (pdfDecode != null && pdfDecode.Length > 0 && pdfDecode[0].IsNumber())
                            {
                                if (pdfDecode[1].IsNumber())
                                {
                                    PdfNumber decodeMin = (PdfNumber)pdfDecode[0];
                                    var decodeMax = (PdfNumber)pdfDecode[1];
                                    // A Decode array running from high to low flips BlackIs1
                                    // further down, unless the base path ends with .tiff.
                                    if (decodeMin.DoubleValue > decodeMax.DoubleValue && !outputDirectory.EndsWith(".tiff"))
                                    {
                                        invertDecode = true;
                                    }
                                }
                            }
                            break;
                        case "/DecodeParms":
                            decodeParamsValue = null;
                            string decodeParms = pdfDictionary.Get(PdfName.DECODEPARMS).ToString();
                            // A DecodeParms text containing this name-table entry is handled as an
                            // array, and the entry at index is used, matching the filter position
                            // passed in by ExtractImage.
                            if (decodeParms.Contains(NameTableReader.ax(634679396)))
                            {
                                decodeParamsValue = (PdfDictionary)((PdfArray)pdfDictionary.Get(PdfName.DECODEPARMS)).ArrayList[index];
                            }
                            else if (decodeParms.Contains("/CCITT"))
                            {
                                // A dictionary whose text contains /CCITT is used as it is;
                                // otherwise only an indirect reference is resolved, and any other
                                // form leaves the defaults.
                                decodeParamsValue = (PdfDictionary)PdfReader.GetPdfObject(pdfDictionary.Get(PdfName.DECODEPARMS));
                            }
                            else
                            {
                                PdfObject decodeParmsObject = pdfDictionary.Get(PdfName.DECODEPARMS);
                                if (decodeParmsObject.IsIndirect())
                                {
                                    decodeParamsValue = (PdfDictionary)PdfReader.GetPdfObject(decodeParmsObject);
                                }
                            }
                            if (decodeParamsValue != null)
                            {
                                foreach (PdfName parameter in decodeParamsValue.Keys)
                                {
                                    switch (parameter.ToString())
                                    {
                                        case "/EncodedByteAlign":
                                            EncodedByteAlign = decodeParamsValue.GetAsBoolean(PdfName.ENCODEDBYTEALIGN).BooleanValue;
                                            break;
                                        case "/EndOfLine":
                                            EndOfLine = decodeParamsValue.GetAsBoolean(PdfName.ENDOFLINE).BooleanValue;
                                            break;
                                        case "/EndOfBlock":
                                            EndOfBlock = decodeParamsValue.GetAsBoolean(PdfName.ENDOFBLOCK).BooleanValue;
                                            break;
                                        case "/BlackIs1":
                                            blackIs1 = decodeParamsValue.GetAsBoolean(PdfName.BLACKIS1).BooleanValue;
                                            break;
                                        case "/Rows":
                                            rows = decodeParamsValue.GetAsNumber(PdfName.ROWS).IntValue;
                                            break;
                                        case "/Columns":
                                            columns = decodeParamsValue.GetAsNumber(PdfName.COLUMNS).IntValue;
                                            break;
                                        case "/K":
                                            k = decodeParamsValue.GetAsNumber(PdfName.K).IntValue;
                                            break;
                                    }
                                }
                            }
                            break;
                        case "/Width":
                            width = pdfDictionary.GetAsNumber(PdfName.WIDTH).IntValue;
                            break;
                        case "/BitsPerComponent":
                            BitsPerComponent = pdfDictionary.GetAsNumber(PdfName.BITSPERCOMPONENT).IntValue;
                            break;
                        case "/Height":
                            height = pdfDictionary.GetAsNumber(PdfName.HEIGHT).IntValue;
                            break;
                        default:
                            if (keyName == NameTableReader.ax(634680134))
                            {
                                filterType = pdfDictionary.Get(PdfName.FILTER).ToString();
                            }
                            else if (keyName == NameTableReader.ax(634680148))
                            {
                                length = pdfDictionary.GetAsNumber(PdfName.LENGTH).IntValue;
                            }
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            // The compression code passed to the decoder follows K: negative K gives 4, zero gives
            // 2 and positive gives 3.
            int compression = 3;
            if (k < 0)
            {
                compression = 4;
            }
            else if (k == 0)
            {
                compression = 2;
            }

            // The encoded data goes to a file beside the image's other temporary files, since the
            // decoder reads its input from a file.
            WriteByteArrayToFile(streamBuff, outputDirectory + ".bin");
            // Target size from the same page-relative estimate as GetAttributes, so 2550 pixels on
            // a 612 point page give 300; pageSize must be set, or the integer division throws.
            int destWidth = (int)(width * ResolutionX_) / pageSize.Width;
            int destHeight = (int)(height * ResolutionY_) / pageSize.Height;

            if (invertDecode)
            {
                blackIs1 = !blackIs1;
            }

            // The argument format comes from the name table; it receives the input and output
            // paths, size, compression, ncomp, target size and the four flags as 1 or 0.
            string parm = String.Format(NameTableReader.ax(634680057), outputDirectory + ".bin", outputDirectory + NameTableReader.ax(634679897),
                width, height, compression, ncomp, destWidth, destHeight, blackIs1 ? 1 : 0, EndOfBlock ? 1 : 0, EncodedByteAlign ? 1 : 0
                , EndOfLine ? 1 : 0);

            // An exit code of 0 counts as success; any other code, or an output file that cannot
            // be read, gives null.
            if (ExecuteProcess(ResourceFolder + @"\" + @"CControl_Lite.exe", parm) == 0)
            {
                try
                {
                    decoded = System.IO.File.ReadAllBytes(outputDirectory + NameTableReader.ax(634679897));
                }
                catch (Exception)
                {
                    // With debug bit 0x4000 an unreadable output file ends the process with exit
                    // code -2.
                    if ((DebugMessagesLevel & 0x4000) > 0)
                    {
                        Environment.Exit(-2);
                    }
                    decoded = null;
                }
            }

            return decoded;
        }

        /// <summary>
        /// Writes a JBIG2 image, preceded by its global segments, to a file for the external decoder.
        /// </summary>
        /// <param name="reader">The iTextSharp PdfReader.</param>
        /// <param name="imgByte">The encoded image data.</param>
        /// <param name="stream">The image dictionary.</param>
        /// <param name="path">The base path for temporary files.</param>
        /// <param name="globalsLength">The length of the global segments.</param>
        /// <param name="dataLength">The length of the image data.</param>
        /// <returns>True if the file was written.</returns>
        private bool WriteJbig2File(PdfReader reader, byte[] imgByte, PdfDictionary stream, string path, out int globalsLength, out int dataLength)
        {
            dataLength = 0;
            globalsLength = 0;
            bool retVal = false;
            try
            {
                byte[] globals = null;
                // Looks in DecodeParms for the globals entry named by the name table and decodes
                // its stream according to its filter; globals are optional.
                PdfDictionary decodeParams = (PdfDictionary)PdfReader.GetPdfObject(stream.Get(PdfName.DECODEPARMS));
                if (decodeParams != null)
                {
                    foreach (PdfName key in decodeParams.Keys)
                    {
                        if (key.ToString() == NameTableReader.ax(634679808))
                        {
                            PdfObject globalsObject = decodeParams.Get(key);
                            if (globalsObject.IsIndirect())
                            {
                                int globalsNumber = ((PRIndirectReference)globalsObject).Number;
                                var globalsStream = (PdfStream)reader.GetPdfObject(globalsNumber);
                                if (globalsStream.Contains(PdfName.FILTER))
                                {
                                    if (globalsStream.Get(PdfName.FILTER).ToString().Contains(NameTableReader.ax(634679396)))
                                    {
                                        // For a filter array, the filters listed in the image
                                        // dictionary are applied in order to the globals' raw
                                        // bytes, with the same three cases as in ExtractImage.
                                        var filters = ((PdfArray)stream.Get(PdfName.FILTER)).ArrayList;
                                        byte[] bytes = PdfReader.GetStreamBytesRaw((PRStream)globalsStream);
                                        for (int i = 0; i < filters.Count; i++)
                                        {
                                            var filter = (PdfObject)filters[i];
                                            if (filter.ToString().Contains("FlateDecode"))
                                            {
                                                bytes = PdfReader.FlateDecode(bytes);
                                            }
                                            else if (filter.ToString().Contains("DCTDecode"))
                                            {
                                                continue;
                                            }
                                            else if (filter.ToString().Contains(NameTableReader.ax(634679315)))
                                            {
                                                bytes = DecodeImage(globalsStream, bytes, stream, path, i);
                                            }
                                        }
                                        if (bytes != null)
                                        {
                                            globals = bytes;
                                        }
                                    }
                                    else if (globalsStream.Get(PdfName.FILTER).ToString().Contains("FlateDecode"))
                                    {
                                        var compressed = PdfReader.GetStreamBytesRaw((PRStream)globalsStream);
                                        globals = PdfReader.FlateDecode(compressed);
                                    }
                                }
                                else
                                {
                                    globals = PdfReader.GetStreamBytesRaw((PRStream)globalsStream);
                                }
                                // Only the first matching entry is read.
                                break;
                            }
                        }
                    }
                }

                // The file holds the globals followed by the data, and both lengths are returned
                // so the decoder can split them again: 120 bytes of globals and 3000 of data give
                // a 3120 byte file, globalsLength 120 and dataLength 3000.
                int total = imgByte.Length;
                dataLength = total;
                globalsLength = 0;
                if (globals != null)
                {
                    globalsLength = globals.Length;
                    total += globals.Length;
                }
                byte[] combined = new byte[total];
                if (globals != null)
                {
                    globals.CopyTo(combined, 0);
                    imgByte.CopyTo(combined, globals.Length);
                }
                else
                {
                    imgByte.CopyTo(combined, 0);
                }
                WriteByteArrayToFile(combined, path + NameTableReader.ax(634679828));
                retVal = true;
            }
            catch (Exception e)
            {
                if ((DebugMessagesLevel & 0x100) > 0)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Runs the external decoder on the JBIG2 file of an image.
        /// </summary>
        /// <param name="filePath">The base path of the image files.</param>
        /// <param name="globalsLength">The length of the global segments.</param>
        /// <param name="dataLength">The length of the image data.</param>
        /// <returns>True if the decoder succeeded.</returns>
        private bool RunJbig2Decoder(string filePath, int globalsLength, int dataLength)
        {
            bool decoded = false;
            string decoder = ResourceFolder + NameTableReader.ax(634679839);
            // The argument text is assembled from name-table pieces around the base path, which
            // appears twice, and the two lengths from WriteJbig2File.
            string arguments = NameTableReader.ax(634679858) + filePath + NameTableReader.ax(634679869) + filePath +
                NameTableReader.ax(634680782) + globalsLength + NameTableReader.ax(634680798) + dataLength;
            if (ExecuteProcess(decoder, arguments) == 0)
            {
                decoded = true;
            }
            else if ((DebugMessagesLevel & 0x4000) > 0)
            {
                // A nonzero exit code ends the whole process with -2 when debug bit 0x4000 is set;
                // otherwise false is returned.
                Environment.Exit(-2);
            }
            return decoded;
        }

        /// <summary>
        /// Runs an external program and waits for its output.
        /// </summary>
        /// <param name="fileName">The program.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns>The exit code, or -1 if the program could not run.</returns>
        private int ExecuteProcess(string fileName, string arguments)
        {
            // Returns 0 when the program exited with 0, its exit code otherwise, and -1 when
            // starting it or waiting for it threw.
            int exitCode = 0;
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = fileName;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.Verb = NameTableReader.ax(634680809);
                    process.StartInfo.CreateNoWindow = true;
                    // Redirection needs UseShellExecute to be false; no window is shown.
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardError = true;
                    process.Start();
                    // Standard error is read asynchronously with no handler attached, so its lines
                    // are dropped, while standard output is read to the end below.
                    process.BeginErrorReadLine();
                    string line = string.Empty;
                    string output = string.Empty;
                    using (StreamReader reader = process.StandardOutput)
                    {
                        while ((line = reader.ReadLine()) != null)
                        {
                            output = output + line + NameTableReader.ax(634680820);
                        }
                    }
                    // Waiting comes after standard output has been read to its end, so the child
                    // is never left blocked on a full output pipe while this thread waits for it.
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        exitCode = process.ExitCode;
                    }
                }
            }
            catch (Exception)
            {
                exitCode = -1;
            }
            return exitCode;
        }

        /// <summary>
        /// Calculates the default transformation of the page for its rotation at the output resolution.
        /// </summary>
        private void CalculateDefaultCTM()
        {
            // Points-to-pixels factor, the same in both directions: 150 dpi gives 150 / 72, about
            // 2.083.
            float resX = maxResolution / 72f;
            float resY = maxResolution / 72f;
            bool flipY = true;
            iTextSharp.text.Rectangle box;
            // The crop box is preferred, and the media box is used when no crop box was read.
            if (cropBoxField != null)
            {
                box = cropBoxField;
            }
            else
            {
                box = pageSizeField;
            }

            // Each case fills the six elements of DefaultCTM for one rotation and sets pageResX
            // and pageResY to the box size in pixels; flipY is always true here, so only its first
            // alternatives are used.
            if (CurrentPageRotation == 90)
            {
                DefaultCTM[0] = 0;
                DefaultCTM[1] = flipY ? resY : -resY;
                DefaultCTM[2] = resX;
                DefaultCTM[3] = 0;
                DefaultCTM[4] = -resX * box.Top;
                DefaultCTM[5] = resY * (flipY ? -box.Left : box.Right);
                pageResX = resX * (box.Bottom - box.Top);
                pageResY = resY * (box.Right - box.Left);
            }
            else if (CurrentPageRotation == 180)
            {
                DefaultCTM[0] = -resX;
                DefaultCTM[1] = 0;
                DefaultCTM[2] = 0;
                DefaultCTM[3] = flipY ? resY : -resY;
                DefaultCTM[4] = resX * box.Right;
                DefaultCTM[5] = resY * (flipY ? -box.Top : box.Bottom);
                pageResX = resX * (box.Right - box.Left);
                pageResY = resY * (box.Bottom - box.Top);
            }
            else if (CurrentPageRotation == 270)
            {
                DefaultCTM[0] = 0;
                DefaultCTM[1] = flipY ? -resY : resY;
                DefaultCTM[2] = -resX;
                DefaultCTM[3] = 0;
                DefaultCTM[4] = resX * box.Bottom;
                DefaultCTM[5] = resY * (flipY ? box.Right : -box.Left);
                pageResX = resX * (box.Bottom - box.Top);
                pageResY = resY * (box.Right - box.Left);
            }
            else
            {
                // No rotation: x scales by resX from the left edge and y is flipped from the top
                // edge. A 0, 0, 612, 792 box at 150 dpi gives 2.083, 0, 0, -2.083, 0, 1650, so the
                // top-left corner maps to pixel 0, 0, and pageResX and pageResY become 1275 and
                // 1650.
                DefaultCTM[0] = resX;
                DefaultCTM[1] = 0;
                DefaultCTM[2] = 0;
                DefaultCTM[3] = flipY ? -resY : resY;
                DefaultCTM[4] = -resX * box.Left;
                DefaultCTM[5] = resY * (flipY ? box.Top : -box.Bottom);
                pageResX = resX * (box.Right - box.Left);
                pageResY = resY * (box.Top - box.Bottom);
            }
        }

        /// <summary>
        /// Orders images by their drawing order.
        /// </summary>
        private static int CompareImages(ImageData x, ImageData y)
        {
            // Ascending by drawOrder, so List.Sort puts images in the order the content stream
            // painted them; equal orders compare as 0 and can come out in either order, since
            // List.Sort is not stable.
            int result = 0;
            if (x.drawOrder > y.drawOrder)
            {
                result = 1;
            }
            else if (x.drawOrder < y.drawOrder)
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Writes a byte array to a file.
        /// </summary>
        /// <param name="buff">The bytes to write.</param>
        /// <param name="fileName">The file.</param>
        /// <returns>True if written.</returns>
        public bool WriteByteArrayToFile(byte[] buff, string fileName)
        {
            bool retVal = false;
            try
            {
                // FileMode.Create replaces any existing file, and closing the BinaryWriter also
                // closes the FileStream.
                FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
                BinaryWriter binaryWriter = new BinaryWriter(fileStream);
                binaryWriter.Write(buff);
                binaryWriter.Close();
                retVal = true;
            }
            catch (Exception e)
            {
                // The message is written to the console whatever the debug level; bit 0x4000 also
                // ends the process with -2.
                Console.WriteLine(e.Message);
                if ((DebugMessagesLevel & 0x4000) > 0)
                {
                    Environment.Exit(-2);
                }
            }
            return retVal;
        }

        #region Properties

        /// <summary>
        /// Gets the total page count of the PDF file.
        /// </summary>
        public int PageCount
        {
            // Needs an open reader, so it throws on a document made with the settings constructor.
            get { return iTextPdfReader.NumberOfPages; }
        }

        /// <summary>
        /// Check if PDF page contains images.
        /// </summary>
        /// <param name="pageNumber">Page number.</param>
        /// <returns>True if PDF page contains images.</returns>
        public bool ContainsImages(int pageNumber)
        {
            bool result = false;
            // False both for a page never passed to ExtractImagesFromPage and for one without
            // images; true means at least one image was collected, even if composing them failed.
            if (ContainsImagesField.TryGetValue(pageNumber, out var found) && found)
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Check if PDF page contains Visible Text.
        /// </summary>
        /// <param name="pageNumber">Page number.</param>
        /// <returns>True if PDF page contains visible text.</returns>
        public bool ContainsVisibleText(int pageNumber)
        {
            // Meaningful only after ExtractImagesFromPage has run for that page, which seeds the
            // entry with false and lets the content parser set it.
            if (!ContainsVisibleTextField.TryGetValue(pageNumber, out var result))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Check if PDF page contains hidden text.
        /// </summary>
        /// <param name="pageNumber">Page number</param>
        /// <returns>True if PDF page contains hidden text.</returns>
        public bool ContainsHiddenText(int pageNumber)
        {
            // Set by the content parser the first time the Tr3Region case appears on the page;
            // pages never processed read as false.
            if (!ContainsHiddenTextField.TryGetValue(pageNumber, out var result))
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Gets or sets the full path of the source PDF file to open.
        /// </summary>
        public string SourceFilePath
        {
            get { return mSourceFilePath; }
            set { mSourceFilePath = value; }
        }

        /// <summary>
		/// Gets or sets Metadata settings.
        /// </summary>
        public MetaData MetaData
        {
            get { return mMetaData; }
            set { mMetaData = value; }
        }

        /// <summary>
        /// Gets or sets Security settings.
        /// </summary>
        public Security Security
        {
            get { return mSecurity; }
            set { mSecurity = value; }
        }

        /// <summary>
        /// Gets or sets StandardsCompliance settings.
        /// </summary>
        public StandardsCompliance StandardsCompliance
        {
            get { return mStandardsCompliance; }
            set { mStandardsCompliance = value; }
        }

        /// <summary>
        /// Gets or sets Compression settings.
        /// </summary>
        public Compression Compression
        {
            get { return mCompression; }
            set { mCompression = value; }
        }

        /// <summary>
        /// Gets or sets Stamp settings.
        /// </summary>
        public Stamp Stamp
        {
            get { return mStamp; }
            set { mStamp = value; }
        }

        /// <summary>
        /// Gets or sets Options settings.
        /// </summary>
        public Options Options
        {
            get { return mOptions; }
            set { mOptions = value; }
        }

        /// <summary>
        /// Gets or sets the Resource Folder.
        /// </summary>
        public string ResourceFolder { get => resourceFolderField; set => resourceFolderField = value; }

        /// <summary>
        /// Gets the PdfReader.
        /// </summary>
        public PdfReader PdfReader { get => iTextPdfReader; }

        /// <summary>
        /// Gets or sets the Temporay or Caching Folder .
        /// </summary>
        public string TempFolder { get => TmpFolder; set => TmpFolder = value; }

        /// <summary>
        /// Debug Message Level Flag
        /// </summary>
        public int DebugOutput { set { DebugMessagesLevel = value; } }

        /// <summary>
        /// Flag To Remove Text Objects
        /// </summary>
        public bool RemoveExistingText { get => removeExistingTextTag; set => removeExistingTextTag = value; }




        #endregion

        #region Memory Management

        /// <summary>
        /// Dispose object data.
        /// </summary>
        void Close()
        {
            // images is null before the first ExtractImagesFromPage; afterwards every ImageData is
            // disposed and the list emptied, while the list object itself stays for the next run.
            if (images != null)
            {
                foreach (var image in images)
                {
                    image.Dispose();
                }

                images.Clear();
            }
        }

        /// <summary>
        /// Dispose object and free memory.
        /// </summary>
        public void Dispose()
        {
            Close();

            // The reader is closed and dropped, so no page can be read afterwards; a second
            // Dispose does nothing harmful, as Close meets an empty list and the reader is null.
            iTextPdfReader?.Close();
            iTextPdfReader = null;
        }

        #endregion
    }


}
