/*
 * Forwards single calls into FreeImage, System.Drawing, iTextSharp, System.IO and
 * System.Diagnostics through static generic helpers, each returning the library member's result
 * unchanged. The helpers keep no state and need no call order among themselves, so ordering such
 * as seeking before reading is left to callers. Each generic constraint limits a helper to the
 * library type whose member it calls.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;

using System.Drawing;
using System.Drawing.Imaging;

// iText
using iTextSharp.text.pdf;

using FreeImageAPI;
using Welsavex.OCR.Definitions.Interfaces;
using Welsavex.OCR.Definitions;

namespace Welsavex.PdfToImage
{
    public partial class Generator: IDisposable, IPdfToImage
    {
        internal sealed partial class BitmapUtilities
        {
            internal static Bitmap ToBitmap(FIBITMAP dib, int keyA, short keyB)
            {
                // Builds a GDI+ Bitmap from the FreeImage handle; nothing here unloads the dib, so
                // freeing it stays with the caller.
                return FreeImage.GetBitmap(dib);
            }

            internal static PixelFormat GetPixelFormat<T0>(T0 image, int keyA, int keyB) where T0 : Image
            {
                return image.PixelFormat;
            }

            internal static ArrayList ParseArrayList<T0, T1>(T0 parser, T1 list, char keyA, char keyB)
                where T0 : PdfContentParser
                where T1 : ArrayList
            {
                // The result is cast with as, so a parse result that is not an ArrayList comes
                // back as null rather than throwing.
                return parser.Parse((System.Collections.Generic.IList<PdfObject>)list) as ArrayList;
            }

            internal static int CountItems<T0>(T0 list, int keyA, short keyB) where T0 : ArrayList
            {
                return list.Count;
            }

            internal static void SeekReader<T0>(T0 file, int position, char keyA, int keyB) where T0 : RandomAccessFileOrArray
            {
                file.Seek(position);
            }

            internal static float ParseSingle<T0, T1>(T0 value, T1 provider, char keyA, char keyB)
                where T0 : class
                where T1 : IFormatProvider
            {
                // The cast through object throws InvalidCastException unless value is a string;
                // provider decides the decimal separator, so "1.5" with the invariant culture
                // gives 1.5f.
                return Convert.ToSingle((string)(object)value, provider);
            }

            internal static string JoinValues(object[] values, char keyA, int keyB)
            {
                // Null elements become empty strings, so {"a", 1, null} yields "a1".
                return string.Concat(values);
            }

            internal static PdfNumber GetNumberEntry<T0, T1>(T1 dictionary, T0 key, int keyA, int keyB)
                where T0 : PdfName
                where T1 : PdfDictionary
            {
                // Returns null when the key is missing or its value is not a number.
                return dictionary.GetAsNumber(key);
            }

            internal static PdfArray GetArrayEntry<T0, T1>(T1 dictionary, T0 key, char keyA, int keyB)
                where T0 : PdfName
                where T1 : PdfDictionary
            {
                return dictionary.GetAsArray(key);
            }

            internal static PdfObject ReadPdfObject<T0>(T0 reader, int index, short keyA, int keyB) where T0 : PdfReader
            {
                return reader.GetPdfObject(index);
            }

            internal static void SeekStream<T0>(T0 stream, long position, char keyA, short keyB) where T0 : Stream
            {
                // Throws NotSupportedException on streams that cannot seek.
                stream.Position = position;
            }

            internal static FIBITMAP LoadBitmapFile<T0>(T0 fileName, FREE_IMAGE_LOAD_FLAGS flags, int keyA, int keyB) where T0 : class
            {
                return FreeImage.LoadEx((string)(object)fileName, flags);
            }

            internal static Array ToTypedArray<T0, T1>(T1 list, T0 elementType, short keyA, short keyB)
                where T0 : Type
                where T1 : ArrayList
            {
                // Throws InvalidCastException if any element cannot be stored in an array of
                // elementType.
                return list.ToArray(elementType);
            }

            internal static bool StartProcess<T0>(T0 process, int keyA, short keyB) where T0 : Process
            {
                // False means no new process resource was started.
                return process.Start();
            }

            internal static string ReadTextLine<T0>(T0 reader, short keyA, char keyB) where T0 : TextReader
            {
                // Returns null once the reader is at end of input.
                return reader.ReadLine();
            }
        }
    }
}
