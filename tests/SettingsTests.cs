/*
 * Reads the shipped Properties.xml from the output folder, or a copy edited by string replacement,
 * and checks the timeouts and pre-processing sets that Parser exposes.
 */
using System;
using System.IO;
using Welsavex.Shared.Settings;
using Xunit;

namespace Welsavex.Tests
{
  public class SettingsTests
  {
    static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Properties.xml");

    static Parser ParseEdited(string from, string to)
    {
      string path = Path.Combine(Path.GetTempPath(), "settings_" + Guid.NewGuid().ToString("N") + ".xml");
      File.WriteAllText(path, File.ReadAllText(Shipped).Replace(from, to));
      // Parser reads everything in its constructor, because the file is deleted in the finally
      // block even when parsing throws.
      try { return new Parser(path); } finally { File.Delete(path); }
    }

    [Fact]
    public void ShippedFileGivesTheDefaultSet()
    {
      var parser = new Parser(Shipped);
      Assert.Equal(35000, parser.OcrTimeout);
      Assert.Equal(5000, parser.OcrProcessSetupTimeout);
      Assert.Equal(1, parser.NumberPreProcessorSets);
      PreProcessing set0 = parser.GetSettings(0);
      Assert.Equal(200, set0.Binarize);
      Assert.Equal(100, set0.BoxSize);
      Assert.Equal(0.65F, set0.BlackPixelLimit);
      Assert.Null(set0.Morph);
      Assert.Null(parser.GetSettings(1));
    }

    [Fact]
    public void APreProcessingSetOverridesItsFieldsAndInheritsTheRestFromTheFile()
    {
      // The replacement changes the base BoxSize to 55 and also inserts a second set, with ID 1,
      // directly after it.
      var parser = ParseEdited("<BoxSize>100</BoxSize>",
        "<BoxSize>55</BoxSize><PreProcessingSet ID=\"1\"><BinarizeMethod>20</BinarizeMethod><Morph></Morph></PreProcessingSet>");
      Assert.Equal(2, parser.NumberPreProcessorSets);
      Assert.Equal(55, parser.GetSettings(0).BoxSize);
      PreProcessing set1 = parser.GetSettings(1);
      Assert.Equal(20, set1.Binarize);
      Assert.Equal(55, set1.BoxSize);
      // An empty Morph element yields this marker string, while a set with no Morph at all yields
      // null.
      Assert.Equal("Welsavex.Shared.Settings.Parser.EmptySetting", set1.Morph);
    }
  }
}
