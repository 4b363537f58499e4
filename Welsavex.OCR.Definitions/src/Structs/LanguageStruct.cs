/*
 * Pairs a language value with a name, the entry type of an engine's SupportedLanguages list.
 */
using Welsavex.OCR.Definitions.Enums;

namespace Welsavex.OCR.Definitions.Structs
{
  public struct LanguageStruct
  {
    public LanguageEnum Language_Number;
    public string Name;

    public LanguageStruct(LanguageEnum language_number, string name)
    {
      Language_Number = language_number;
      Name = name;
    }
  }
}
