/*
 * Turns a packed bit array into a 1-bit-per-pixel GDI+ bitmap and saves it as a BMP in TempFolder.
 * RenderBitmap asks ComputeRowPadding how many padding bits follow each source row, then walks the
 * pixels row by row, reading each bit most significant first and writing it through SetPixelBit
 * into the locked bitmap buffer. Any exception ends the render with a false result.
 */
using System;
using System.Linq;
using Welsavex.OCR.Definitions.Interfaces;
using iTextSharp.text;
using iTextSharp.text.pdf;
using FreeImageAPI;
using System.Collections;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using System.Drawing;

namespace Welsavex.PdfToImage
{
    public partial class Generator : IPdfToImage, IDisposable
    {
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        private bool RenderBitmap(BitArray bits, int width, int height, bool invert)
        {
            bool returnvalue = false;

            int y = 0;
            int x = 0;
            int _tcount = 0;
            // A result of -1 means the array holds fewer than width*height bits, so nothing is
            // drawn.
            int offset = ComputeRowPadding(bits.Count, width, height);

            if (offset == -1)
                return false;

            try
            {
                using (Bitmap b = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format1bppIndexed))
                {
                    BitmapData bmd = b.LockBits(new System.Drawing.Rectangle(0, 0, b.Width, b.Height),
                                            ImageLockMode.WriteOnly, b.PixelFormat);

                    do
                    {
                        bool b2 = false;
                        // Bits are read most significant bit first within each source byte, so
                        // source bit _tcount maps to bit 7 - _tcount%8 of its byte, also when
                        // tightly packed rows start mid-byte.
                        int p1 = 7 - (_tcount % 8);
                        // Start index of the source byte holding bit _tcount; for example, _tcount
                        // 13 gives p2 8 and p1 2, reading bits[10].
                        int p2 = (_tcount / 8) * 8;

                        b2 = bits[p2 + p1];

                        if (invert)
                            b2 = !b2;

                        SetPixelBit(x, y, bmd, b2);

                        _tcount++;
                        x++;

                        if (x == width)
                        {
                            x = 0;
                            y++;
                            // Skips the padding bits that close each source row, so the next row
                            // starts at its first pixel bit.
                            _tcount += offset;
                        }
                    }
                    while (y < height);

                    // The buffer must be unlocked before Save so that the writes done through
                    // Scan0 reach the saved image.
                    b.UnlockBits(bmd);
                    b.Save(TempFolder + "\\aq_" + 1.ToString("000000") + ".bmp");

                    returnvalue = true;
                }
            }
            catch (Exception e)
            {
                // Bit 256 of DebugFlags works as the diagnostics switch. Without it, failures only
                // return false.
                if ((renderOptions.DebugFlags & 256) > 0)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }

            return returnvalue;
        }

        /// <summary>
        /// Prefers rows padded by 8 - width%8 bits; for example, width 10 and height 2 give 6,
        /// which needs 32 bits. With only 20 to 31 bits the rows are taken as tightly packed (0),
        /// and with fewer the result is -1.
        /// </summary>
        private int ComputeRowPadding(int bitCount, int width, int height)
        {
            int offset = 8 - (width % 8);

            bool b = (offset + width) * height <= bitCount;
            if (!b)
            {
                b = width * height <= bitCount;
                if (b)
                    offset = 0;
                else
                    offset = -1;
            }

            return offset;
        }

        private unsafe void SetPixelBit(int x, int y, BitmapData bmd, bool b)
        {
            try
            {
                byte* ptr = (byte*)bmd.Scan0;
                // Each row begins at y*Stride, and eight pixels share a byte; x 10 gives byte 1
                // and mask 0x80>>2 = 0x20.
                int offset = y * bmd.Stride + (x >> 3);
                byte p = (byte)(0x80 >> (x & 0x7));

                if (b)
                    ptr[offset] = (byte)(ptr[offset] | p);
                else
                    ptr[offset] = (byte)(ptr[offset] & (p ^ 0xff));
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
