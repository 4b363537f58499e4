/*
 * Numbers the recognition languages from 0 to 27 with no gaps. SupportedLanguages mirrors each
 * value, and EngineWrapper lists every member as a supported language and passes the chosen number
 * straight to the engine's language option.
 */
namespace Welsavex.OCR.Definitions.Enums
{
  /// <summary>
  /// Recognition languages, valued with the engine's language numbers.
  /// </summary>
  public enum LanguageEnum
  {
    English = 0,
    German = 1,
    French = 2,
    Russian = 3,
    Swedish = 4,
    Spanish = 5,
    Italian = 6,
    RussianEnglish = 7,
    Ukrainian = 8,
    Serbian = 9,
    Croatian = 10,
    Polish = 11,
    Danish = 12,
    Portuguese = 13,
    Dutch = 14,
    Digits = 15,
    Uzbek = 16,
    Kazakh = 17,
    KazakhEnglish = 18,
    Czech = 19,
    Romanian = 20,
    Hungarian = 21,
    Bulgarian = 22,
    Slovenian = 23,
    Latvian = 24,
    Lithuanian = 25,
    Estonian = 26,
    Turkish = 27
  }
}
