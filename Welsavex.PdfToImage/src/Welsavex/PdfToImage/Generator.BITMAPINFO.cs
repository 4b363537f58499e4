/*
 * Holds a header plus a 256-entry color table, laid out in field order like the Windows BITMAPINFO
 * block, so the marshaler can pass both to native code as one memory block.
 */
using System.Runtime.InteropServices;

namespace Welsavex.PdfToImage
{
    public partial class Generator
    {
        public struct BITMAPINFO
        {
            public uint biSize;
            public int biWidth;
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            public uint biCompression;
            public uint biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
            /// <summary>
            /// The marshaler places 256 uint entries inline after the header, one for each palette
            /// index of an 8-bit image, since 2^8 = 256.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public uint[] cols;
        }
    }
}
