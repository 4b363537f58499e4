using System.Xml;

namespace Welsavex.Pdf.Metadata
{
    /// <summary>
    /// Wrapper to XmlDocument object used to get access to PDF files XMP data
    /// please review the Microsoft documentation for the XmlDocument class 
    /// which is found in the system.xml library.
    /// </summary>
    public class Xmp : XmlDocument
    {
    }
}
