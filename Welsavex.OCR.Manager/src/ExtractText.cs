/*
 * Declares a class holding one static character array, visible assembly-wide.
 */
using System.Drawing.Imaging;

using Welsavex.OCR.Definitions;
using Welsavex.OCR.PdfHandler;
using Welsavex.Shared.Settings;

namespace Welsavex.OCR.Manager
{
    public class ExtractText
    {
        /// <summary>
        /// Starts as null until something assigns it.
        /// </summary>
        internal static char[] X;
    }
}
