/*
 * Wraps single iTextSharp, System.Drawing, file-system and reflection calls as static helpers for
 * PDF building and stamping code, and each helper forwards its arguments to one library member.
 * Generic parameters constrained only to class are cast through object to string, so callers must
 * pass a string or null, or the cast throws InvalidCastException. Some helpers choose between two
 * to four library members from the XOR of their two trailing key arguments minus a fixed offset.
 * When no case matches, they return a fallback value or do nothing. The nested DocumentState class
 * and ConversionContext struct group the writer, content layer, image, font, page and position
 * values a conversion carries between calls.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;

internal sealed class DocumentHelper
{
    /// <summary>
    /// GetVersionInfo reads the version resource of the file at this path and throws
    /// FileNotFoundException when the file does not exist.
    /// </summary>
    internal static FileVersionInfo GetFileVersion<T0>(T0 path, short keyA, int keyB) where T0 : class
    {
        return FileVersionInfo.GetVersionInfo((string)(object)path);
    }

    internal static int GetAnsiCodePage<T0>(T0 textInfo, short keyA, int keyB) where T0 : TextInfo
    {
        return textInfo.ANSICodePage;
    }

    /// <summary>
    /// Encoding.GetEncoding throws when the runtime has no encoding for the given code page number.
    /// </summary>
    internal static Encoding GetEncodingByCodePage(int codePage, short keyA, short keyB)
    {
        return Encoding.GetEncoding(codePage);
    }

    /// <summary>
    /// Name and encoding are cast to string. The embedded flag decides whether the font program is
    /// written into the output PDF.
    /// </summary>
    internal static BaseFont CreateBaseFont<T0, T1>(T0 name, T1 encoding, bool embedded, int keyA, int keyB) where T0 : class where T1 : class
    {
        return BaseFont.CreateFont((string)(object)name, (string)(object)encoding, embedded);
    }

    /// <summary>
    /// string.Concat on an object array turns null elements into empty text and joins the rest with
    /// ToString and no separator, so {"a", null, 3} gives "a3".
    /// </summary>
    internal static string JoinValues(object[] values, int keyA, int keyB)
    {
        return string.Concat(values);
    }

    internal static bool AddNewPage<T0>(T0 document, short keyA, short keyB) where T0 : Document
    {
        return document.NewPage();
    }

    internal static Image LoadImageFromBytes(byte[] data, short keyA, char keyB)
    {
        return Image.GetInstance(data);
    }

    internal static System.Drawing.Bitmap BitmapFromHandle(IntPtr handle, short keyA, short keyB)
    {
        return System.Drawing.Image.FromHbitmap(handle) as System.Drawing.Bitmap;
    }

    /// <summary>
    /// The selector is (keyA ^ keyB) - 1. For example, keyA 0 with keyB 1 gives 0 and returns DpiX,
    /// and keyA 0 with keyB 2 gives 1 and returns DpiY. Any other pair returns the constant 6,
    /// which is not read from the image.
    /// </summary>
    internal static int GetImageDpi<T0>(T0 image, short keyA, char keyB) where T0 : Image
    {
        switch ((keyA ^ keyB) - 1)
        {
            case 0:
                return image.DpiX;
            case 1:
                return image.DpiY;
            default:
                return 6;
        }
    }

    /// <summary>
    /// MoveText offsets from the start of the current text line, so it only has effect inside a
    /// BeginText/EndText block.
    /// </summary>
    internal static void MoveTextPosition<T0>(T0 content, float x, float y, int keyA, short keyB) where T0 : PdfContentByte
    {
        content.MoveText(x, y);
    }

    internal static Image LoadImageFromFile<T0>(T0 path, char keyA, int keyB) where T0 : class
    {
        return Image.GetInstance((string)(object)path);
    }

    internal static void SetImageDpi<T0>(T0 image, int dpiX, int dpiY, char keyA, char keyB) where T0 : Image
    {
        image.SetDpi(dpiX, dpiY);
    }

    internal static char GetPdfVersionChar<T0>(T0 reader, int keyA, short keyB) where T0 : PdfReader
    {
        return reader.PdfVersion;
    }

    internal static Image CloneImage<T0>(T0 image, char keyA, char keyB) where T0 : Image
    {
        return Image.GetInstance(image);
    }

    /// <summary>
    /// Page pageImported of the reader takes the place of page pageReplaced in the stamper output.
    /// Both page numbers are 1-based.
    /// </summary>
    internal static void ReplacePageFromReader<T0, T1>(T0 stamper, T1 reader, int pageImported, int pageReplaced, int keyA, short keyB) where T0 : PdfStamper where T1 : PdfReader
    {
        stamper.ReplacePage(reader, pageImported, pageReplaced);
    }

    internal sealed class DocumentOps
    {
        internal static bool AddDocumentHeader<T0, T1, T2>(T1 document, T0 name, T2 content, char keyA, char keyB) where T0 : class where T1 : Document where T2 : class
        {
            return document.AddHeader((string)(object)name, (string)(object)content);
        }

        internal static TextInfo GetTextInfo<T0>(T0 culture, short keyA, int keyB) where T0 : CultureInfo
        {
            return culture.TextInfo;
        }

        internal static void FlushWriter<T0>(T0 writer, char keyA, char keyB) where T0 : DocWriter
        {
            writer.Flush();
        }

        /// <summary>
        /// String == compares text by ordinal value rather than by reference, so two equal strings
        /// from different sources match and two nulls count as equal.
        /// </summary>
        internal static bool AreStringsEqual<T0, T1>(T0 first, T1 second, int keyA, int keyB) where T0 : class where T1 : class
        {
            return (string)(object)first == (string)(object)second;
        }

        /// <summary>
        /// GetBuffer returns the whole backing array, which can be longer than the stream's Length.
        /// A caller that wants only the written bytes must cut the array at Length. It throws
        /// UnauthorizedAccessException for a stream built over a non-exposable buffer.
        /// </summary>
        internal static byte[] GetStreamBytes<T0>(T0 stream, char keyA, short keyB) where T0 : MemoryStream
        {
            return stream.GetBuffer();
        }

        internal static void CreateImageMask<T0>(T0 image, int keyA, int keyB) where T0 : Image
        {
            image.MakeMask();
        }

        /// <summary>
        /// The selector is (keyB ^ keyA) - 115. For example, keyA 0 with keyB 115 returns Width and
        /// keyA 0 with keyB 116 returns Height. Any other pair returns 1 instead of a pixel size.
        /// </summary>
        internal static int GetPixelDimension<T0>(T0 image, char keyA, int keyB) where T0 : System.Drawing.Image
        {
            switch ((keyB ^ keyA) - 115)
            {
                case 0:
                    return image.Width;
                case 1:
                    return image.Height;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// An XOR of 33 gives the layer drawn over the page content, and 34 gives the layer drawn
        /// beneath it. Any other value returns null, so callers must check the result before
        /// drawing.
        /// </summary>
        internal static PdfContentByte GetDirectContent<T0>(T0 writer, char keyA, char keyB) where T0 : PdfWriter
        {
            switch ((keyB ^ keyA) - 33)
            {
                case 0:
                    return writer.DirectContent;
                case 1:
                    return writer.DirectContentUnder;
                default:
                    return null;
            }
        }

        /// <summary>
        /// PDF defines render modes 0 to 7, and mode 3 paints text with neither fill nor stroke,
        /// which keeps it selectable but invisible.
        /// </summary>
        internal static void SetTextRenderMode<T0>(T0 content, int mode, int keyA, int keyB) where T0 : PdfContentByte
        {
            content.SetTextRenderingMode(mode);
        }

        /// <summary>
        /// The font and size stay in effect for later text operators until changed, and setting
        /// them needs an open text block.
        /// </summary>
        internal static void ApplyFont<T0, T1>(T1 content, T0 font, float size, char keyA, short keyB) where T0 : BaseFont where T1 : PdfContentByte
        {
            content.SetFontAndSize(font, size);
        }

        /// <summary>
        /// IndexOf(string) compares using the current culture and returns -1 when value is absent.
        /// It returns 0 when value is empty.
        /// </summary>
        internal static int FindSubstringIndex<T0, T1>(T1 text, T0 value, short keyA, char keyB) where T0 : class where T1 : class
        {
            return ((string)(object)text).IndexOf((string)(object)value);
        }

        /// <summary>
        /// The ranges string uses iText page-range syntax such as "1-3,5", and after this call the
        /// reader exposes and numbers only the selected pages.
        /// </summary>
        internal static void SelectReaderPages<T0, T1>(T0 reader, T1 ranges, char keyA, int keyB) where T0 : PdfReader where T1 : class
        {
            reader.SelectPages((string)(object)ranges);
        }

        internal static System.util.INullValueDictionary<string, string> GetDocumentInfo<T0>(T0 reader, int keyA, char keyB) where T0 : PdfReader
        {
            return reader.Info;
        }

        internal static PdfWriter GetStamperWriter<T0>(T0 stamper, char keyA, char keyB) where T0 : PdfStamper
        {
            return stamper.Writer;
        }

        internal static PdfReader GetStamperReader<T0>(T0 stamper, char keyA, int keyB) where T0 : PdfStamper
        {
            return stamper.Reader;
        }

        internal static string GetExceptionStackTrace<T0>(T0 exception, int keyA, short keyB) where T0 : Exception
        {
            return exception.StackTrace;
        }

        /// <summary>
        /// Holds one page's image, writer, content layer, font, page index, X/Y offsets, title and
        /// OCR language so they can be passed between steps as one object.
        /// </summary>
        internal sealed class DocumentState
        {
            internal Image PageImage;
            internal PdfWriter OutputWriter;
            internal PdfContentByte ContentLayer;
            internal System.Drawing.Font TextFont;
            internal int PageIndex;
            internal float OffsetX;
            internal float OffsetY;
            internal bool IsEnabled;
            internal string Title;
            internal int Index;
            internal Welsavex.OCR.Definitions.Enums.LanguageEnum Language;

            internal DocumentState()
            {
            }
        }
    }

    internal sealed class PdfOps
    {
        internal static Assembly LoadExecutingAssembly(char keyA, char keyB)
        {
            return Assembly.GetExecutingAssembly();
        }

        /// <summary>
        /// An XOR of 91 prints the path to the console, and 92 deletes the file. File.Delete does
        /// not throw when the file is already gone. Any other value does nothing.
        /// </summary>
        internal static void DeleteFileOrLog<T0>(T0 path, char keyA, int keyB) where T0 : class
        {
            switch ((keyB ^ keyA) - 91)
            {
                case 0:
                    Console.WriteLine((string)(object)path);
                    break;
                case 1:
                    File.Delete((string)(object)path);
                    break;
            }
        }

        /// <summary>
        /// An XOR of 40 to 43 selects, in order, the directory, the file name without extension,
        /// the extension with its dot, or the whole path lowercased with the current culture. Any
        /// other value returns null.
        /// </summary>
        internal static string GetPathPart<T0>(T0 path, int keyA, int keyB) where T0 : class
        {
            switch ((keyB ^ keyA) - 40)
            {
                case 0:
                    return Path.GetDirectoryName((string)(object)path);
                case 1:
                    return Path.GetFileNameWithoutExtension((string)(object)path);
                case 2:
                    return Path.GetExtension((string)(object)path);
                case 3:
                    return ((string)(object)path).ToLower();
                default:
                    return null;
            }
        }

        internal static void DisposeLibrary<T0>(T0 library, int keyA, short keyB) where T0 : Welsavex.Utilities.UnmanagedLibrary
        {
            library.Dispose();
        }

        internal static void CloseDocument<T0>(T0 document, int keyA, short keyB) where T0 : Document
        {
            document.Close();
        }

        /// <summary>
        /// Setting PageEmpty to false makes the next NewPage emit a page even when nothing was
        /// drawn on the current one.
        /// </summary>
        internal static void SetPageEmpty<T0>(T0 writer, bool empty, short keyA, short keyB) where T0 : PdfWriter
        {
            writer.PageEmpty = empty;
        }

        internal static void CloseStream<T0>(T0 stream, char keyA, char keyB) where T0 : Stream
        {
            stream.Close();
        }

        /// <summary>
        /// An XOR of 6 places the lower-left corner at (first, second) in points. An XOR of 7
        /// scales the image to fit within a width of first and a height of second, keeping its
        /// aspect ratio. Any other value leaves the image unchanged.
        /// </summary>
        internal static void PositionImage<T0>(T0 image, float first, float second, short keyA, short keyB) where T0 : Image
        {
            switch ((keyA ^ keyB) - 6)
            {
                case 0:
                    image.SetAbsolutePosition(first, second);
                    break;
                case 1:
                    image.ScaleToFit(first, second);
                    break;
            }
        }

        /// <summary>
        /// The new size applies from the next page that is started, not to the page already open.
        /// </summary>
        internal static bool ApplyPageSize<T0, T1>(T0 document, T1 pageSize, short keyA, int keyB) where T0 : Document where T1 : Rectangle
        {
            return document.SetPageSize(pageSize);
        }

        internal static string GetLineText<T0>(T0 line, int keyA, int keyB) where T0 : Welsavex.OCR.Definitions.LineData
        {
            return line.Line;
        }

        /// <summary>
        /// boxName must be a string naming a page box such as "crop" or "media", and pageNumber is
        /// 1-based.
        /// </summary>
        internal static Rectangle GetPageBox<T0, T1>(T1 reader, int pageNumber, T0 boxName, short keyA, char keyB) where T0 : class where T1 : PdfReader
        {
            return reader.GetBoxSize(pageNumber, (string)(object)boxName);
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime reorder these fields, so the struct cannot be passed to
        /// unmanaged code by layout.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct ConversionContext
        {
            internal int PageNumber;
            internal float ScaleFactor;
            internal Font TitleFont;
            internal System.Drawing.Graphics Canvas;
            internal System.Drawing.Bitmap Snapshot;
            internal int Index;
            internal PdfStamper Stamper;
            internal int Offset;
            internal string Label;
            internal int Width;
            internal FileStream OutputFile;
        }
    }
}
