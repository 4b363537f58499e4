/*
 * Provides helpers for turning PDF content into images: picking a GDI+ encoder for an image
 * format, turning a rotation angle into a RotateFlipType, and merging a background bitmap with a
 * mask layer pixel by pixel. Both compose methods follow the same path. The output is sized to the
 * larger width and height of the two inputs, and all three bitmaps are locked as raw memory. Only
 * the area both inputs cover is walked, row by row, and where a mask pixel is dark the background
 * colour is copied through. ComposeRgbBitmaps writes an opaque 24-bit result with black elsewhere,
 * while ComposeArgbBitmaps writes a 32-bit ARGB result in which brighter mask pixels only set
 * alpha. Both read the renderOptions field's DebugFlags to decide whether a caught exception is
 * printed.
 */
using System;
using System.Security;
using System.Drawing;
using System.Drawing.Imaging;
using iTextSharp.text;
using iTextSharp.text.pdf;
using FreeImageAPI;
using Welsavex.OCR.Definitions.Interfaces;
using Rectangle = System.Drawing.Rectangle;

namespace Welsavex.PdfToImage
{
    /// <summary>
    /// Converts a given pdf to an image
    /// </summary>
    public partial class Generator: IDisposable, IPdfToImage
    {
        /// <summary>
        /// Returns the correct codec for the specified image format
        /// </summary>
        /// <param name="format">Image format</param>
        /// <returns>Codec for the specified imageformat</returns>
        private ImageCodecInfo FindCodecInfo(ImageFormat format)
        {
            // Scans the installed encoders in order and stops at the first whose FormatID equals
            // the requested format's Guid.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            ImageCodecInfo codec = null;
            for (int codecIndex = 0; codecIndex < codecs.Length; codecIndex++)
            {
                codec = codecs[codecIndex];
                if (codec.FormatID == format.Guid)
                {
                    break;
                }
            }
            return codec;
        }
        /// <summary>
        /// Returns the rotate flip type for the given degrees
        /// </summary>
        /// <param name="rotationAngle">Rotation angle</param>
        /// <returns>Rotate flip type</returns>
        private RotateFlipType GetRotateFlipType(int rotationAngle)
        {
            RotateFlipType rotateFlipType = RotateFlipType.RotateNoneFlipNone;

            // Only the exact values 90, 180 and 270 are mapped; any other angle, such as -90, 360
            // or 45, falls through and keeps the no-rotation default.
            switch (rotationAngle)
            {
                case 90:
                    rotateFlipType=RotateFlipType.Rotate90FlipNone;
                    break;
                case 180:
                    rotateFlipType=RotateFlipType.Rotate180FlipNone;
                    break;
                case 270:
                    rotateFlipType=RotateFlipType.Rotate270FlipNone;
                    break;
            }
            return rotateFlipType;
        }

        #region STRUCTS & METHODS

        /// <summary>
        /// Combines two images.
        /// </summary>
        private Bitmap ComposeRgbBitmaps(Bitmap imgBack, Bitmap addLayerImg, ImageData data)
        {
            // Height and width are each taken from whichever input is larger, so a 100x50
            // background with an 80x70 mask gives a 100x70 result.
            int finalHeight;
            int finalWidth;
            if (imgBack.Height >= addLayerImg.Height)
            {
                finalHeight = imgBack.Height;
            }
            else
            {
                finalHeight = addLayerImg.Height;
            }

            if (imgBack.Width >= addLayerImg.Width)
            {
                finalWidth = imgBack.Width;
            }
            else
            {
                finalWidth = addLayerImg.Width;
            }

            // Without an alpha channel every pixel the loop writes is opaque.
            Bitmap final = new Bitmap(finalWidth, finalHeight, PixelFormat.Format24bppRgb);

            try
            {
                // LockBits is asked for 24-bit RGB on both inputs, so GDI+ hands back pixels in
                // that layout whatever the source format is. That lets the loop assume three bytes
                // per pixel, stored blue, green, red.
                BitmapData bgData = imgBack.LockBits(new Rectangle(0, 0, imgBack.Width, imgBack.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData addData = addLayerImg.LockBits(new Rectangle(0, 0, addLayerImg.Width, addLayerImg.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData finalData = final.LockBits(new Rectangle(0, 0, final.Width, final.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);


                unsafe
                {
                    int bytesPerBackPixel = 3;
                    int bytesPerMaskPixel = 3;
                    int bytesPerFinalPixel = 3;
                    byte* pBaseBackImage;
                    byte* pBaseMask;
                    byte* pBaseFinal;

                    // Only the overlap of the two inputs is composed, which is 80x50 for 100x50
                    // and 80x70 inputs; output pixels outside it are not written by these loops.
                    int composeHeight = Math.Min(imgBack.Height, addLayerImg.Height);
                    int composeWidth = Math.Min(imgBack.Width, addLayerImg.Width);

                    int avg;

                    for (int y = 0; y < composeHeight; y++)
                    {
                        // Each row pointer is recomputed from Scan0 and Stride because rows can be
                        // padded. A 101-pixel-wide 24-bit row holds 303 bytes but has a stride of
                        // 304, so carrying the pointer on from the previous row would drift.
                        pBaseBackImage = (byte*)bgData.Scan0 + y * bgData.Stride;
                        pBaseMask = (byte*)addData.Scan0 + y * addData.Stride;
                        pBaseFinal = (byte*)finalData.Scan0 + y * finalData.Stride;
                        for (int x = 0; x < composeWidth; x++)
                        {
                            // For a mask pixel of 10, 20 and 12 the sum 42 divided by 3 gives 14,
                            // which passes the dark test of 15 or less below.
                            avg = (*pBaseMask + *(pBaseMask + 1) + *(pBaseMask + 2)) / 3; //not exactly how to get greyscale, but its fastest and plenty good enough
                            // In this RGB result a mask pixel averaging 15 or less takes the
                            // background colour and every brighter mask pixel becomes black,
                            // whichever way this decode test goes.
                            if (data.decode[0] == 0) //means it's a black image
                            {
                                if (avg <= 15) //should be black, bring on the data
                                {
                                    *pBaseFinal = *pBaseBackImage;
                                    *(pBaseFinal + 1) = *(pBaseBackImage + 1);
                                    *(pBaseFinal + 2) = *(pBaseBackImage + 2);
                                }
                                else // just black
                                {
                                    *pBaseFinal = 0;
                                    *(pBaseFinal + 1) = 0;
                                    *(pBaseFinal + 2) = 0;
                                }

                            }
                            else // is colored image
                            {
                                if (avg <= 15) //should be black, bring on the data
                                {
                                    *pBaseFinal = *pBaseBackImage;
                                    *(pBaseFinal + 1) = *(pBaseBackImage + 1);
                                    *(pBaseFinal + 2) = *(pBaseBackImage + 2);
                                }
                                else // just black
                                {
                                    *pBaseFinal = 0;
                                    *(pBaseFinal + 1) = 0;
                                    *(pBaseFinal + 2) = 0;
                                }
                            }

                            // Each pointer steps by its own pixel size, so all three stay on the
                            // same x within their rows.
                            pBaseFinal += bytesPerFinalPixel;
                            pBaseBackImage += bytesPerBackPixel;
                            pBaseMask += bytesPerMaskPixel;
                        }//end x
                    }//end y
                }


                // Unlocking commits the written pixels to the result and releases the inputs; it
                // is reached only when nothing above throws.
                final.UnlockBits(finalData);
                imgBack.UnlockBits(bgData);
                addLayerImg.UnlockBits(addData);
            }
            catch (Exception e)
            {
                // Bit 256 of DebugFlags acts as a switch for writing the exception to the console.
                // Either way the exception is swallowed and the bitmap is still returned.
                if ((renderOptions.DebugFlags & 256) > 0)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }

            // The bitmap is returned even after a swallowed exception, so a caller can receive a
            // result that was only partly composed.
            return final;
        }//end ComposeRgbBitmaps

        /// <summary>
        /// Combines the same inputs as ComposeRgbBitmaps but builds a 32-bit ARGB result, so bright
        /// mask areas are given an alpha value instead of being painted black.
        /// </summary>
        private Bitmap ComposeArgbBitmaps(Bitmap imgBack, Bitmap addLayerImg, ImageData data)
        {
            int finalHeight;
            int finalWidth;
            if (imgBack.Height >= addLayerImg.Height)
            {
                finalHeight = imgBack.Height;
            }
            else
            {
                finalHeight = addLayerImg.Height;
            }

            if (imgBack.Width >= addLayerImg.Width)
            {
                finalWidth = imgBack.Width;
            }
            else
            {
                finalWidth = addLayerImg.Width;
            }

            Bitmap final = new Bitmap(finalWidth, finalHeight, PixelFormat.Format32bppArgb);//need alpha channel for layering purposes

            try
            {
                BitmapData bgData = imgBack.LockBits(new Rectangle(0, 0, imgBack.Width, imgBack.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                BitmapData addData = addLayerImg.LockBits(new Rectangle(0, 0, addLayerImg.Width, addLayerImg.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                // The result is locked in 32bpp ARGB, whose bytes lie in memory as blue, green,
                // red, alpha, so offset 3 in the loop is the alpha channel.
                BitmapData finalData = final.LockBits(new Rectangle(0, 0, final.Width, final.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);


                unsafe
                {
                    int bytesPerBackPixel = 3;
                    int bytesPerMaskPixel = 3;
                    // The output advances four bytes per pixel while both inputs advance three.
                    int bytesPerFinalPixel = 4;
                    byte* pBaseBackImage;
                    byte* pBaseMask;
                    byte* pBaseFinal;

                    int composeHeight = Math.Min(imgBack.Height, addLayerImg.Height);
                    int composeWidth = Math.Min(imgBack.Width, addLayerImg.Width);

                    int avg;

                    for (int y = 0; y < composeHeight; y++)
                    {
                        pBaseBackImage = (byte*)bgData.Scan0 + y * bgData.Stride;
                        pBaseMask = (byte*)addData.Scan0 + y * addData.Stride;
                        pBaseFinal = (byte*)finalData.Scan0 + y * finalData.Stride;
                        for (int x = 0; x < composeWidth; x++)
                        {
                            avg = (*pBaseMask + *(pBaseMask + 1) + *(pBaseMask + 2)) / 3; //not exactly how to get greyscale, but its fastest and plenty good enough
                            // For brighter mask pixels in this branch only alpha is written and
                            // the colour bytes are left as the new bitmap holds them; alpha
                            // follows the brightness, so a mask average of 200 gives alpha 200.
                            if (data.decode[0] == 0) //means it's a black image
                            {
                                // Dark mask pixels copy the background colour bytes and are made
                                // fully opaque.
                                if (avg <= 15) //should be black, bring on the data
                                {
                                    *pBaseFinal = *pBaseBackImage;
                                    *(pBaseFinal + 1) = *(pBaseBackImage + 1);
                                    *(pBaseFinal + 2) = *(pBaseBackImage + 2);
                                    *(pBaseFinal + 3) = 255;
                                }
                                else // making current background transparent
                                {
                                    *(pBaseFinal + 3) = (byte)avg;
                                }

                            }
                            else // is colored image
                            {
                                // Here alpha is inverted for brighter mask pixels: an average of
                                // 200 gives alpha 55 and an average of 16 gives 239, so the
                                // brighter the mask the more transparent the pixel.
                                if (avg <= 15) //should be black, bring on the data
                                {
                                    *pBaseFinal = *pBaseBackImage;
                                    *(pBaseFinal + 1) = *(pBaseBackImage + 1);
                                    *(pBaseFinal + 2) = *(pBaseBackImage + 2);
                                    *(pBaseFinal + 3) = 255;
                                }
                                else // making current background transparent
                                {
                                    *(pBaseFinal + 3) = (byte)(255 - avg);
                                }
                            }

                            pBaseFinal += bytesPerFinalPixel;
                            pBaseBackImage += bytesPerBackPixel;
                            pBaseMask += bytesPerMaskPixel;
                        }//end x
                    }//end y
                }


                // As in the RGB version, unlocking happens only on the success path.
                final.UnlockBits(finalData);
                imgBack.UnlockBits(bgData);
                addLayerImg.UnlockBits(addData);
            }
            catch (Exception e)
            {
                // Bit 256 of DebugFlags gates console output of the exception. The exception is
                // swallowed and the result is still returned.
                if ((renderOptions.DebugFlags & 256) > 0)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }

            // Returned whether or not an exception was caught above.
            return final;
        }//end ComposeArgbBitmaps

        #endregion
    }//end class
}//end namespace
