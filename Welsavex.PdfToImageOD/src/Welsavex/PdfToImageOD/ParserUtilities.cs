using System;

namespace Welsavex.PdfToImageOD
{
    /// <summary>
    /// Small helpers for the values the parser reads.
    /// </summary>
    public static class ParserUtilities
    {
        public static int Max(int a, int b)
        {
            return Math.Max(a, b);
        }

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }
    }
}
