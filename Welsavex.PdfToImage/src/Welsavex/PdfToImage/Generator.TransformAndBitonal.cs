/*
 * Places PDF images in pixel space, converts bitmaps to one bit per pixel, and writes them as
 * TIFF. BuildTransform turns an image's PDF placement matrix into a GDI+ Matrix. SaveBitonal uses
 * GetBitsPerPixel to choose CCITT Group 4 or LZW compression. When the render options ask for one
 * bit per component on a single-image page, SaveBitonal first passes deeper bitmaps through
 * ConvertToBitonal. BuildTransform and SaveBitonal both read the instance's DpiY for both axes,
 * while ConvertToBitonal is static and shares no state.
 */
using iTextSharp.text.pdf;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using Welsavex.OCR.Definitions.Interfaces;
using Welsavex.OCR.Definitions;

namespace Welsavex.PdfToImage
{
    public partial class Generator : IDisposable, IPdfToImage
    {
        /// <summary>
        /// Splits the image's six-element PDF matrix into size, rotation and offset, and rebuilds
        /// them as a GDI+ Matrix whose scale maps a bitmap of bounds' size onto the placed size. In
        /// both branches NewSizeX times NewSizeY equals the determinant m11*m22 - m12*m21.
        /// </summary>
        private Matrix BuildTransform(Rectangle bounds, ImageData image)
        {
            float m11 = image.rawTransformations.Elements[0];
            float m12 = image.rawTransformations.Elements[1];
            float m21 = image.rawTransformations.Elements[2];
            float m22 = image.rawTransformations.Elements[3];
            float dx = image.rawTransformations.Elements[4];
            float dy = image.rawTransformations.Elements[5];
            float NewSizeX, NewSizeY;

            float rotation = 0.0f;
            Matrix matrix;

            // A larger off-diagonal term marks a quarter turn. Since NewSizeX is -m12,
            // m12/NewSizeX is always -1 and the rotation is -90 degrees. m12 cannot be zero here
            // because its magnitude exceeds that of m11.
            if (Math.Abs(m12) > Math.Abs(m11))
            {
                NewSizeX = -m12;
                NewSizeY = m21 - m11 * m22 / m12;
                rotation = (float)(Math.Asin(m12 / NewSizeX) * 180 / Math.PI);
            }
            else
            {
                // Example: m11=200, m12=0, m21=0, m22=100 gives NewSizeX 200 and NewSizeY 100 with
                // no rotation.
                NewSizeX = m11;
                NewSizeY = m22 - m12 * m21 / m11;
                // no need to rotate - rotation = 0
            }
            matrix = new Matrix();
            // PDF offsets are in points, 72 per inch, so multiplying by DpiY/72 gives pixels; at
            // 144 DPI an offset of 36 points becomes 72 pixels.
            matrix.Translate(dx * DpiY / 72f, dy * DpiY / 72f);
            if (rotation != 0.0f)
            {
                // Matrix calls prepend by default, so a point is scaled first, then rotated, then
                // translated, the reverse of the call order.
                matrix.Rotate(rotation);
            }
            // With bounds of 400 by 200 and the example sizes above, the scale is 0.5 on both
            // axes.
            matrix.Scale(NewSizeX / bounds.Width, NewSizeY / bounds.Height);
            return matrix;
        }

        /// <summary>
        /// Returns a new Format1bppIndexed bitmap with the original's size and resolution, or null
        /// if any step throws; the original is never disposed here.
        /// </summary>
        public static Bitmap ConvertToBitonal(Bitmap original)
        {
            Bitmap source = null;

            try
            {
                // Other formats are first drawn onto a 32bpp ARGB copy so the loop can read fixed
                // four-byte pixels.
                if (original.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                {
                    source = original;
                }
                else
                {
                    // If original bitmap is not already in 32 BPP, ARGB format, then convert
                    source = new Bitmap(original.Width, original.Height,
                            System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    // Matching resolutions keep DrawImageUnscaled at one source pixel per
                    // destination pixel.
                    source.SetResolution(original.HorizontalResolution, original.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(source))
                    {
                        g.DrawImageUnscaled(original, 0, 0);
                    }
                }

                // Lock source bitmap in memory
                BitmapData sourceData = source.LockBits(new Rectangle(0, 0,
                 source.Width, source.Height), ImageLockMode.ReadOnly,
                 System.Drawing.Imaging.PixelFormat.Format32bppArgb);


                // Despite its name this is the total byte count, row stride times height.
                int Stride = sourceData.Stride * sourceData.Height;

                // Copy image data to binary array
                byte[] imageData = new byte[Stride];
                System.Runtime.InteropServices.Marshal.Copy(sourceData.Scan0, imageData, 0, Stride);
                // The pixels now live in imageData, so the source lock is released before the
                // destination is locked.
                source.UnlockBits(sourceData);

                Bitmap newBitmap = new Bitmap(original.Width, original.Height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
                newBitmap.SetResolution(original.HorizontalResolution, original.VerticalResolution);

                // Lock destination bitmap in memory

                BitmapData data = newBitmap.LockBits(new Rectangle(0, 0, newBitmap.Width, newBitmap.Height), ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);

                // Create destination buffer
                int destLength = data.Stride * data.Height;
                byte[] dest = new byte[destLength];
                // Iterate lines
                int srcIndex = 0, dstIndex = 0;
                double average;
                byte result = 0;
                int bit = 128;
                // Threshold on the sum of blue, green and red, which ranges 0 to 765; a sum above
                // 500, a channel average above about 166.7, counts as light and sets a bit.
                int diff = 500;
                for (int y = 0; y < newBitmap.Height; y++)
                {
                    srcIndex = y * sourceData.Stride;
                    dstIndex = y * data.Stride;
                    result = 0;
                    bit = 128;
                    for (int x = 0; x < newBitmap.Width; x++)
                    {
                        // A 32bpp ARGB pixel is stored as blue, green, red, alpha, so the first
                        // three bytes are summed and alpha is ignored.
                        average = imageData[srcIndex] + imageData[srcIndex + 1] + imageData[srcIndex + 2];
                        if (average > diff)
                        {
                            // Bits are packed most significant first: pixel x of a row takes bit
                            // 128 >> (x mod 8).
                            result += (byte)bit;
                        }

                        if (bit == 1)
                        {
                            dest[dstIndex] = result;
                            dstIndex++;
                            result = 0;
                            bit = 128;
                        }
                        else
                            bit = bit >> 1;

                        // Add 4 for 32bppArgb images, 3 for 24bppRgb images (since we don't care about alpha)
                        srcIndex += 4;
                    }
                    // Flushes a partly filled last byte; in a 10-pixel row, pixels 8 and 9 fill
                    // bits 128 and 64 of the second byte.
                    if (bit != 128)
                        dest[dstIndex] = result;
                }
                System.Runtime.InteropServices.Marshal.Copy(dest, 0, data.Scan0, destLength);
                // Unlock bits from memory
                newBitmap.UnlockBits(data);

                // Only the temporary 32bpp copy is disposed.
                if (source != original)
                    source.Dispose();

                return newBitmap;
            }
            catch (Exception e)
            {
                Console.WriteLine("Couldnt convert to Bitonal" + e.StackTrace + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes source to fileName as TIFF with two encoder parameters, compression and colour
        /// depth, and sets source's resolution to DpiY on both axes.
        /// </summary>
        private void SaveBitonal(Bitmap source, String fileName)
        {
            long compr;
            ImageCodecInfo FaxEncoder;
            compr = GetBitsPerPixel(source);
            FaxEncoder = FindCodecInfo(ImageFormat.Tiff);
            EncoderParameters FaxParms = new EncoderParameters(2);
            EncoderParameter FaxEncodingParam;
            EncoderParameter BwEncodingParam;

            // This path applies only with a single image at MaxBitsPerComponent 1: colour or grey pages
            // are forced to 1 bit and written with CCITT Group 4.
            if (compr > 1 && this.renderOptions.Images.Count == 1 && this.renderOptions.MaxBitsPerComponent == 1)
            {
                // Colour depth is forced to 1 to match the converted bitmap.
                compr = 1;
                FaxEncodingParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
                Bitmap bitonalbm = null;
                try
                {
                    // A null result from ConvertToBitonal makes the next call throw, which the
                    // catch reports and rethrows.
                    bitonalbm = ConvertToBitonal(source);
                    bitonalbm.SetResolution(this.DpiY, this.DpiY);
                    BwEncodingParam = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, compr);
                    FaxParms.Param[0] = FaxEncodingParam;
                    FaxParms.Param[1] = BwEncodingParam;
                    bitonalbm.Save(fileName, FaxEncoder, FaxParms);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred while trying to save file. Exception details: " + ex.Message + ex.StackTrace);
                    // Rethrown so that the caller reports the page as not written.
                    throw;
                }
                finally
                {
                    // The converted bitmap is disposed whether or not the save succeeds; the
                    // caller's source is left as it was.
                    if (bitonalbm != null)
                        bitonalbm.Dispose();
                }
                return;
            }

            // Bitmaps reported as 1 bit get CCITT Group 4, and all others get LZW with their own
            // depth as the colour depth parameter.
            if (compr == 1)
                FaxEncodingParam =
                new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionCCITT4);
            else
                FaxEncodingParam =
                new EncoderParameter(System.Drawing.Imaging.Encoder.Compression, (long)EncoderValue.CompressionLZW);
            BwEncodingParam = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, compr);
            FaxParms.Param[0] = FaxEncodingParam;
            FaxParms.Param[1] = BwEncodingParam;
            source.SetResolution(this.DpiY, this.DpiY);
            source.Save(fileName, FaxEncoder, FaxParms);
        }

        /// <summary>
        /// Maps a GDI+ pixel format to its bit count. Formats not listed, including
        /// Format1bppIndexed, keep the default of 1, which SaveBitonal treats as bitonal.
        /// </summary>
        private long GetBitsPerPixel(Bitmap bitmap)
        {
            long bitsPerPixel = 1L;
            switch (bitmap.PixelFormat)
            {
                case System.Drawing.Imaging.PixelFormat.Format4bppIndexed:
                    bitsPerPixel = 4L;
                    break;
                case System.Drawing.Imaging.PixelFormat.Format8bppIndexed:
                    bitsPerPixel = 8L;
                    break;
                case System.Drawing.Imaging.PixelFormat.Format16bppRgb555:
                case System.Drawing.Imaging.PixelFormat.Format16bppRgb565:
                case System.Drawing.Imaging.PixelFormat.Format16bppArgb1555:
                case System.Drawing.Imaging.PixelFormat.Format16bppGrayScale:
                    bitsPerPixel = 16L;
                    break;
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    bitsPerPixel = 24L;
                    break;
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    bitsPerPixel = 32L;
                    break;
                case System.Drawing.Imaging.PixelFormat.Format64bppArgb:
                case System.Drawing.Imaging.PixelFormat.Format64bppPArgb:
                    bitsPerPixel = 64L;
                    break;
            }
            return bitsPerPixel;
        }
    }
}
