using Welsavex.OCR.Definitions.Interfaces;
using FreeImageAPI;
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Security;
using iTextSharp.text.pdf;
using System.Xml.Serialization;
using iTextSharp.text.exceptions;
using System.Drawing.Drawing2D;
using iTextSharp.text;





namespace Welsavex.PdfToImage
{
    /// <summary>
    /// This class contains all information needed to draw an image on a page
    /// </summary>
    public class ImageData : IDisposable
    {
        /// <summary>An image filter representing translation</summary>
        public const double Translation = 0;
        /// <summary>An image filter representing rotation</summary>
        public const double Rotation = 1;
        /// <summary>An image filter representing a scale</summary>
        public const double Scale = 2;
        /// <summary>An image filter representing a skew</summary>
        public const double Skew = 3;

        /// <summary>
        /// Encoding of the picture data held in Format; the values skip 2.
        /// </summary>
        public const Int32 FORMAT_BMP = 0;
        public const Int32 FORMAT_JPG = 1;
        public const Int32 FORMAT_CCITT = 3;
        public const Int32 FORMAT_JBIG2 = 4;
        public const Int32 FORMAT_J2K = 5;


        /// <summary>
        /// The index to draw the image
        /// </summary>
        public int drawOrder = -1;

        /// <summary>
        /// The name given in the page resources
        /// </summary>
        public string name;
        /// <summary>
        /// The reference number for the image
        /// </summary>
        public string imageID;
        /// <summary>
        /// The height of the image
        /// </summary>
        public int height;
        /// <summary>
        /// The width of the image
        /// </summary>
        public int width;
        /// <summary>
        /// The bits per pixel of the image
        /// </summary>
        public System.Drawing.Imaging.PixelFormat? bitsPerComponent;
        /// <summary>
        /// The intent of the image
        /// </summary>
        public string intent;
        /// <summary>
        /// If the image is a mask
        /// </summary>
        public bool imageMask;
        /// <summary>
        /// Any necessary decoding required
        /// </summary>
        public double[] decode = new[] { 0.0, 1.0 };
        /// <summary>
        /// Whether the image requires interpolation
        /// </summary>
        public bool interpolation;
        /// <summary>
        /// The mask for the image
        /// </summary>
        public string mask;
        /// <summary>
        /// The SMask for the image
        /// </summary>
        public string sMask;
        /// <summary>
        /// The processed bitmap
        /// </summary>
        public FIBITMAP fibitmap;
        /// <summary>
        /// If the Graphics State should be reverted following the draw
        /// </summary>
        public bool usesOwnGraphicsState;
        /// <summary>
        /// The specific transformation for the image
        /// </summary>
        public System.Drawing.Drawing2D.Matrix transformations;
        /// <summary>
        /// The raw transformation for the image
        /// </summary>
        public System.Drawing.Drawing2D.Matrix rawTransformations;
        /// <summary>
        /// Determines if the image is used
        /// </summary>
        public bool imageUsed = false;

        /// <summary>
        /// Defaults to FORMAT_BMP until the picture's encoding is known.
        /// </summary>
        public int Format = FORMAT_BMP;


        /// <summary>
        /// Destroys the instance to free up resources.
        /// </summary>
        public void Dispose()
        {
            // UnloadEx frees the native bitmap and resets the reference, so a second Dispose does
            // not free it again.
            if (fibitmap != null) FreeImage.UnloadEx(ref fibitmap);

            // The matrices wrap GDI+ handles and must be disposed; setting them to null keeps
            // repeated Dispose calls harmless.
            if (transformations != null) transformations.Dispose();
            transformations = null;
            if (rawTransformations != null) rawTransformations.Dispose();
            rawTransformations = null;
        }
    }
}
