/*
 * Declares an options type with no members, so instances carry no state.
 */
using iTextSharp.text.pdf;

namespace Welsavex.Pdf
{
    public class Options
    {
    }
}
