/*
 * Checks that TxtWriter copies page files into one output file, and that a failure to write
 * surfaces when the document is closed.
 */
using System;
using System.IO;
using Welsavex.OCR.TxtHandler;
using Xunit;

namespace Welsavex.Tests
{
  public class TxtWriterTests
  {
    [Fact]
    public void PagesAreMergedInOrderIntoOneFile()
    {
      string dir = Path.Combine(Path.GetTempPath(), "txt_" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      File.WriteAllText(Path.Combine(dir, "s_1.txt"), "page one\n");
      File.WriteAllText(Path.Combine(dir, "s_2.txt"), "page two\n");
      var writer = new TxtWriter();
      writer.CreateDocument(Path.Combine(dir, "out.txt"));
      writer.AddPage(Path.Combine(dir, "s_1.txt"));
      writer.AddPage(Path.Combine(dir, "s_2.txt"));
      writer.CloseDocument();
      // The pages are joined as they are, with no separator added between them.
      Assert.Equal("page one\npage two\n", File.ReadAllText(Path.Combine(dir, "out.txt")));
      Directory.Delete(dir, true);
    }

    [Fact]
    public void AFailedWriteReachesTheCaller()
    {
      string dir = Path.Combine(Path.GetTempPath(), "txt_" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      File.WriteAllText(Path.Combine(dir, "s_1.txt"), "page one\n");
      var writer = new TxtWriter();
      writer.CreateDocument(Path.Combine(dir, "missing", "out.txt"));
      writer.AddPage(Path.Combine(dir, "s_1.txt"));
      // CreateDocument and AddPage accept the path inside a missing folder. The resulting
      // DirectoryNotFoundException, a kind of IOException, only appears at CloseDocument.
      Assert.ThrowsAny<IOException>(() => writer.CloseDocument());
      Directory.Delete(dir, true);
    }
  }
}
