using System;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

using FreeImageAPI;

namespace Welsavex.Pdf
{
    /// <summary>
    /// Holds one image's pixel data and placement. The native bitmap and both matrices are released
    /// by Dispose, so callers should dispose each instance once they finish drawing it.
    /// </summary>
    public class ImageData : IDisposable
        {
	    public const int FORMAT_BMP = 0;
	    public const int FORMAT_JPG = 1;
	    public const int FORMAT_CCITT = 3;
        public const int FORMAT_JBIG2 = 4;
        public const int FORMAT_J2K = 5;

        /// <summary>
        /// These double values are tags for the kind of transformation, not amounts; each one is a
        /// distinct small whole number.
        /// </summary>
        public const double Translation = 0.0;
        public const double Rotation = 1.0;
        public const double Scale = 2.0;
        public const double Skew = 3.0;

        public String name;
        public String imageID;
        public bool imageUsed = false;
        public int Format = FORMAT_BMP;

        public int height;
        public int width;

        public PixelFormat? bitsPerComponent;

        public String intent;
        public bool imageMask;
        public bool interpolation;

        public String mask;
        public String sMask;

        public double[] decode = { 0.0, 1.0 };

        /// <summary>
        /// A value of -1 means no draw position has been assigned yet.
        /// </summary>
        public int drawOrder = -1;

        public FIBITMAP fibitmap;

        public bool usesOwnGraphicsState;
        public Matrix transformations;
        public Matrix rawTransformations;

        public void Dispose()
        {
            // FreeImage memory is not managed, so the bitmap must be unloaded explicitly. Setting
            // it to null afterwards makes a second Dispose call skip the unload.
            if (!fibitmap.IsNull)
            {
                FreeImage.Unload(fibitmap);
                fibitmap.SetNull();
            }

            // Matrix wraps a GDI+ object; nulling it after disposal keeps repeated Dispose calls
            // harmless.
            if (transformations != null)
            {
                transformations.Dispose();
                transformations = null;
            }

            if (rawTransformations != null)
            {
                rawTransformations.Dispose();
                rawTransformations = null;
            }
        }
    }
    /// <summary>
    /// MetaData is a class that provides access to the [Document Catalog]Documents Metadata.
    /// It has 3 objects Custom, Info and Xmp, they correspond to possible metadata that can be stored
    /// <para>The Xmp is returned as an object derived from the Dotnet XmlDocument class, please review 
    /// the Microsoft documentation in order to amend or add data to the MetaData. </para>
    /// </summary>
    public class MetaData
    {
        /// <summary>
        /// Get or Set Custom MetaData
        /// 
        /// Example:  writing a custom MetaData value
        /// <code>
        /// Pdf.Document doc = new Pdf.Document(file, null);
        /// doc.MetaData.Custom["tag1"] = "test custom 1";
        /// </code>
        /// </summary>
        public Pdf.Metadata.Custom Custom { get; set; }
        /// <summary>
        /// Get or Set Info MetaData
        /// 
        /// Example:  writing a Info MetaData value
        /// <code>
        /// Pdf.Document doc = new Pdf.Document(file, null);
        /// doc.MetaData.Info.Title = "This is your PDF's title";
        /// </code>
        /// </summary>
        public Pdf.Metadata.Info Info { get; set; }
        /// <summary>
        /// Get or Set Xmp MetaData
        ///
        /// Example:  reading the Xmp MetaData
        /// <code>
        /// Pdf.Document doc = new Pdf.Document(file, null);
        /// Pdf.Metadata.Xmp xmp = doc.MetaData.Xmp;
        /// </code>
        /// </summary>
        public Pdf.Metadata.Xmp Xmp { get; set; }

    }
}
