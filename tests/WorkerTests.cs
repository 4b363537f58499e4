using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Welsavex.OCR.Definitions.Enums;
using Welsavex.Ocr.OcrEngine;
using Xunit;

namespace Welsavex.Tests
{
  // The worker (Welsavex.OCR.Processor.exe) cannot open its pipe client (the server name is a
  // hidden string), so these drive its pre-processing, blank check and licence check directly.
  public class WorkerTests : IDisposable
  {
    private static readonly Assembly Processor = Assembly.Load("Welsavex.OCR.Processor");
    private static readonly Type Worker = Processor.GetType("Welsavex.OCR.Processor.OcrProcess");
    private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "worker_" + Guid.NewGuid().ToString("N"))).FullName;

    public void Dispose()
    {
      Directory.Delete(_dir, true);
    }

    private static object Call(Type type, string method, params object[] args)
    {
      return type.GetMethod(method, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, args);
    }

    private static void Set(string field, object value)
    {
      Worker.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
    }

    // A 2-page TIFF: page 1 blank, page 2 typed text (white on black when negative; ImageMagick
    // joins the pages, as Mono's encoders write one page only); then the worker pre-processes the
    // page asked for.
    private string PreProcessPage(int page, bool negative = false)
    {
      string tiff = Path.Combine(_dir, "source.tif");
      for (int i = 1; i <= 2; i++)
      {
        using (var bitmap = new Bitmap(1200, 600))
        using (var canvas = Graphics.FromImage(bitmap))
        using (var font = new Font(FontFamily.GenericSansSerif, 40, GraphicsUnit.Pixel))
        {
          canvas.Clear(negative ? Color.Black : Color.White);
          if (i == 2)
            canvas.DrawString("The quick brown fox jumps over the lazy dog.", font, negative ? Brushes.White : Brushes.Black, 80, 200);
          bitmap.Save(Path.Combine(_dir, i + ".png"), ImageFormat.Png);
        }
      }
      Process.Start("convert", _dir + "/1.png " + _dir + "/2.png " + tiff).WaitForExit();
      string bmp = Path.Combine(_dir, "1_" + page + ".bmp");
      Set("_resourceFolder", Path.GetDirectoryName(Processor.Location) + Path.DirectorySeparatorChar);
      Set("_ocrEngine", new EngineWrapper());
      Set("_sourceTiff", tiff);
      Set("_tiffPage", page);
      Set("_imageForOcr", bmp);
      Assert.True((bool)Call(Worker, "PreProcessTiffPage"));
      return bmp;
    }

    [Fact]
    public void PreProcessingWritesPageTwoForOcrAndForThePdf()
    {
      string bmp = PreProcessPage(2);
      Assert.True(new FileInfo(bmp).Length > 0);
      Assert.True(new FileInfo(Path.ChangeExtension(bmp, ".jpg")).Length > 0);
    }

    [Fact]
    public void RefusedSettingsFallBackToDefaults()
    {
      Set("_morph", "no such sequence");
      try
      {
        Assert.True(new FileInfo(PreProcessPage(2)).Length > 0);
      }
      finally
      {
        Set("_morph", "");
      }
    }

    [Fact]
    public void BlankPageIsBelowTheBlanksThreshold()
    {
      Call(Worker, "ParseCommandLine", (object)new[] { "/blanks=100" });
      string blank = PreProcessPage(1);
      Assert.True((int)Call(Worker, "leptonicaCountPixelsOn", blank) < (int)Call(Worker, "get_BlankPageThreshold"));
      Assert.True((int)Call(Worker, "leptonicaCountPixelsOn", PreProcessPage(2)) >= 100);
    }

    // RTF output asks the pre-processing program for output type 8; under a culture with a decimal
    // comma its fractional settings still reach it (a negative page is past the black pixel limit
    // and comes out inverted: black text on white).
    [Fact]
    public void RtfOutputAndDecimalCommaReachThePreProcessingProgram()
    {
      CultureInfo culture = Thread.CurrentThread.CurrentCulture;
      Call(Worker, "ParseCommandLine", (object)new[] { "/rtf" });
      Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
      try
      {
        string bmp = PreProcessPage(2, true);
        Assert.EndsWith(" 8", (string)Call(Worker, "GetPreprocessingCommand", Path.ChangeExtension(bmp, ".jpg"), false, false));
        Assert.True((int)Call(Worker, "leptonicaCountPixelsOn", bmp) < 1200 * 600 / 10);
      }
      finally
      {
        Thread.CurrentThread.CurrentCulture = culture;
        Set("_outputFormats", new List<OutputFormatEnum>());
      }
    }

    [Fact]
    public void KeyWithoutItsHashRunsAsTrial()
    {
      string key = Convert.ToBase64String(Encoding.UTF8.GetBytes("LicenseKey=ABC;ComputerId=PC;GeneratedTicks=1;LicenseDetails=00-11-22"));
      object license = Call(Processor.GetType("Welsavex.OCR.Processor.License"), "CreateKeyFromString", key);
      Assert.True((bool)license.GetType().GetProperty("IsTrial").GetValue(license));
    }
  }
}
