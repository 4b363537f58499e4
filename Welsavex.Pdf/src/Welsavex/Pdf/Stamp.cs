/*
 * Declares a stamp type with no members, so instances hold no data.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Welsavex.Pdf
{
    public class Stamp
    {
    }
}
