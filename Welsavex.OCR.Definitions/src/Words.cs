using System.Collections.Generic;
using System.Text;

namespace Welsavex.OCR.Definitions
{
  /// <summary>
  /// A box in image pixels, as the engine writes it: left, top, right, bottom.
  /// </summary>
  public struct BBoxData
  {
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;

    public BBoxData(int left, int top, int right, int bottom)
    {
      Left = left;
      Top = top;
      Right = right;
      Bottom = bottom;
    }
  }

  /// <summary>
  /// One recognised character and its box.
  /// </summary>
  public class CharacterData
  {
    public char Character;
    public BBoxData BBox;

    public CharacterData(char character, BBoxData bbox)
    {
      Character = character;
      BBox = bbox;
    }
  }

  /// <summary>
  /// One recognised word: its characters, whose boxes together give the word's box.
  /// </summary>
  public class WordData
  {
    private readonly List<CharacterData> _characters = new List<CharacterData>();

    public void Add(CharacterData character)
    {
      _characters.Add(character);
    }

    public string Word
    {
      get
      {
        var text = new StringBuilder();
        foreach (CharacterData c in _characters)
          text.Append(c.Character);
        return text.ToString();
      }
    }

    public string GetWord() { return Word; }

    public int Left()
    {
      int left = int.MaxValue;
      foreach (CharacterData c in _characters)
        if (c.BBox.Left < left) left = c.BBox.Left;
      return _characters.Count == 0 ? 0 : left;
    }

    public int Top()
    {
      int top = int.MaxValue;
      foreach (CharacterData c in _characters)
        if (c.BBox.Top < top) top = c.BBox.Top;
      return _characters.Count == 0 ? 0 : top;
    }

    public int Right()
    {
      int right = 0;
      foreach (CharacterData c in _characters)
        if (c.BBox.Right > right) right = c.BBox.Right;
      return right;
    }

    public int Bottom()
    {
      int bottom = 0;
      foreach (CharacterData c in _characters)
        if (c.BBox.Bottom > bottom) bottom = c.BBox.Bottom;
      return bottom;
    }

    public int GetWidth() { return Right() - Left(); }

    public int GetHeight() { return Bottom() - Top(); }
  }

  /// <summary>
  /// The words of a page in reading order.
  /// </summary>
  public class Words : List<WordData>, IWords
  {
  }

  /// <summary>
  /// One line of recognised text.
  /// </summary>
  public class LineData
  {
    public string Line;
  }
}
