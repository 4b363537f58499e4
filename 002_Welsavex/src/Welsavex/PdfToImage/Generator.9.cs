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
            // The value must be a string, because any other class becomes null and Replace then
            // throws.
            return (value as string).Replace(oldChar, newChar);
        }

        internal static int GetIntValue<T0>(T0 number, char key, short check)
            where T0 : PdfNumber
        {
            return number.IntValue;
        }

        internal static string ConcatStrings<T0, T1>(T0 first, T1 second, int key, char check)
        {
            // Both values are boxed so that null arguments concatenate as empty text instead of
            // failing.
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
            /// Field order matches the Matrix constructor: m11, m12, m21, m22, dx, dy.
            /// </summary>
            public static implicit operator Matrix(XFORM xf)
            {
                return new Matrix(xf.eM11, xf.eM12, xf.eM21, xf.eM22, xf.eDx, xf.eDy);
            }

            public static implicit operator XFORM(Matrix m)
            {
                // The six matrix elements arrive in the same order the constructor takes them, so
                // the indices map straight back onto the fields.
                float[] elements = global::PdfImaging.ImageConverter.ImageUtilities.Converters.D<Matrix>(m, 304, 280) as float[];
                return new XFORM(elements[0], elements[1], elements[2], elements[3], elements[4], elements[5]);
            }
        }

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
                return new POINT(GetPointCoordinate(ref p, '\u0303', 865), GetPointCoordinate(ref p, '\u03EB', 904));
            }
        }

        private sealed class ImageWrapper
        {
            public ImageData Config;

            public bool IsMaskMatch(ImageData image)
            {
                // A mask matches when the image's ID equals this config's sMask by ordinal ==, so
                // a null on both sides also counts as a match.
                return BitmapUtilities.StringMatches<string, string>(image.imageID, Config.sMask, 641, 705);
            }
        }

        private sealed class MaskFinder
        {
            public string ExpectedId;

            public bool IsIdMatch(ImageData image)
            {
                return BitmapUtilities.StringMatches<string, string>(image.imageID, ExpectedId, 338, 274);
            }
        }

        private sealed class ContentState
        {
            public ArrayList Names;

            public bool IsNameMatch(ImageData image)
            {
                // Only the first entry of Names is compared, so an empty list fails inside the
                // lookup rather than returning false.
                return image.name == BitmapUtilities.ToText<object>(global::PdfImaging.ImageConverter.ImageUtilities.Converters.GetListItem<ArrayList>(Names, 0, 521, 544), '[', 24);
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
                // The key and check pair picks the comparison. Their XOR minus 64 selects
                // equality, Equals, Contains or EndsWith, and any other value returns false. For
                // example, 641 ^ 705 = 64 selects case 0, the null-tolerant == operator. Cases 1
                // to 3 throw when first is null or not a string.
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
            /// Decodes a string from the shared character table and caches it by slot, so each
            /// entry is built only once and later calls return the cached instance.
            /// </summary>
            internal static string ResolveTableString(char unused, int index, BitmapUtilities owner, int salt)
            {
                // The index is unmasked with the fixed constant and the salt; the caller's pair
                // must match or the table is read at the wrong position.
                int position = index ^ 1985803262 ^ salt;
                char[] data = (char[])dataChars;
                // The cache slot comes from the first and third table characters, not from the
                // position itself.
                int slot = data[position + 2] ^ data[position];
                string[] cache = (string[])lines;
                string text = cache[slot];
                if (text != null)
                    return text;

                char[] key = (char[])firstKey;
                int offset = position;
                var builder = new StringBuilder();
                char seed = data[offset];
                int header = data[offset + 1] ^ seed;
                offset += 3;
                // The low five bits plus the bits from 6 upward, shifted down one, give the
                // length. For example, header 69 gives 5 + 32 = 37 characters. Bit 5 marks a
                // longer length that carries on into the next table character.
                int length = header & 31 | (header & 65472) >> 1;
                if ((header & 32) != 0)
                    length = length << 15 | data[offset++] ^ seed;
                // Characters are stored in reverse, so the read runs backwards from the end of the
                // encoded run, and each one is unmasked with the seed and a rotating key
                // character.
                for (int i = 1; i <= length; i++)
                    builder.Append((char)(seed ^ data[offset + length - i] ^ key[(i + offset + 17) % key.Length]));

                text = builder.ToString();
                cache[slot] = text;
                return text;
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
                // The key XOR check, minus 19, selects the text. A result of 19 returns Message,
                // 20 returns StackTrace, and anything else returns null.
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
                return Graphics.FromImage(image);
            }

            internal static void SaveImage<T0, T1>(T0 image, T1 path, char key, int check)
                where T0 : Image
                where T1 : class
            {
                // The path must be a string. The format comes from GDI+, which defaults to PNG
                // when Save gets no encoder.
                image.Save(path as string);
            }

            internal static IntPtr GetBitmapHandle(FIBITMAP dib, IntPtr hdc, bool unload, char key, int check)
            {
                // When unload is true, FreeImage releases the dib after creating the handle, so
                // the caller must not use it again.
                return FreeImage.GetHbitmap(dib, hdc, unload);
            }
        }
    }
}
