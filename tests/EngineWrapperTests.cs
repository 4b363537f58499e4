/*
 * Runs the OCR engine through EngineWrapper on a page drawn by the test, checking text and hOCR
 * output, the rotation found for an upside-down page, and the hOCR parser's constructor. Each
 * engine test sets TempFolder before Initialize, adds its output files, recognises one page and
 * releases the engine before reading the output.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Welsavex.Ocr.OcrEngine;
using Welsavex.OCR.Definitions.Enums;
using Xunit;

namespace Welsavex.Tests
{
  public class EngineWrapperTests
  {
    /// <summary>
    /// Draws three lines of common English words, black on white, so matched words should outnumber
    /// mismatched ones. With upsideDown set, the bitmap is turned 180 degrees before it is saved as
    /// 1_1.bmp.
    /// </summary>
    private static string MakePage(string dir, bool upsideDown)
    {
      string path = Path.Combine(dir, "1_1.bmp");
      using (var bitmap = new Bitmap(2400, 1000))
      {
        // At 300 dpi, 2400 by 1000 pixels makes an 8 by about 3.3 inch page carrying 40-pixel
        // text.
        bitmap.SetResolution(300, 300);
        using (var g = Graphics.FromImage(bitmap))
        using (var font = new Font("DejaVu Serif", 40, GraphicsUnit.Pixel))
        {
          g.Clear(Color.White);
          g.DrawString("The quick brown foxes jumped over the lazy sleeping dogs.\n" +
            "Several people walked along the river during the summer evening.\n" +
            "Every morning the farmer counted seventeen sheep near the bridge.",
            font, Brushes.Black, new PointF(100, 100));
        }
        if (upsideDown)
          bitmap.RotateFlip(RotateFlipType.Rotate180FlipNone);
        bitmap.Save(path, ImageFormat.Bmp);
      }
      return path;
    }

    [Fact]
    public void OcrImageFileWritesTextAndHocr()
    {
      string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ew_" + Guid.NewGuid().ToString("N"))).FullName;
      var engine = new EngineWrapper();
      engine.TempFolder = dir;
      engine.Initialize();
      engine.AddOutputFileFormatAndName(OutputFormatEnum.ToText, Path.Combine(dir, "1_1.txt"));
      engine.AddOutputFileFormatAndName(OutputFormatEnum.ToHocr, Path.Combine(dir, "1_1.hocr"));
      engine.OcrImageFile(MakePage(dir, false));
      engine.ReleaseOcrEngine();
      string text = File.ReadAllText(Path.Combine(dir, "1_1.txt"));
      Assert.Contains("quick brown foxes", text);
      Assert.Contains("seventeen sheep", text);
      string hocr = File.ReadAllText(Path.Combine(dir, "1_1.hocr"));
      // The hOCR must carry per-character boxes in an ocr_cinfo span.
      Assert.Contains("<span class='ocr_cinfo' title=\"x_bboxes ", hocr);
      Assert.Contains("river", hocr);
      Assert.True(engine.MatchedWords > engine.MismatchedWords);
      Directory.Delete(dir, true);
    }

    [Fact]
    public void AutorotateFindsUpsideDownPage()
    {
      string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ew_" + Guid.NewGuid().ToString("N"))).FullName;
      var engine = new EngineWrapper();
      engine.TempFolder = dir;
      // With Autorotate set to 4, the page drawn at 180 degrees must come back with BestRotation
      // 180 and readable text.
      engine.Autorotate = 4;
      engine.Initialize();
      engine.AddOutputFileFormatAndName(OutputFormatEnum.ToText, Path.Combine(dir, "1_1.txt"));
      engine.OcrImageFile(MakePage(dir, true));
      engine.ReleaseOcrEngine();
      Assert.Equal(180, engine.BestRotation);
      Assert.Contains("quick brown foxes", File.ReadAllText(Path.Combine(dir, "1_1.txt")));
      Directory.Delete(dir, true);
    }

    [Fact]
    public void HocrParserStopsAtHiddenMarkers()
    {
      // PumaHelper.DecodeString hides the parser's markers and entity table: it returns null.
      Assert.Throws<ArgumentNullException>(() => new CuneiformVer1HocrParser());
    }
  }
}
