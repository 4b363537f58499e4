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

    // A 600 x 600 JPEG: a black bar on white.
    internal static byte[] Jpeg()
    {
      using (var bitmap = new Bitmap(600, 600))
      using (var canvas = Graphics.FromImage(bitmap))
      using (var stream = new MemoryStream())
      {
        canvas.Clear(Color.White);
        canvas.FillRectangle(Brushes.Black, 100, 100, 200, 50);
        bitmap.Save(stream, ImageFormat.Jpeg);
        return stream.ToArray();
      }
    }

    // Three 2-inch pages, each holding a 600 x 600 JPEG (300 dpi): the first nothing else, the
    // second visible text, the third invisible text (render mode 3), as a searchable PDF has it.
    // With imageInForm the JPEG is drawn through a form, over a small 8-bit gray image.
    private string MakePdf(bool cropBox = true, bool imageInForm = false)
    {
      Directory.CreateDirectory(_dir);
      string pdf = Path.Combine(_dir, "in.pdf");
      byte[] jpeg = Jpeg();
      var document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(144, 144));
      using (var file = new FileStream(pdf, FileMode.Create))
      {
        PdfWriter writer = PdfWriter.GetInstance(document, file);
        // iTextSharp writes the crop box only when asked.
        if (cropBox)
          writer.CropBoxSize = new iTextSharp.text.Rectangle(144, 144);
        document.Open();
        BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false);
        for (int page = 1; page <= 3; page++)
        {
          if (page > 1)
            document.NewPage();
          iTextSharp.text.Image image = imageInForm ? iTextSharp.text.Image.GetInstance(60, 60, 1, 8, new byte[3600]) : iTextSharp.text.Image.GetInstance(jpeg);
          image.ScaleAbsolute(144, 144);
          image.SetAbsolutePosition(0, 0);
          document.Add(image);
          if (imageInForm)
          {
            PdfTemplate form = writer.DirectContent.CreateTemplate(144, 144);
            form.AddImage(iTextSharp.text.Image.GetInstance(jpeg), 144, 0, 0, 144, 0, 0);
            writer.DirectContent.AddTemplate(form, 0, 0);
          }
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
      // The same when the 300 dpi image is drawn through a form.
      pdf = MakePdf(imageInForm: true);
      generator = new Welsavex.PdfToImageOD.Generator(pdf, 1, 3, 100, 200, false, new PdfReader(pdf));
      generator.TempFolder = _dir;
      Assert.True(generator.CreatePageImage(1, tif));
      using (var image = Image.FromFile(tif))
        Assert.Equal(400, image.Width);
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
      // Removing the hidden text keeps the page's image and renders the page; the temp page file,
      // kept by debug flag 0x40, is closed.
      generator.RemoveExistingText = true;
      generator.DebugOutput = 0x40;
      Assert.True(generator.CreatePageImage(3, Path.Combine(_dir, "stripped.tif")));
      using (new FileStream(Path.Combine(_dir, "3.tmp"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
      string content = System.Text.Encoding.ASCII.GetString(generator.PdfReader.GetPageContent(3));
      Assert.Contains(" Do", content);
      Assert.DoesNotContain("Page text", content);
    }

    [Fact]
    public void PdfToImageODRendersPagesWithTextWithoutACropBoxOrWithoutImages()
    {
      string pdf = MakePdf(), tif = Path.Combine(_dir, "out.tif");
      var generator = new Welsavex.PdfToImageOD.Generator(pdf, 1, 3, 100, 200, true, new PdfReader(pdf));
      generator.TempFolder = _dir;
      Assert.True(generator.CreatePageImage(2, tif));
      pdf = MakePdf(cropBox: false);
      generator = new Welsavex.PdfToImageOD.Generator(pdf, 1, 3, 100, 200, false, new PdfReader(pdf));
      generator.TempFolder = _dir;
      Assert.True(generator.CreatePageImage(2, tif));
      // A page of text only is rendered at 300 dpi: 2 inches give 600 pixels.
      pdf = Path.Combine(_dir, "text.pdf");
      var document = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(144, 144));
      using (var file = new FileStream(pdf, FileMode.Create))
      {
        PdfWriter.GetInstance(document, file);
        document.Open();
        document.Add(new iTextSharp.text.Paragraph("Page text"));
        document.Close();
      }
      generator = new Welsavex.PdfToImageOD.Generator(pdf, 1, 1, 100, 200, false, new PdfReader(pdf));
      generator.TempFolder = _dir;
      Assert.True(generator.CreatePageImage(1, tif));
      using (var image = Image.FromFile(tif))
        Assert.Equal(600, image.Width);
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
