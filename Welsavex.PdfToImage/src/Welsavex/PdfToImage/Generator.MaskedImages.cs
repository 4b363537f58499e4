/*
 * Draws masked PDF images onto a rendered page and saves the first image as a TIFF. ComposeBitmap
 * draws an image and its mask onto same-size canvases and combines them. TryDrawMasked finds a
 * mask, which is either the image itself or an entry in renderOptions.Images whose id matches,
 * combines it with the page bitmap, and paints the result through the page graphics. SaveDocument
 * picks the TIFF compression, applies any page rotation, and writes the file. Each of the three
 * methods catches its own exceptions and prints them only when bit 0x100 of
 * renderOptions.DebugFlags is set.
 */
using Welsavex.OCR.Definitions.Interfaces;
using FreeImageAPI;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ImageUtilities = Welsavex.PdfToImage.ImageConverter.ImageUtilities;
using Converters = Welsavex.PdfToImage.ImageConverter.ImageUtilities.Converters;

namespace Welsavex.PdfToImage
{
	public partial class Generator : IDisposable, IPdfToImage
	{
		/// <summary>
		/// Returns null when mask is null or any step throws. Otherwise it returns the
		/// ComposeArgbBitmaps result as a Bitmap. Both canvases use the same width, height, matrix
		/// and points, so mask pixels line up with image pixels.
		/// </summary>
		private Bitmap ComposeBitmap(ImageData image, ImageData mask, float width, float height, Matrix matrix, PointF[] points)
		{
			object result = null;
			if (mask != null)
			{
				try
				{
					using Bitmap imageBitmap = BitmapUtilities.ToBitmap(image.fibitmap, 648, 699);
					using Bitmap maskBitmap = BitmapUtilities.ToBitmap(mask.fibitmap, 946, 897);
					using Bitmap maskCanvas = new Bitmap((int)width, (int)height, PixelFormat.Format24bppRgb);
					using Bitmap imageCanvas = new Bitmap((int)width, (int)height, PixelFormat.Format24bppRgb);
					using (Graphics graphics = BitmapUtilities.CreateGraphics<Image>(maskCanvas, 652, 759))
					{
						Converters.SetTransform(graphics, matrix, 238, 'ß');
						Converters.FillBackground(graphics, ImageConverter.DefaultColor(261, 'œ'), 749, 648);
						DrawBitmap<Graphics, Image>(graphics, maskBitmap, points, '\u0300', 816);
						ImageUtilities.FinishGraphics(graphics, 'Δ', 956);
					}
					using (Graphics graphics2 = BitmapUtilities.CreateGraphics<Image>(imageCanvas, 582, 573))
					{
						Converters.SetTransform(graphics2, matrix, 297, 'Ę');
						Converters.FillBackground(graphics2, ImageConverter.DefaultColor(739, 'ʵ'), 333, 296);
						DrawBitmap<Graphics, Image>(graphics2, imageBitmap, points, 'Ț', 554);
						ImageUtilities.FinishGraphics(graphics2, 'Ǵ', 476);
					}
					result = ComposeArgbBitmaps(imageCanvas, maskCanvas, mask);
				}
				catch (Exception ex)
				{
					// Bit 0x100 of DebugFlags acts as a diagnostic switch here; without it,
					// failures are swallowed silently.
					if ((renderOptions.DebugFlags & 0x100) > 0)
					{
						Console.WriteLine(ex.Message);
						Console.WriteLine(ex.StackTrace);
					}
				}
			}
			return result as Bitmap;
		}

		/// <summary>
		/// Returns true when no mask is found, in which case nothing is drawn. Returns false only
		/// if drawing throws.
		/// </summary>
		private bool TryDrawMasked(float width, float height, Bitmap pageBitmap, Graphics pageGraphics, Matrix matrix, ImageData image, PointF[] points)
		{
			bool result = true;
			Image composedImage = null;
			IntPtr intPtr = IntPtr.Zero;
			MaskFinder maskFinder = new MaskFinder
			{
				ExpectedId = image.mask
			};
			ImageData maskData;
			if (image.imageMask)
			{
				maskData = image;
			}
			else
			{
				// Find returns the first entry that IsIdMatch accepts for image.mask, or null if
				// none does.
				maskData = renderOptions.Images.Find(maskFinder.IsIdMatch);
			}
			if (maskData != null)
			{
				try
				{
					using Bitmap maskBitmap = BitmapUtilities.ToBitmap(maskData.fibitmap, 706, 753);
					using Bitmap maskCanvas = new Bitmap((int)width, (int)height, PixelFormat.Format24bppRgb);
					using (Graphics graphics = BitmapUtilities.CreateGraphics<Image>(maskCanvas, 921, 994))
					{
						Converters.SetTransform(graphics, matrix, 739, '˒');
						Converters.FillBackground(graphics, ImageConverter.DefaultColor(438, 'Ǡ'), 941, 968);
						DrawBitmap<Graphics, Image>(graphics, maskBitmap, points, 'ʧ', 663);
						ImageUtilities.FinishGraphics(graphics, '˪', 706);
					}
					if ((renderOptions.DebugFlags & 0x100) > 0)
					{
						// A self-masking image goes through ComposeRgbBitmaps only when the debug
						// bit is set. Every other case uses ARGB composition.
						composedImage = ((!image.imageMask) ? ComposeArgbBitmaps(pageBitmap, maskCanvas, maskData) : ComposeRgbBitmaps(pageBitmap, maskCanvas, maskData));
					}
					else
					{
						composedImage = ComposeArgbBitmaps(pageBitmap, maskCanvas, maskData);
					}
					// The composed bitmap is turned into a GDI handle and wrapped again. The
					// finally block releases the handle with DeleteObject, even when it is still
					// IntPtr.Zero.
					intPtr = Converters.GetHBitmap(composedImage as Bitmap, 602, 628);
					using (Bitmap composedBitmap = ImageUtilities.FromHandle(intPtr, 124, 13))
					{
						if (image.imageMask)
						{
							// Corners (0,height), (width,height), (0,0) map the image's top edge to the
							// canvas bottom, flipping it vertically.
							ImageUtilities.DrawImageAtPoints<Graphics, Image>(pageGraphics, composedBitmap, new Point[3]
							{
								new Point(0, (int)height),
								new Point((int)width, (int)height),
								new Point(0, 0)
							}, 'Ƒ', 404);
						}
						else
						{
							// Other images reuse the same points that placed the mask, so the
							// composed result lands where the mask was drawn.
							DrawBitmap<Graphics, Image>(pageGraphics, composedBitmap, points, 'ͤ', 852);
						}
					}
				}
				catch (Exception ex)
				{
					result = false;
					if ((renderOptions.DebugFlags & 0x100) > 0)
					{
						Console.WriteLine(BitmapUtilities.GetExceptionText(ex, 'ľ', 301));
						Console.WriteLine(ex.StackTrace);
					}
				}
				finally
				{
					composedImage?.Dispose();
					DeleteObject(intPtr);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns true when SaveImage succeeds, and otherwise the saved value passed in. Only
		/// Images[0] is written, so an empty Images list ends in the catch block.
		/// </summary>
		private bool SaveDocument(string fileName, bool saved)
		{
			try
			{
				int bitDepth = (int)ImageConverter.GetBitDepth(renderOptions.Images[0].fibitmap, 619, 'ɋ');
				FREE_IMAGE_SAVE_FLAGS saveFlags;
				// 1-bit images get CCITT Group 4 fax compression, and every other depth gets JPEG
				// compression inside the TIFF.
				if (bitDepth == 1)
				{
					saveFlags = FREE_IMAGE_SAVE_FLAGS.TIFF_CCITTFAX4;
				}
				else
				{
					saveFlags = FREE_IMAGE_SAVE_FLAGS.TIFF_JPEG;
				}
				if (renderOptions.PageRotation != 0)
				{
					// Rotates by the complement of PageRotation. For example, 90 gives (360 - 90)
					// % 360 = 270, and 270 gives 90. Both resolution calls below pass DpiY.
					FIBITMAP dib = ImageUtilities.RotateBitmap(renderOptions.Images[0].fibitmap, (360 - renderOptions.PageRotation) % 360, 353, 'Ā');
					ImageUtilities.SetBitmapResolution(dib, (uint)DpiY, 57, '/');
					ImageUtilities.SetBitmapResolution(dib, (uint)DpiY, 84, 'C');
					// The old bitmap is unloaded and cleared before the rotated one replaces it,
					// so its memory is not left behind.
					if (!IsBitmapEmpty(ref renderOptions.Images[0].fibitmap, 29, 38))
					{
						UnloadBitmap(renderOptions.Images[0].fibitmap, 115, '\f');
						Converters.ClearBitmap(ref renderOptions.Images[0].fibitmap, 'ȼ', 'Ȧ');
					}
					renderOptions.Images[0].fibitmap = dib;
				}
				// saved is returned unchanged when saving fails.
				if (ImageConverter.SaveImage(FREE_IMAGE_FORMAT.FIF_TIFF, renderOptions.Images[0].fibitmap, fileName, saveFlags, 315, 380))
					saved = true;
			}
			catch (Exception ex)
			{
				if ((renderOptions.DebugFlags & 0x100) > 0)
				{
					Console.WriteLine(ex.Message);
					Console.WriteLine(ex.StackTrace);
				}
			}
			return saved;
		}
	}
}
