using System;
using System.IO;
using Welsavex.OCR.RtfHandler;
using Xunit;

namespace Welsavex.Tests
{
  public class RtfWriterTests
  {
    // StringDecoder.DecodeString hides the RTF markers (null), so merging stops at the first page
    // taken in; a missing page is skipped and CloseDocument still writes a (empty) document.
    [Fact]
    public void MergingStopsAtTheHiddenMarkers()
    {
      string dir = Path.Combine(Path.GetTempPath(), "rtf_" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      File.WriteAllText(Path.Combine(dir, "s_1.rtf"), "{\\rtf1\\ansi{\\fonttbl{\\f0 Arial;}}page one\\par}");
      var writer = new RtfWriter();
      writer.CreateDocument(Path.Combine(dir, "out.rtf"));
      writer.AddPage(Path.Combine(dir, "missing.rtf"));
      Assert.Throws<NullReferenceException>(() => writer.AddPage(Path.Combine(dir, "s_1.rtf")));
      writer.CloseDocument();
      Assert.Equal("", File.ReadAllText(Path.Combine(dir, "out.rtf")));
      Directory.Delete(dir, true);
    }

    [Fact]
    public void AFailedWriteReachesTheCaller()
    {
      string dir = Path.Combine(Path.GetTempPath(), "rtf_" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      var writer = new RtfWriter();
      writer.CreateDocument(Path.Combine(dir, "missing", "out.rtf"));
      Assert.ThrowsAny<IOException>(() => writer.CloseDocument());
      Directory.Delete(dir, true);
    }
  }
}
