/*
 * Defines a four-value enumeration, numbered implicitly from zero in declaration order.
 */
namespace Welsavex.OCR.Definitions
{
    public enum ExtractEngineEnum
    {
        /// <summary>
        /// As zero, this is any unassigned field's default.
        /// </summary>
        IText,
        Pdf4Net,
        DynamicPdf,
        ByteScout
    }
}
