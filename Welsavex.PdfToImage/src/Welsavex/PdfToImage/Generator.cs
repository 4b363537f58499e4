/*
 * Renders one page of a PDF to an image file, using iTextSharp's PdfReader to read the document.
 * Each constructor sets the default render options in renderOptions and opens the reader.
 * CreatePageImage then runs a fixed sequence against that shared state: reset the page state,
 * collect the page's images, process the content stream and render. Page images are cleared after
 * every attempt, whether it worked or not. Failures are swallowed and reported only as a false
 * result, with diagnostics printed when debug bit 256 is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using iTextSharp.text.pdf;
using Welsavex.OCR.Definitions;
using Welsavex.OCR.Definitions.Interfaces;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Welsavex.PdfToImage
{
	public partial class Generator : IDisposable, IPdfToImage
	{
        /// <summary>
        /// Records each page number passed to InitializePage. Dictionary.Add throws on a repeated
        /// key, so a second InitializePage for the same page on one Generator throws at this add.
        /// That exception is caught inside InitializePage, and the matching renderOptions.PageFlags
        /// entry is then never added.
        /// </summary>
        private Dictionary<int, bool> pageFlags = new Dictionary<int, bool>();

        #region Private members

		private string fileName;
		private int pageIndex;
		private PdfReader pdfReader;
		private float resolution;
		private string tempFolder;
		private float DpiY;
		private bool removeExistingText;
		private static Predicate<PdfObject> objectFilter;
		private ImageConverter.PageState renderOptions = new ImageConverter.PageState();

		#endregion Private members

		#region PDF Conversion methods

		/// <summary>
		/// Both constructors set the same defaults, so a changed default must be changed in both.
		/// Encoding.ASCII turns each non-ASCII password character into '?', and a null password
		/// throws before any reader is created.
		/// </summary>
		public Generator(string filePath, string password)
		{
			// populate pages dictionary
			this.renderOptions.PageFlags = new Dictionary<int, bool>();
			this.renderOptions.DebugFlags = 0;
			this.SourceFilePath = filePath;
			this.renderOptions.Scale = 72f;
			this.resolution = 72f;
			this.renderOptions.MaxBitsPerComponent = 1;
			this.DpiY = 150f;
			this.removeExistingText = false;
			// Identity transform in PDF matrix order (a b c d e f): no scaling, rotation or
			// offset.
			this.renderOptions.RenderingCtm = new float[] { 1f, 0, 0, 1f, 0, 0 };
			this.renderOptions.ContainsJBIG2 = false;
			//open a stream to read the given PDF

			var passwordBytes = System.Text.Encoding.ASCII.GetBytes(password);
			// The file is opened here and reader errors are not caught, so a missing file or wrong
			// password fails the constructor itself.
			this.pdfReader = new PdfReader(filePath, passwordBytes);
		}

		public Generator(string filePath)
		{
			// populate pages dictionary
			this.renderOptions.PageFlags = new Dictionary<int, bool>();
			this.renderOptions.DebugFlags = 0;
			this.SourceFilePath = filePath;
			this.renderOptions.Scale = 72f;
			this.resolution = 72f;
			this.renderOptions.MaxBitsPerComponent = 1;
			this.DpiY = 150f;
			this.removeExistingText = false;
			this.renderOptions.RenderingCtm = new float[] { 1f, 0, 0, 1f, 0, 0 };
			this.renderOptions.ContainsJBIG2 = false;
			//open a stream to read the given PDF

			this.pdfReader = new PdfReader(filePath);
		}

		

		/// <summary>
		/// This method is used to create image from a particular page
		/// </summary>
		/// <param name="pageNumber">Page number where from PDF document, image is requested to be fetched from</param>
		/// <param name="output">File name by which the image will be saved on the disk</param>
		/// <returns>Bool, that signifies the success of creation of Image from PDF</returns>
		public bool CreatePageImage(int pageNumber, string output)
		{
			// Returns true only when the page has at least one image and RenderPageImage reports
			// success. An imageless page or any exception gives false.
			try
			{
				this.InitializePage(pageNumber);
				// Must run after InitializePage, which replaces Images with a fresh list.
				// Otherwise images from an earlier page would still be in it.
				this.GetImagesFromPage(pageNumber, this.renderOptions.Images, this.PdfReader);
				if (this.renderOptions.Images.Count > 0)
				{
					// ClipBounds used by the render call was computed from the MediaBox in
					// InitializePage.
					this.ProcessPageContentStream(pageNumber, this.removeExistingText);
					return this.RenderPageImage(this.renderOptions.ClipBounds, output);
				}
				// Bit 256 of renderOptions.DebugFlags acts as the debug switch for all diagnostic
				// output here. Both constructors start DebugFlags at 0, so nothing is printed until
				// that bit is set.
				if ((this.renderOptions.DebugFlags & 256) != 0)
					ImageConverter.PrintValue<string>(BitmapUtilities.ResolveTableString('\u00E0', 1985803260, null, 2), 726, 695);
			}
			catch (Exception e)
			{
				if ((this.renderOptions.DebugFlags & 256) != 0)
				{
					ImageConverter.PrintValue<string>(BitmapUtilities.GetExceptionText(e, '\u0321', 818), 230, 135);
					ImageConverter.PrintValue<string>(BitmapUtilities.GetExceptionText(e, '\u037A', 878), 107, 10);
				}
			}
			finally
			{
				// Runs on every exit path, including the successful return and a caught exception,
				// so no page's images carry over to the next call.
				this.ClearImages();
			}
			return false;
		}


		/// <summary>
		/// Resets all per-page state before rendering. The crop box, media box and rotation are
		/// read first because ClipBounds is built from MediaBox components. One of those components
		/// is a difference of two MediaBox values.
		/// </summary>
		private void InitializePage(int pageNumber)
		{
			try
			{
				this.DpiY = 150f;
				this.renderOptions.MaxBitsPerComponent = 1;
				this.renderOptions.PageNumber = pageNumber;
				this.renderOptions.Images = new List<ImageData>();
				this.renderOptions.Transforms = new List<CTMModifications>();
				this.pageIndex = pageNumber;
				this.renderOptions.ClipBounds = new System.Drawing.Rectangle();
				this.renderOptions.CropBox = ImageConverter.ImageUtilities.GetPageBox(this.PdfReader, pageNumber, BitmapUtilities.ResolveTableString('x', 1985803204, null, 6), 456, '\u01B2');
				this.renderOptions.MediaBox = ImageConverter.ImageUtilities.GetPageBox(this.PdfReader, pageNumber, BitmapUtilities.ResolveTableString('\u00B8', 1985803198, null, 3), 229, '\u009F');
				this.renderOptions.PageRotation = GetPageRotation(this.PdfReader, pageNumber, 698, '\u02E6');

				//find global coordinates of the page
				ImageConverter.ImageUtilities.Converters.SetRectangleBounds(ref this.renderOptions.ClipBounds, (int)ImageConverter.ImageUtilities.GetRectangleComponent(this.renderOptions.MediaBox, '\u00C1', '\u00D3'), 206, 173);
				ImageConverter.ImageUtilities.Converters.SetRectangleBounds(ref this.renderOptions.ClipBounds, (int)(ImageConverter.ImageUtilities.GetRectangleComponent(this.renderOptions.MediaBox, '\u03DF', '\u03CC') - ImageConverter.ImageUtilities.GetRectangleComponent(this.renderOptions.MediaBox, '\u038A', '\u039E')), 201, 173);
				ImageConverter.ImageUtilities.Converters.SetRectangleBounds(ref this.renderOptions.ClipBounds, (int)ImageConverter.ImageUtilities.GetRectangleComponent(this.renderOptions.MediaBox, '\u0173', '\u0166'), 279, 370);
				ImageConverter.ImageUtilities.Converters.SetRectangleBounds(ref this.renderOptions.ClipBounds, (int)ImageConverter.ImageUtilities.GetRectangleComponent(this.renderOptions.MediaBox, 'k', '\u007F'), 775, 865);
					
				pageFlags.Add(pageNumber, false);
				this.renderOptions.PageFlags.Add(pageNumber, false);
			}
			catch (Exception e)
			{
				// Swallowed here, so CreatePageImage continues with whatever fields were set
				// before the failure.
				if ((this.renderOptions.DebugFlags & 256) != 0)
				{
					Console.WriteLine(e.Message);
					Console.WriteLine(e.StackTrace);
				}
			}
		}



		/// <summary>
		/// Maps a bit depth to a GDI+ pixel format. Any unlisted value, such as 2 or 32, keeps the
		/// 1bpp indexed default. For example, 8 gives Format8bppIndexed. 16 gives
		/// Format16bppRgb555, which stores 5 bits per colour channel.
		/// </summary>
		private System.Drawing.Imaging.PixelFormat GetPixelFormat(int bitsPerComponent)
		{
			var pixelFormat = System.Drawing.Imaging.PixelFormat.Format1bppIndexed;
			switch (bitsPerComponent)
			{
				case 1:
					pixelFormat = System.Drawing.Imaging.PixelFormat.Format1bppIndexed;
					break;

				case 4:
					pixelFormat = System.Drawing.Imaging.PixelFormat.Format4bppIndexed;
					break;

				case 8:
					pixelFormat = System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
					break;

				case 16:
					pixelFormat = System.Drawing.Imaging.PixelFormat.Format16bppRgb555;
					break;

				case 24:
					pixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
					break;

				default:
					break;
			}
			return pixelFormat;
		}

		/// <summary>
		/// Returns true only when the two offsets from GetMatrixOffset and elements [1] and [2] of
		/// GetMatrixElements are all zero. It also needs |element 0| and |element 3| each to exceed
		/// the matching absolute mediaBox value by less than 1. For example, 612.4 against 612
		/// passes (0.4), 614 fails (2), and any smaller value also passes.
		/// </summary>
		private bool IsPlainScaleTransform(System.Drawing.Drawing2D.Matrix matrix, System.Drawing.Rectangle mediaBox)
		{
			bool isValid = false;
			try
			{
				bool hasOffset = this.GetMatrixOffset(matrix, 16, 66) != 0f
					|| this.GetMatrixOffset(matrix, 536, 587) != 0f
					|| ImageConverter.ImageUtilities.Converters.GetMatrixElements(matrix, 104, 64)[1] != 0f
					|| ImageConverter.ImageUtilities.Converters.GetMatrixElements(matrix, 459, 483)[2] != 0f;
				// The three unbraced ifs chain, so every condition must hold before isValid is
				// set.
				if (!hasOffset)
				if (ImageConverter.AbsoluteValue(ImageConverter.ImageUtilities.Converters.GetMatrixElements(matrix, 814, 774)[0], '\u037F', '\u0307') - ImageConverter.ImageUtilities.AbsoluteInt(GetRectangleValue(ref mediaBox, 522, '\u0262'), 634, '\u021B') < 1f)
				if (ImageConverter.AbsoluteValue(ImageConverter.ImageUtilities.Converters.GetMatrixElements(matrix, 835, 875)[3], '\u03EB', '\u0393') - ImageConverter.ImageUtilities.AbsoluteInt(GetRectangleValue(ref mediaBox, 133, '\u00EC'), 737, '\u0280') < 1f)
				{
					isValid = true;
				}
			}
			catch (Exception e)
			{
				// Unlike the other methods, this prints regardless of DebugFlags before returning
				// false.
				Console.WriteLine("Flip Validation Method (ValidityMatrix) failed with exception:");
				Console.WriteLine(e.Message + e.StackTrace);
				return false;
			}
			return isValid;
		}
		#endregion PDF Conversion methods
	}
}
