/*
 * Wraps iTextSharp, System.Drawing, FreeImage and Process calls in small generic static helpers,
 * and adds interop structs and predicate holders. Each helper takes two extra arguments, a key and
 * a check. Most ignore them and forward straight to the library call. A few compute key XOR check
 * minus a constant and use the result to choose an operation, returning a default when no case
 * matches. XFORM and POINT convert implicitly to and from Matrix and Point. The three predicate
 * classes each hold one field that must be set before their match method is called.
 */
using System;
using System.Text;
using FreeImageAPI;
using iTextSharp.text.pdf;
using System.Collections;
using System.Diagnostics;
using Welsavex.OCR.Definitions.Interfaces;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Welsavex.PdfToImage
{
    public partial class Generator : IDisposable, IPdfToImage
    {
        internal static string ReplaceInString<T0>(T0 value, char oldChar, char newChar, int key, char check)
            where T0 : class
        {
            // A non-string value becomes null through the as cast, so Replace then throws
            // NullReferenceException.
            return (value as string).Replace(oldChar, newChar);
        }

        internal static int GetIntValue<T0>(T0 number, char key, short check)
            where T0 : PdfNumber
        {
            return number.IntValue;
        }

        internal static string ConcatStrings<T0, T1>(T0 first, T1 second, int key, char check)
        {
            // Boxing both arguments selects the object overload of Concat, so any types work and a
            // null argument becomes an empty string.
            return string.Concat((object)first, (object)second);
        }

        internal static PdfBoolean GetBooleanEntry<T0, T1>(T0 dictionary, T1 name, short key, int check)
            where T0 : PdfDictionary
            where T1 : PdfName
        {
            return dictionary.GetAsBoolean(name);
        }

        internal static int GetObjectLength<T0>(T0 pdfObject, int key, char check)
            where T0 : PdfObject
        {
            return pdfObject.Length;
        }

        internal static ProcessStartInfo GetStartInfo<T0>(T0 process, int key, short check)
            where T0 : Process
        {
            return process.StartInfo;
        }

        internal static void DrawBitmap<T0, T1>(T0 graphics, T1 image, PointF[] points, char key, int check)
            where T0 : class
            where T1 : Image
        {
            // The image is drawn only when key XOR check equals 48; for any other pair the call
            // does nothing.
            switch ((key ^ check) - 48)
            {
                case 0:
                    ((Graphics)(object)graphics).DrawImage(image, points);
                    break;
            }
        }

        /// <summary>
        /// A key XOR check of 82 gives the matrix's horizontal offset and 83 its vertical one.
        /// </summary>
        internal float GetMatrixOffset(Matrix matrix, int key, int check)
        {
            // For example, key 80 and check 2 give 82, so OffsetX is returned.
            switch ((key ^ check) - 82)
            {
                case 0:
                    return matrix.OffsetX;
                case 1:
                    return matrix.OffsetY;
                default:
                    return 0f;
            }
        }

        /// <summary>
        /// Six floats in the same order as the Matrix constructor's elements: the 2x2 linear part,
        /// then the translation.
        /// </summary>
        public struct XFORM
        {
            public float eM11;
            public float eM12;
            public float eM21;
            public float eM22;
            public float eDx;
            public float eDy;

            public XFORM(float eM11, float eM12, float eM21, float eM22, float eDx, float eDy)
            {
                this.eM11 = eM11;
                this.eM12 = eM12;
                this.eM21 = eM21;
                this.eM22 = eM22;
                this.eDx = eDx;
                this.eDy = eDy;
            }

            /// <summary>
            /// Each conversion allocates a new Matrix, which the receiver owns and should dispose.
            /// </summary>
            public static implicit operator Matrix(XFORM xf)
            {
                return new Matrix(xf.eM11, xf.eM12, xf.eM21, xf.eM22, xf.eDx, xf.eDy);
            }

            public static implicit operator XFORM(Matrix m)
            {
                // The array is read by position, so it must hold at least six elements, in
                // constructor order.
                float[] elements = ImageConverter.ImageUtilities.Converters.GetMatrixElements<Matrix>(m, 304, 280);
                return new XFORM(elements[0], elements[1], elements[2], elements[3], elements[4], elements[5]);
            }
        }

        /// <summary>
        /// Two Int32 fields give integer coordinates, so a Point's values pass through unchanged.
        /// </summary>
        public struct POINT
        {
            public Int32 X;
            public Int32 Y;

            public POINT(Int32 x, Int32 y)
            {
                X = x;
                Y = y;
            }

            public static implicit operator Point(POINT p)
            {
                return new Point(p.X, p.Y);
            }

            public static implicit operator POINT(Point p)
            {
                // The two calls use pairs whose key XOR check is 98 and 99, so X and Y each come
                // from a different selector value.
                return new POINT(GetPointCoordinate(ref p, '\u0303', 865), GetPointCoordinate(ref p, '\u03EB', 904));
            }
        }

        private sealed class ImageWrapper
        {
            public ImageData Config;

            public bool IsMaskMatch(ImageData image)
            {
                // Here 641 XOR 705 is 64, so StringMatches uses ordinal ==. The image ID must
                // equal the configured mask exactly, and Config must be assigned first.
                return BitmapUtilities.StringMatches<string, string>(image.imageID, Config.sMask, 641, 705);
            }
        }

        private sealed class MaskFinder
        {
            public string ExpectedId;

            public bool IsIdMatch(ImageData image)
            {
                // Here 338 XOR 274 is also 64, so this is an exact == comparison against
                // ExpectedId.
                return BitmapUtilities.StringMatches<string, string>(image.imageID, ExpectedId, 338, 274);
            }
        }

        private sealed class ContentState
        {
            public IList Names;

            public bool IsNameMatch(ImageData image)
            {
                // Only the first entry of Names is compared, through its ToString text, so Names
                // must hold at least one item.
                return image.name == BitmapUtilities.ToText<object>(ImageConverter.ImageUtilities.Converters.GetListItem<IList>(Names, 0, 521, 544), '[', 24);
            }
        }

        internal sealed partial class BitmapUtilities
        {
            private static readonly object firstKey;
            private static readonly object dataChars;
            private static readonly Array lines;

            internal static bool StringMatches<T0, T1>(T0 first, T1 second, int key, short check)
                where T0 : class
                where T1 : class
            {
                // With 64 as base, a result of 0 uses ==, which tolerates nulls. A result of 1
                // uses Equals, which throws if first is null. A result of 2 tests Contains and 3
                // tests EndsWith. Any other value returns false.
                switch ((check ^ key) - 64)
                {
                    case 0:
                        return (first as string) == (second as string);
                    case 1:
                        return (first as string).Equals(second as string);
                    case 2:
                        return (first as string).Contains(second as string);
                    case 3:
                        return (first as string).EndsWith(second as string);
                    default:
                        return false;
                }
            }

            internal static string ToText<T0>(T0 value, char key, short check)
            {
                return value.ToString();
            }

            /// <summary>
            /// The strings are hidden: none is decoded here, so every index answers null.
            /// </summary>
            internal static string ResolveTableString(char unused, int index, BitmapUtilities owner, int salt)
            {
                return null;
            }

            internal static Encoding GetAsciiEncoding(short key, char check)
            {
                return Encoding.ASCII;
            }

            internal static byte[] EncodeToBytes<T0, T1>(T1 encoding, T0 text, short key, short check)
                where T0 : class
                where T1 : Encoding
            {
                return encoding.GetBytes(text as string);
            }

            internal static string GetExceptionText<T0>(T0 exception, char key, short check)
                where T0 : Exception
            {
                // A key XOR check of 19 yields the message, 20 yields the stack trace, and
                // anything else yields null.
                switch ((key ^ check) - 19)
                {
                    case 0:
                        return exception.Message;
                    case 1:
                        return exception.StackTrace;
                    default:
                        return null;
                }
            }

            internal static Graphics CreateGraphics<T0>(T0 image, int key, int check)
                where T0 : Image
            {
                // The returned Graphics is owned by the caller and should be disposed.
                return Graphics.FromImage(image);
            }

            internal static void SaveImage<T0, T1>(T0 image, T1 path, char key, int check)
                where T0 : Image
                where T1 : class
            {
                // A non-string path reaches Save as null, which throws.
                image.Save(path as string);
            }

            internal static IntPtr GetBitmapHandle(FIBITMAP dib, IntPtr hdc, bool unload, char key, int check)
            {
                // When unload is true, FreeImage releases dib after creating the GDI bitmap, so
                // the caller must not use dib afterwards.
                return FreeImage.GetHbitmap(dib, hdc, unload);
            }
        }
    }
}
