/*
 * Renders a PDF page's images into one 24-bit bitmap and saves it, or passes the page to
 * SaveDocument when a single image needs no composing. RenderPageImage sizes the canvas from the
 * page rectangle and sets up a matrix that flips the y axis. It then sorts renderOptions.Images
 * with CompareDrawOrder and draws each used image into the parallelogram that GetPathPoints works
 * out from that image's transformation. Soft-masked images are first composed and round-tripped
 * through a file in TempFolder. Masked images go through TryDrawMasked; all others go through
 * DrawImageToGraphics, which bridges FreeImage bitmaps to GDI+ through an HBITMAP.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Diagnostics;
using System.Resources;
using Welsavex.OCR.Definitions;
using Welsavex.OCR.Definitions.Interfaces;
using iTextSharp.text.pdf;
using FreeImageAPI;
namespace Welsavex.PdfToImage
{
	public partial class Generator : IDisposable, IPdfToImage 
    {
        /// <summary>
        /// Returns true when there is nothing to draw or the page was written. Returns false once
        /// any image fails or the rotate or save step throws.
        /// </summary>
        private bool RenderPageImage(Rectangle pageSize, string FilePath)
        {
            bool result = true;
            // Values read from pageSize are scaled by DpiY/72, so 612 units at 300 dpi give
            // 612*300/72 = 2550 pixels.
            float width = GetRectangleValue(ref pageSize, 375, '\u011F') * DpiY / 72f;
            float height = GetRectangleValue(ref pageSize, 880, '\u0319') * DpiY / 72f;
            // An empty image list counts as success, and no file is written.
            if (renderOptions.Images.Count <= 0)
            {
                return result;
            }
            bool renderPage;
            // A full page is rendered whenever there is more than one image. A single image is
            // saved directly when its transform is a plain scale.
            if (renderOptions.Images.Count != 1)
            {
                renderPage = true;
            }
            else if (renderOptions.Images[0].rawTransformations == null)
            {
                renderPage = false;
            }
            else
            {
                renderPage = !IsPlainScaleTransform(renderOptions.Images[0].rawTransformations, pageSize);
            }
            if (!renderPage)
            {
                // The lone image goes straight to SaveDocument, and its outcome becomes this
                // method's result.
                return SaveDocument(FilePath, false);
            }
            // The (int) casts truncate, so a width of 2550.9 becomes a 2550-pixel bitmap.
            Bitmap bitmap = new Bitmap((int)width, (int)height, PixelFormat.Format24bppRgb);
            Graphics graphics = Graphics.FromImage(bitmap);
            try
            {
                try
                {
                    graphics.Clear(ImageConverter.DefaultColor(877, '\u033B'));
                    // The matrix negates y to flip the vertical axis; with MatrixOrder.Append the
                    // translation from pageSize applies after that flip.
                    Matrix matrix = new Matrix(1f, 0f, 0f, -1f, 0f, 0f);
                    try
                    {
                        matrix.Translate(GetRectangleValue(ref pageSize, 19, 'y') * DpiY / 72f, GetRectangleValue(ref pageSize, 304, '\u015B') * DpiY / 72f, MatrixOrder.Append);
                        graphics.Transform = matrix;
                        // The sort reorders renderOptions.Images in place, so images later in the
                        // order paint over earlier ones; the mask lookup below searches this same
                        // reordered list.
                        renderOptions.Images.Sort(CompareDrawOrder);
                        foreach (ImageData image in renderOptions.Images)
                        {
                            ImageWrapper wrapper = new ImageWrapper();
                            wrapper.Config = image;
                            // Images with imageUsed false are not drawn, but they still reach the
                            // result check at the end of the loop.
                            if (wrapper.Config.imageUsed)
                            {
                                try
                                {
                                    GraphicsPath path = new GraphicsPath();
                                    try
                                    {
                                        // The points are the upper-left, upper-right and
                                        // lower-left destination corners that Graphics.DrawImage
                                        // needs to map an image onto a parallelogram.
                                        PointF[] points = GetPathPoints(pageSize, width, height, wrapper.Config, path);
                                        if (!string.IsNullOrEmpty(wrapper.Config.sMask))
                                        {
                                            // Find returns null when no entry satisfies the
                                            // wrapper's IsMaskMatch predicate, so maskData can be
                                            // null when it reaches ComposeBitmap.
                                            ImageData maskData = renderOptions.Images.Find(new Predicate<ImageData>(wrapper.IsMaskMatch));
                                            using Image composedImage = ComposeBitmap(wrapper.Config, maskData, width, height, matrix, points);
                                            // The composed image is written under TempFolder and
                                            // loaded back as a FreeImage bitmap, which replaces
                                            // the unloaded fibitmap, so the drawing step below
                                            // uses the composed pixels.
                                            BitmapUtilities.SaveImage<Image, string>(composedImage, ImageConverter.ImageUtilities.ConcatStrings<string, string>(TempFolder, BitmapUtilities.ResolveTableString('\u001A', 1985803155, null, 0), 379, 347), '\u0319', 880);
                                            UnloadBitmap(wrapper.Config.fibitmap, 18, 'm');
                                            wrapper.Config.fibitmap = ImageConverter.LoadBitmap<string>(ImageConverter.ImageUtilities.ConcatStrings<string, string>(TempFolder, BitmapUtilities.ResolveTableString('>', 1985803163, null, 8), 840, 872), 452, '\u01E6');
                                        }
                                        // An image with imageMask set or a named mask is drawn
                                        // through TryDrawMasked, which also receives the target
                                        // bitmap and matrix; all other images draw directly.
                                        if (!wrapper.Config.imageMask && string.IsNullOrEmpty(wrapper.Config.mask))
                                        {
                                            result = this.DrawImageToGraphics(graphics, wrapper.Config, points);
                                        }
                                        else
                                        {
                                            result = TryDrawMasked(width, height, bitmap, graphics, matrix, wrapper.Config, points);
                                        }
                                    }
                                    finally
                                    {
                                        if (path != null)
                                        {
                                            path.Dispose();
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    result = false;
                                    // Bit 256 of DebugFlags turns on diagnostic output. Failures
                                    // are reported through the result either way.
                                    if ((renderOptions.DebugFlags & 256) > 0)
                                    {
                                        ImageConverter.PrintValue<string>(BitmapUtilities.GetExceptionText<Exception>(e, '\u0253', 576), 627, 530);
                                        ImageConverter.PrintValue<string>(BitmapUtilities.GetExceptionText<Exception>(e, '\u02E6', 754), 511, 414);
                                    }
                                }
                            }
                            // The first failure ends the loop, so later images stay undrawn and no
                            // file is saved.
                            if (!result)
                            {
                                break;
                            }
                        }
                    }
                    finally
                    {
                        if (matrix != null)
                        {
                            matrix.Dispose();
                        }
                    }
                    // The page is rotated and saved only when every drawn image succeeded.
                    if (result)
                    {
                        // PageRotation is used here as the rotate or flip selector. Zero leaves the
                        // bitmap as it is.
                        if (renderOptions.PageRotation != 0)
                        {
                            bitmap.RotateFlip(GetRotateFlipType(renderOptions.PageRotation));
                        }
                        // An exception from SaveBitonal is caught below and turns the result
                        // false.
                        SaveBitonal(bitmap, FilePath);
                    }
                }
                catch (Exception e)
                {
                    result = false;
                    if ((renderOptions.DebugFlags & 256) > 0)
                    {
                        Console.WriteLine(e.Message);
                        Console.WriteLine(e.StackTrace);
                    }
                }
            }
            finally
            {
                // Both GDI+ objects are released on every path, including after a caught
                // exception.
                graphics.Dispose();
                bitmap.Dispose();
            }

			return result;
		}
		/// <summary>
		/// Adds the canvas corners (0,height), (width,height) and (0,0) to the caller's path, then
		/// maps them through BuildTransform when the image has raw transformations. For a 2550x3300
		/// canvas with no transformation, the points come back unchanged and the image fills the
		/// whole page.
		/// </summary>
		private PointF[] GetPathPoints(Rectangle pageSize, float width, float height, ImageData imageData, GraphicsPath pageDataPath)
        {
            Point[] array = new Point[3];
            array[0] = new Point(0, (int)height);
            array[1] = new Point((int)width, (int)height);
            array[2] = new Point(0, 0);
            pageDataPath.AddLines(array);
            // Without raw transformations, the untransformed canvas corners are returned.
            if (imageData.rawTransformations == null)
            {
                return pageDataPath.PathPoints;
            }

			Matrix matrix = this.BuildTransform(pageSize, imageData);
			try
           {
               pageDataPath.Transform(matrix);
           }
           finally
           {
               if (matrix != null)
               {
                   matrix.Dispose();
               }
           }
           return pageDataPath.PathPoints;
		}
		/// <summary>
		/// Converts the FreeImage bitmap to an HBITMAP, wraps it as a GDI+ Image and draws it into
		/// the parallelogram spath. Returns false if any of these steps throws.
		/// </summary>
		private bool DrawImageToGraphics(Graphics graphPointer, ImageData img, PointF[] spath)
        {
            bool result = true;
			IntPtr bitmapCounterpart = IntPtr.Zero;
			try
            {
                try
                {
                    bitmapCounterpart = FreeImage.GetHbitmap(img.fibitmap, bitmapCounterpart, false);
                    // Both the GDI+ Image and the HBITMAP must be released: the Image is disposed
                    // just below and the handle in the outer finally.
                    Image fiImage = Image.FromHbitmap(bitmapCounterpart);
                    try
                    {
                        graphPointer.DrawImage(fiImage, spath);
                    }
                    finally
                    {
                        if (fiImage != null)
                        {
                            fiImage.Dispose();
                        }
                    }
                }
                catch (Exception e)
                {
                    result = false;
                    if ((renderOptions.DebugFlags & 256) > 0)
                    {
                        ImageConverter.PrintValue<string>(BitmapUtilities.GetExceptionText<Exception>(e, '\u010F', 284), 233, 136);
                        ImageConverter.PrintValue<string>(BitmapUtilities.GetExceptionText<Exception>(e, '\u017B', 367), 300, 333);
                    }
                }
            }
            finally
            {
			    // This runs even when GetHbitmap threw, and in that case the handle is still
			    // IntPtr.Zero.
			    FreeImageAPI.FreeImage.FreeHbitmap(bitmapCounterpart);
            }

			return result;
		}
	}
}
