using Welsavex.OCR.Definitions.Interfaces;
using FreeImageAPI;
using PdfImaging;
using ImageConverter = PdfImaging.ImageConverter;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using ImageUtilities = PdfImaging.ImageConverter.ImageUtilities;
using Converters = PdfImaging.ImageConverter.ImageUtilities.Converters;

namespace Welsavex.PdfToImage
{
	public partial class Generator : IDisposable, IPdfToImage
	{
		/// <summary>
		/// Renders an image and its mask onto two page-sized 24bpp canvases with the same transform
		/// and corner points, then merges them into one ARGB bitmap. Returns null when the mask is
		/// null or any step throws.
		/// </summary>
		private Bitmap ComposeBitmap(ImageData m, ImageData n, float o, float p, Matrix q, PointF[] r)
		{
			object result = null;
			if (n != null)
			{
				try
				{
					using Bitmap bitmap = BitmapUtilities.ToBitmap(m.fibitmap, 648, 699);
					using Bitmap bitmap2 = BitmapUtilities.ToBitmap(n.fibitmap, 946, 897);
					using Bitmap bitmap3 = new Bitmap((int)o, (int)p, PixelFormat.Format24bppRgb);
					using Bitmap bitmap4 = new Bitmap((int)o, (int)p, PixelFormat.Format24bppRgb);
					using (Graphics graphics = BitmapUtilities.CreateGraphics<Image>(bitmap3, 652, 759))
					{
						Converters.SetTransform(graphics, q, 238, 'ß');
						Converters.FillBackground(graphics, ImageConverter.DefaultColor(261, 'œ'), 749, 648);
						DrawBitmap<Graphics, Image>(graphics, bitmap2, r, '\u0300', 816);
						ImageUtilities.FinishGraphics(graphics, 'Δ', 956);
					}
					using (Graphics graphics2 = BitmapUtilities.CreateGraphics<Image>(bitmap4, 582, 573))
					{
						Converters.SetTransform(graphics2, q, 297, 'Ę');
						Converters.FillBackground(graphics2, ImageConverter.DefaultColor(739, 'ʵ'), 333, 296);
						DrawBitmap<Graphics, Image>(graphics2, bitmap, r, 'Ț', 554);
						ImageUtilities.FinishGraphics(graphics2, 'Ǵ', 476);
					}
					// The image canvas goes first and the mask canvas second; both share size and
					// transform, so their pixels line up one to one.
					result = ComposeArgbBitmaps(bitmap4, bitmap3, n);
				}
				catch (Exception ex)
				{
					// Bit 0x100 of PageIndex acts as a diagnostic switch here; without it,
					// failures are swallowed silently.
					if ((renderOptions.PageIndex & 0x100) > 0)
					{
						Console.WriteLine(ex.Message);
						Console.WriteLine(ex.StackTrace);
					}
				}
			}
			return result as Bitmap;
		}

		/// <summary>
		/// Returns false only when drawing throws; a missing mask leaves the target untouched and
		/// still returns true.
		/// </summary>
		private bool TryDrawMasked(float m, float n, Bitmap o, Graphics p, Matrix q, ImageData r, PointF[] s)
		{
			bool result = true;
			Image image = null;
			IntPtr intPtr = IntPtr.Zero;
			MaskFinder t = new MaskFinder
			{
				ExpectedId = r.mask
			};
			ImageData imageData;
			// A stencil mask carries its own pixels, so it serves as its own mask instead of being
			// looked up by id.
			if (r.imageMask)
			{
				imageData = r;
			}
			else
			{
				imageData = renderOptions.Images.Find(t.IsIdMatch);
			}
			if (imageData != null)
			{
				try
				{
					using Bitmap bitmap = BitmapUtilities.ToBitmap(imageData.fibitmap, 706, 753);
					using Bitmap bitmap2 = new Bitmap((int)m, (int)n, PixelFormat.Format24bppRgb);
					using (Graphics graphics = BitmapUtilities.CreateGraphics<Image>(bitmap2, 921, 994))
					{
						Converters.SetTransform(graphics, q, 739, '˒');
						Converters.FillBackground(graphics, ImageConverter.DefaultColor(438, 'Ǡ'), 941, 968);
						DrawBitmap<Graphics, Image>(graphics, bitmap, s, 'ʧ', 663);
						ImageUtilities.FinishGraphics(graphics, '˪', 706);
					}
					if ((renderOptions.PageIndex & 0x100) > 0)
					{
						image = ((!r.imageMask) ? ComposeArgbBitmaps(o, bitmap2, imageData) : ComposeRgbBitmaps(o, bitmap2, imageData));
					}
					else
					{
						image = ComposeArgbBitmaps(o, bitmap2, imageData);
					}
					intPtr = Converters.GetHBitmap(image as Bitmap, 602, 628);
					using (Bitmap bitmap3 = ImageUtilities.FromHandle(intPtr, 124, 13))
					{
						if (r.imageMask)
						{
							// Corner points (0,n), (m,n), (0,0) map the image's top edge to the
							// canvas bottom, flipping it vertically.
							ImageUtilities.DrawImageAtPoints<Graphics, Image>(p, bitmap3, new Point[3]
							{
								new Point(0, (int)n),
								new Point((int)m, (int)n),
								new Point(0, 0)
							}, 'Ƒ', 404);
						}
						else
						{
							DrawBitmap<Graphics, Image>(p, bitmap3, s, 'ͤ', 852);
						}
					}
				}
				catch (Exception ex)
				{
					result = false;
					if ((renderOptions.PageIndex & 0x100) > 0)
					{
						Console.WriteLine(BitmapUtilities.GetExceptionText(ex, 'ľ', 301));
						Console.WriteLine(ex.StackTrace);
					}
				}
				finally
				{
					// Runs on both paths so the composed image and the GDI bitmap handle are
					// released even after an exception.
					image?.Dispose();
					DeleteObject(intPtr);
				}
			}
			return result;
		}

		private bool SaveDocument(string m, bool n)
		{
			try
			{
				// Only the first image's depth picks compression: 1-bit pages use CCITT fax group
				// 4, all others JPEG.
				int num = (int)ImageConverter.GetBitDepth(renderOptions.Images[0].fibitmap, 619, 'ɋ');
				FREE_IMAGE_SAVE_FLAGS fREE_IMAGE_SAVE_FLAGS;
				if (num == 1)
				{
					fREE_IMAGE_SAVE_FLAGS = FREE_IMAGE_SAVE_FLAGS.TIFF_CCITTFAX4;
				}
				else
				{
					fREE_IMAGE_SAVE_FLAGS = FREE_IMAGE_SAVE_FLAGS.TIFF_JPEG;
				}
				if (renderOptions.ColorDepth != 0)
				{
					// Rotating by (360 - angle) % 360 undoes the page rotation; e.g. 90 gives 270
					// and 0 would give 0.
					FIBITMAP dib = ImageUtilities.RotateBitmap(renderOptions.Images[0].fibitmap, (360 - renderOptions.ColorDepth) % 360, 353, 'Ā');
					ImageUtilities.SetBitmapResolution(dib, (uint)DpiY, 57, '/');
					ImageUtilities.SetBitmapResolution(dib, (uint)DpiY, 84, 'C');
					if (!IsBitmapEmpty(ref renderOptions.Images[0].fibitmap, 29, 38))
					{
						UnloadBitmap(renderOptions.Images[0].fibitmap, 115, '\f');
						Converters.ClearBitmap(ref renderOptions.Images[0].fibitmap, 'ȼ', 'Ȧ');
					}
					// The old bitmap is released above before the rotated one replaces it, so it
					// is not leaked.
					renderOptions.Images[0].fibitmap = dib;
				}
				// n is returned unchanged when saving fails.
				if (ImageConverter.SaveImage(FREE_IMAGE_FORMAT.FIF_TIFF, renderOptions.Images[0].fibitmap, m, fREE_IMAGE_SAVE_FLAGS, 315, 380))
					n = true;
			}
			catch (Exception ex)
			{
				if ((renderOptions.PageIndex & 0x100) > 0)
				{
					Console.WriteLine(ex.Message);
					Console.WriteLine(ex.StackTrace);
				}
			}
			return n;
		}
	}
}
