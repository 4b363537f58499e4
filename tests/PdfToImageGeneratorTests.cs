using System;
using System.Drawing;
using System.IO;
using System.Text;
using iTextSharp.text.pdf;
using Xunit;

namespace Welsavex.Tests
{
  public class PdfToImageGeneratorTests : IDisposable
  {
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "pdftoimagegen_" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
      Directory.Delete(_dir, true);
    }

    // A 2-inch page holding one 600 x 600 JPEG, placed through a form when inForm is set.
    private string MakePdf(string name, bool inForm)
    {
      Directory.CreateDirectory(_dir);
      string pdf = Path.Combine(_dir, name);
      byte[] jpeg = PdfToImageTests.Jpeg();
      var document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(144, 144));
      using (var file = new FileStream(pdf, FileMode.Create))
      {
        PdfWriter writer = PdfWriter.GetInstance(document, file);
        document.Open();
        iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(jpeg);
        if (inForm)
        {
          PdfTemplate form = writer.DirectContent.CreateTemplate(144, 144);
          form.AddImage(image, 144, 0, 0, 144, 0, 0);
          writer.DirectContent.AddTemplate(form, 0, 0);
        }
        else
          writer.DirectContent.AddImage(image, 144, 0, 0, 144, 0, 0);
        document.Close();
      }
      return pdf;
    }

    // Rewrites the page's content stream, as another producer would have written it.
    private string Restate(string pdf, string name, string from, string to)
    {
      string output = Path.Combine(_dir, name);
      var reader = new PdfReader(pdf);
      string content = Encoding.ASCII.GetString(reader.GetPageContent(1));
      Assert.Contains(from, content);
      reader.SetPageContent(1, Encoding.ASCII.GetBytes(content.Replace(from, to)));
      using (var file = new FileStream(output, FileMode.Create))
        new PdfStamper(reader, file).Close();
      return output;
    }

    // The page boxes are hidden (see PdfToImageTests), so a page is only written when its one
    // image is saved as it is: here an image painted in a nested graphics state that sets no
    // matrix of its own, and an image placed through a form.
    [Fact]
    public void PdfToImageSavesTheSingleImageOfAPage()
    {
      string nested = Restate(MakePdf("plain.pdf", false), "nested.pdf", "q 144 0 0 144 0 0 cm /img0 Do Q", "q 144 0 0 144 0 0 cm q /img0 Do Q Q");
      string form = MakePdf("form.pdf", true);
      foreach (string pdf in new[] { nested, form })
      {
        string tif = Path.ChangeExtension(pdf, ".tif");
        using (var generator = new Welsavex.PdfToImage.Generator(pdf))
        {
          generator.TempFolder = _dir;
          // A page image that cannot be written is reported as not written.
          Assert.False(generator.CreatePageImage(1, Path.Combine(_dir, "missing", "out.tif")));
          Assert.True(generator.CreatePageImage(1, tif));
        }
        using (var image = Image.FromFile(tif))
          Assert.Equal(600, image.Width);
      }
    }
  }
}
