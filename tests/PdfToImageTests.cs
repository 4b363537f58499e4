using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using iTextSharp.text.pdf;
using Xunit;

namespace Welsavex.Tests
{
  public class PdfToImageTests : IDisposable
  {
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "pdftoimage_" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
      Directory.Delete(_dir, true);
    }

    // Three 2-inch pages, each holding a 600 x 600 JPEG (300 dpi): the first nothing else, the
    // second visible text, the third invisible text (render mode 3), as a searchable PDF has it.
    private string MakePdf()
    {
      Directory.CreateDirectory(_dir);
      string pdf = Path.Combine(_dir, "in.pdf");
      byte[] jpeg;
      using (var bitmap = new Bitmap(600, 600))
      using (var canvas = Graphics.FromImage(bitmap))
      using (var stream = new MemoryStream())
      {
        canvas.Clear(Color.White);
        canvas.FillRectangle(Brushes.Black, 100, 100, 200, 50);
        bitmap.Save(stream, ImageFormat.Jpeg);
        jpeg = stream.ToArray();
      }
      var document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(144, 144));
      using (var file = new FileStream(pdf, FileMode.Create))
      {
        PdfWriter writer = PdfWriter.GetInstance(document, file);
        // Parser reads the crop box, which iTextSharp writes only when asked.
        writer.CropBoxSize = new iTextSharp.text.Rectangle(144, 144);
        document.Open();
        BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false);
        for (int page = 1; page <= 3; page++)
        {
          if (page > 1)
            document.NewPage();
          iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(jpeg);
          image.ScaleAbsolute(144, 144);
          image.SetAbsolutePosition(0, 0);
          document.Add(image);
          if (page == 1)
            continue;
          PdfContentByte content = writer.DirectContent;
          content.BeginText();
          content.SetFontAndSize(font, 12);
          content.SetTextRenderingMode(page == 3 ? PdfContentByte.TEXT_RENDER_MODE_INVISIBLE : PdfContentByte.TEXT_RENDER_MODE_FILL);
          content.ShowTextAligned(PdfContentByte.ALIGN_LEFT, "Page text", 10, 60, 0);
          content.EndText();
        }
        document.Close();
      }
      return pdf;
    }

    [Fact]
    public void PdfToImageODWritesThePageAtTheResolutionBounds()
    {
      string pdf = MakePdf(), tif = Path.Combine(_dir, "out.tif");
      var generator = new Welsavex.PdfToImageOD.Generator(pdf, 1, 3, 100, 200, false, new PdfReader(pdf));
      generator.TempFolder = _dir;
      Assert.Equal(3, generator.PageCount);
      Assert.True(generator.CreatePageImage(1, tif));
      // The page's 300 dpi image is held to the 200 dpi maximum: 2 inches give 400 pixels.
      using (var image = Image.FromFile(tif))
      {
        Assert.Equal(400, image.Width);
        Assert.Equal(200, (int)Math.Round(image.HorizontalResolution));
      }
    }

    [Fact]
    public void PdfToImageODFindsVisibleAndHiddenText()
    {
      string pdf = MakePdf();
      var generator = new Welsavex.PdfToImageOD.Generator(pdf, 1, 3, 100, 200, false, new PdfReader(pdf));
      generator.TempFolder = _dir;
      for (int page = 1; page <= 3; page++)
        Assert.True(generator.CreatePageImage(page, Path.Combine(_dir, page + ".tif")));
      // (iTextSharp leaves an empty text block on every page, which counts as visible text.)
      Assert.False(generator.ContainsHiddenText(1) || generator.ContainsHiddenText(2));
      Assert.True(generator.ContainsVisibleText(2));
      Assert.True(generator.ContainsHiddenText(3));
    }

    // The page boxes are read under hidden names (ResolveTableString answers null), so the page
    // has no size and CreatePageImage gives up without writing the image.
    [Fact]
    public void PdfToImageCountsPagesAndStopsAtTheHiddenPageBoxes()
    {
      string pdf = MakePdf(), tif = Path.Combine(_dir, "out.tif");
      using (var generator = new Welsavex.PdfToImage.Generator(pdf))
      {
        generator.TempFolder = _dir;
        Assert.Equal(3, generator.PageCount);
        Assert.False(generator.CreatePageImage(1, tif));
        Assert.False(File.Exists(tif));
      }
    }
  }
}
