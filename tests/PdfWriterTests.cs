/*
 * Draws words onto pages, converts them with ImageMagick to JPEG or Group 4 TIFF at a chosen
 * resolution, and passes them with per-character boxes to SearchablePdfWriter. The PDF is then
 * read back with pdftotext, pdfinfo and pdfimages to check the text layer, page sizes, creation
 * date, trial mark, image count and stamp position. Each instance works in its own temporary
 * folder, which Create makes and Dispose deletes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using Welsavex.OCR.Definitions;
using Welsavex.OCR.Definitions.Enums;
using Welsavex.OCR.PdfHandler;
using Xunit;

namespace Welsavex.Tests
{
  public class PdfWriterTests : IDisposable
  {
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "pdfwriter_" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
      Directory.Delete(_dir, true);
    }

    // Draws the words on a white page, stores it at the dpi given (ImageMagick writes the
    // resolution, which Mono's encoders leave out) and returns the words' boxes in pixels.
    private Words MakePage(string file, int width, int height, int dpi, params string[] text)
    {
      var words = new Words();
      using (var bitmap = new Bitmap(width, height))
      using (var canvas = Graphics.FromImage(bitmap))
      using (var font = new Font(FontFamily.GenericSansSerif, 40, GraphicsUnit.Pixel))
      {
        canvas.Clear(Color.White);
        int x = 100;
        foreach (string t in text)
        {
          int w = (int)canvas.MeasureString(t, font).Width;
          canvas.DrawString(t, font, Brushes.Black, x, 200);
          var word = new WordData();
          // Each character gets an equal share of the measured word width. Every edge is computed
          // as (i * w) / length, so rounding errors do not add up: a five-letter word 100 pixels
          // wide gives boxes 20 pixels wide. All boxes span y 205 to 245, around the 40-pixel text
          // drawn at 200.
          for (int i = 0; i < t.Length; i++)
            word.Add(new CharacterData(t[i], new BBoxData(x + i * w / t.Length, 205, x + (i + 1) * w / t.Length, 245)));
          words.Add(word);
          x += w + 12;
        }
        bitmap.Save(file + ".png", ImageFormat.Png);
      }
      // The PNG is saved next to the target with .png appended (1.jpg.png), and ImageMagick picks
      // the output format from the target's extension. A .tif target is made 1-bit with Group 4
      // compression.
      Run("convert", file + ".png -units PixelsPerInch -density " + dpi + (file.EndsWith(".tif") ? " -monochrome -compress Group4 " : " ") + file);
      return words;
    }

    private static string Run(string program, string args)
    {
      var start = new ProcessStartInfo(program, args) { RedirectStandardOutput = true, UseShellExecute = false };
      using (var process = Process.Start(start))
      {
        // Standard output is read to the end before waiting, so a child that fills the pipe cannot
        // stall the wait. Standard error is not captured.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
      }
    }

    private SearchablePdfWriter Create(string pdf)
    {
      // _dir is not created when the instance is built, so it must exist before the writer puts
      // its files there.
      Directory.CreateDirectory(_dir);
      var writer = new SearchablePdfWriter();
      writer.CreateDocument(pdf, _dir, true, "not-a-licence", (int)LanguageEnum.English, new DateTime(2020, 1, 2, 3, 4, 5), null);
      return writer;
    }

    [Fact]
    public void ImagePagesCarryTheirWordsAtTheImageSize()
    {
      string pdf = Path.Combine(_dir, "out.pdf");
      using (var writer = Create(pdf))
      {
        writer.AddPage(Path.Combine(_dir, "1.jpg"), MakePage(Path.Combine(_dir, "1.jpg"), 850, 1100, 100, "Alpha", "Bravo", "Charlie"));
        writer.AddPage(Path.Combine(_dir, "2.tif"), MakePage(Path.Combine(_dir, "2.tif"), 1500, 600, 300, "Delta", "Echo"));
        writer.CloseDocument();
      }
      Assert.Matches(@"^Alpha Bravo Charlie\s", Run("pdftotext", "-f 1 -l 1 " + pdf + " -"));
      Assert.Matches(@"^Delta Echo\s", Run("pdftotext", "-f 2 -l 2 " + pdf + " -"));
      string info = Run("pdfinfo", "-isodates -f 1 -l 2 " + pdf);
      Assert.Contains("CreationDate:    2020-01-02T03:04:05", info);
      // Page size is pixels divided by dpi: 850 x 1100 at 100 dpi is 8.5 x 11 inches, or 612 x 792
      // points. 1500 x 600 at 300 dpi is 5 x 2 inches, or 360 x 144 points.
      Assert.Matches(@"Page +1 size: +612 x 792 pts", info);
      Assert.Matches(@"Page +2 size: +360 x 144 pts", info);
      // The licence given is no valid key: each page carries the trial mark.
      Assert.Equal(2, Regex.Matches(Run("pdftotext", pdf + " -"), "Trial").Count);
    }

    [Fact]
    public void ImageOnlyTextOnlyAndStampedPages()
    {
      string pdf = Path.Combine(_dir, "stamp.pdf");
      using (var writer = Create(pdf))
      {
        MakePage(Path.Combine(_dir, "1.jpg"), 720, 720, 72, "Hidden");
        // The page is added without words, so the word drawn into the image never reaches the text
        // layer.
        writer.AddPage(Path.Combine(_dir, "1.jpg"));
        writer.AddStampToPageAsText("Stamp", PagePositionEnum.BottomRight, 12);
        writer.AddPage(MakePage(Path.Combine(_dir, "2.jpg"), 720, 720, 72, "Only", "text"));
        writer.CloseDocument();
      }
      Assert.DoesNotContain("Hidden", Run("pdftotext", pdf + " -"));
      // pdfimages -list prints two header lines and then one line per image. So page 1 holds one
      // image and the text-only page 2 holds none.
      Assert.Equal(3, Run("pdfimages", "-list -f 1 -l 1 " + pdf).Trim().Split('\n').Length);
      Assert.Equal(2, Run("pdfimages", "-list -f 2 -l 2 " + pdf).Trim().Split('\n').Length);
      Assert.Matches(@"^Only text\s", Run("pdftotext", "-f 2 -l 2 " + pdf + " -"));
      Match stamp = Regex.Match(Run("pdftotext", "-bbox -f 1 -l 1 " + pdf + " -"), "xMin=\"([0-9.]+)\" yMin=\"([0-9.]+)\" xMax=\"([0-9.]+)\" yMax=\"([0-9.]+)\">Stamp<");
      Assert.True(stamp.Success);
      // pdftotext -bbox measures y from the top, so maxima between 680 and 720 on the 720-point
      // page put the stamp in the bottom right corner.
      Assert.InRange(double.Parse(stamp.Groups[3].Value), 680, 720);
      Assert.InRange(double.Parse(stamp.Groups[4].Value), 680, 720);
    }
  }
}
