/*
 * Declares the document information fields, such as title, author, keywords and dates, all exposed
 * as read-write strings.
 */
namespace Welsavex.Pdf.Metadata
{
    public interface IInfo
    {
        string Title { get; set; }
        string Author { get; set; }
        string Subject { get; set; }
        string Keywords { get; set; }
        string Creator { get; set; }
        string Producer { get; set; }
        string CreationDate { get; set; }
        string ModDate { get; set; }
        string Trapped { get; set; }
    }
}
