using Welsavex.OCR.Definitions;
using Xunit;

namespace Welsavex.Tests
{
  public class DefinitionsTests
  {
    [Fact]
    public void WordBoxSpansItsCharacters()
    {
      var word = new WordData();
      word.Add(new CharacterData('O', new BBoxData(10, 20, 18, 32)));
      word.Add(new CharacterData('k', new BBoxData(19, 18, 26, 30)));
      Assert.Equal("Ok", word.GetWord());
      Assert.Equal(10, word.Left());
      Assert.Equal(32, word.Bottom());
      Assert.Equal(16, word.GetWidth());
      Assert.Equal(14, word.GetHeight());
    }
  }
}
