/*
 * Declares the contract for reaching a document's custom, info and XMP metadata objects.
 */
using Welsavex.Pdf.Metadata;

namespace Welsavex.Pdf
{
    public interface IMetaData
    {
        Pdf.Metadata.Custom Custom { get;set; }
        Pdf.Metadata.Info Info { get; set; }
        Pdf.Metadata.Xmp Xmp { get; set; }
    }
}
