/*
 * Tests the OCR controller with no worker process by passing worker messages straight to
 * Messaging.DecodeMessage, then checking page status, scores, PageCompleted events and text
 * output. Further tests cover license keys, page counts of TIFF and PDF sources, and a worker that
 * never connects. In the page file names used here, the number before the underscore picks the
 * pre-processing set and the one after it the page. Most tests build a temporary folder and delete
 * it at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Welsavex.OCR.Api;
using Welsavex.OCR.Manager;
using Xunit;
using PageStatus = Welsavex.OCR.Definitions.OcrStatusEnum;

namespace Welsavex.Tests
{
  public class ControllerTests
  {
    // The worker's answers, as Messaging decodes them, set each page's status, scores and event.
    [Fact]
    public void WorkerMessagesSetPageStatusScoresAndEvents()
    {
      var controller = new Controller();
      var messaging = new Messaging(controller);
      var events = new List<string>();
      // Each event is logged as page:text:image:blank, so the order and flags of every page can be
      // checked in one assert.
      controller.PageCompleted += (page, text, image, blank) => events.Add(page + ":" + text + ":" + image + ":" + blank);
      // Three pages follow, reported as files 0_1 to 0_3 and held at FileOcrStatus indices 0 to 2.
      controller.PreparePages(1, 3);
      string dir = Path.GetDirectoryName(controller.TextOutputFile);

      controller.OcrProcessState = OcrProcessStatusEnum.Starting;
      controller.ChildProcessLaunchAttempts = 2;
      // A /hocr message while the state is Starting marks the worker Ready and clears the launch
      // attempt count, here from 2 to 0.
      messaging.DecodeMessage("/hocr");
      Assert.Equal(OcrProcessStatusEnum.Ready, controller.OcrProcessState);
      Assert.Equal(0, controller.ChildProcessLaunchAttempts);

      // The fields after the path are split on '|'. Scores keeps rotation, sc1 to sc5, goodwords
      // and badwords in that order, giving {90, 1, 2, 3, 4, 5, 7, 2}.
      messaging.DecodeMessage("/done=" + dir + "/0_1.bmp|rotation=90|sc1=1|sc2=2|sc3=3|sc4=4|sc5=5|goodwords=7|badwords=2");
      messaging.DecodeMessage("/blank=" + dir + "/0_2.bmp");
      // A first failure only moves page 3 to a second attempt; the repeated failure below marks it
      // OcrFailed.
      messaging.DecodeMessage("/failed=" + dir + "/0_3.bmp");
      Assert.Equal(PageStatus.OcrSecondAttempt, controller.FileOcrStatus[2].Status);
      messaging.DecodeMessage("/failed=" + dir + "/0_3.bmp");

      Assert.Equal(new[] { 90, 1, 2, 3, 4, 5, 7, 2 }, controller.FileOcrStatus[0].Scores);
      Assert.Equal(PageStatus.OutputToFinalFile, controller.FileOcrStatus[0].Status);
      Assert.Equal(PageStatus.BlankPageDetected, controller.FileOcrStatus[1].Status);
      Assert.Equal(PageStatus.OcrFailed, controller.FileOcrStatus[2].Status);
      // Page 1 reports text, page 2 reports blank and page 3 neither, and the failed page still
      // raises its event.
      Assert.Equal(new[] { "1:True:False:False", "2:False:False:True", "3:False:False:False" }, events);
    }

    // Pages reach the text output in page order, whatever order the worker finishes them in.
    [Fact]
    public void PagesAreOutputInPageOrder()
    {
      var controller = new Controller();
      var messaging = new Messaging(controller);
      // With text output on, GetNextOutputFormat leads from hocr to txt, and from txt to an empty
      // string that ends the chain.
      controller.EnableTextOutput = true;
      Assert.Equal("txt", controller.GetNextOutputFormat("hocr"));
      Assert.Equal("", controller.GetNextOutputFormat("txt"));
      controller.PreparePages(1, 2);
      string dir = Path.GetDirectoryName(controller.TextOutputFile);
      Directory.CreateDirectory(dir);
      File.WriteAllText(Path.Combine(dir, "0_1.txt"), "one\n");
      File.WriteAllText(Path.Combine(dir, "0_2.txt"), "two\n");

      // Page 2 finishes first, so the controller must hold it until page 1 is written.
      messaging.DecodeMessage("/done=" + dir + "/0_2.bmp|rotation=0");
      messaging.DecodeMessage("/done=" + dir + "/0_1.bmp|rotation=0");
      controller.CloseOutputs();

      Assert.Equal("one\ntwo\n", File.ReadAllText(controller.TextOutputFile));
      controller.DeleteTemporaryFiles();
    }

    // With two pre-processing sets a page completes once both are in, and the set with more good
    // words is kept.
    [Fact]
    public void TheBestPreProcessingSetIsKept()
    {
      string dir = Path.Combine(Path.GetTempPath(), "res_" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      string properties = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Properties.xml"));
      // A copy of the test Properties.xml gets a second PreProcessingSet with ID 1, inserted
      // before the closing Settings tag.
      File.WriteAllText(Path.Combine(dir, "Properties.xml"), properties.Replace("</Settings>", "<PreProcessingSet ID=\"1\" /></Settings>"));
      var controller = new Controller() { ResourceFolder = dir };
      var messaging = new Messaging(controller);
      int events = 0;
      controller.PageCompleted += (page, text, image, blank) => events++;
      controller.PreparePages(1, 1);
      // With two sets, /optimiseocr is added to the worker's arguments.
      Assert.Contains(" /optimiseocr", controller.GetOcrWorkerProcessArgs());

      // Set 0 reports 2 good words; no event is raised yet, because set 1 has not reported.
      messaging.DecodeMessage("/done=" + Path.Combine(dir, "0_1.bmp") + "|rotation=0|goodwords=2|badwords=0");
      Assert.Equal(0, events);
      messaging.DecodeMessage("/done=" + Path.Combine(dir, "1_1.bmp") + "|rotation=0|goodwords=5|badwords=0");

      Assert.Equal(1, events);
      // Set 1 has 5 good words against 2, so set 0's entry is Discarded and set 1's goes to the
      // final file.
      Assert.Equal(PageStatus.Discarded, controller.FileOcrStatus[0].Status);
      Assert.Equal(PageStatus.OutputToFinalFile, controller.FileOcrStatus[1].Status);
      Directory.Delete(dir, true);
    }

    // A well-formed key whose signature does not match its fields stays a one-worker trial.
    [Fact]
    public void KeyWithoutItsSignatureRunsAsTrial()
    {
      string value = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("Customer=ACME;CustomerID=7;Expires=1;Sign=00AA"));
      Key key = License.CreateKeyFromString(value);
      Assert.True(key.IsTrial);
      // A trial key allows one concurrent OCR.
      Assert.Equal(1, key.NumberConcurrentOcrs);
    }

    // A 3-page TIFF and a 2-page PDF list their pages.
    [Fact]
    public void SourcesListTheirPages()
    {
      string dir = Path.Combine(Path.GetTempPath(), "src_" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      using (var page = new Bitmap(100, 50))
      {
        page.Save(Path.Combine(dir, "page.png"), ImageFormat.Png);
      }
      // ImageMagick's convert joins three copies of the PNG into a three-page TIFF, so it must be
      // installed; WaitForExit keeps the file from being read too early.
      Process.Start("convert", dir + "/page.png " + dir + "/page.png " + dir + "/page.png " + dir + "/three.tif").WaitForExit();
      var document = new iTextSharp.text.Document();
      iTextSharp.text.pdf.PdfWriter.GetInstance(document, new FileStream(Path.Combine(dir, "two.pdf"), FileMode.Create));
      document.Open();
      document.Add(new iTextSharp.text.Paragraph("one"));
      // NewPage between the two paragraphs makes the PDF two pages long.
      document.NewPage();
      document.Add(new iTextSharp.text.Paragraph("two"));
      document.Close();

      using (var ocr = new Welsavex.OCR.Api.Ocr())
      {
        ocr.ReadTIFFSource(Path.Combine(dir, "three.tif"));
        Assert.Equal(3, ocr.NumberPages);
        // NumberPages follows the latest source read, so the second read replaces the TIFF's count
        // of 3 with 2.
        ocr.ReadPDFSource(Path.Combine(dir, "two.pdf"));
        Assert.Equal(2, ocr.NumberPages);
      }
      Directory.Delete(dir, true);
    }

    // A worker that never connects is launched a limited number of times, then Recognize fails.
    [Fact]
    public void RecognizeFailsWhenTheWorkerNeverConnects()
    {
      string dir = Path.Combine(Path.GetTempPath(), "res_" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      string properties = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Properties.xml"));
      // The setup timeout drops from 5000 to 1000; Replace changes nothing unless the file holds
      // exactly that text.
      File.WriteAllText(Path.Combine(dir, "Properties.xml"), properties.Replace("<OcrProcessSetupTimeout>5000<", "<OcrProcessSetupTimeout>1000<"));
      using (var page = new Bitmap(200, 100))
      {
        page.Save(Path.Combine(dir, "page.bmp"), ImageFormat.Bmp);
      }

      using (var ocr = new Welsavex.OCR.Api.Ocr())
      {
        ocr.ResourceFolder = dir;
        ocr.ReadBMPSource(Path.Combine(dir, "page.bmp"));
        Stopwatch watch = Stopwatch.StartNew();
        Assert.False(ocr.Recognize(new PreProcessor()));
        // The bounds show that Recognize both waited, at least 0.9 seconds against the 1000
        // setting, and gave up within 10 seconds.
        Assert.InRange(watch.Elapsed.TotalSeconds, 0.9, 10);
      }
      Directory.Delete(dir, true);
    }
  }
}
