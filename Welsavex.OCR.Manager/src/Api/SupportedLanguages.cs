/*
 * Re-exposes LanguageEnum under public names. Every member takes its value from the LanguageEnum
 * member for the same language, so the numbers stay equal and Ocr.Language can cast between the
 * two. A member added to LanguageEnum has no name here until one is added.
 */
using Welsavex.OCR.Definitions.Enums;

namespace Welsavex.OCR.Api
{
    /// <summary>
    /// Recognition languages; an underscore stands for a space in the shown name, the value is the
    /// engine's language number.
    /// </summary>
    public enum SupportedLanguages
    {
        English = LanguageEnum.English,
        German = LanguageEnum.German,
        French = LanguageEnum.French,
        Russian = LanguageEnum.Russian,
        Swedish = LanguageEnum.Swedish,
        Spanish = LanguageEnum.Spanish,
        Italian = LanguageEnum.Italian,
        /// <summary>
        /// Russian_English takes the value 7 of RussianEnglish; only the spelling of the name
        /// differs.
        /// </summary>
        Russian_English = LanguageEnum.RussianEnglish,
        Ukrainian = LanguageEnum.Ukrainian,
        Serbian = LanguageEnum.Serbian,
        Croatian = LanguageEnum.Croatian,
        Polish = LanguageEnum.Polish,
        Danish = LanguageEnum.Danish,
        Portuguese = LanguageEnum.Portuguese,
        Dutch = LanguageEnum.Dutch,
        Digits = LanguageEnum.Digits,
        Uzbek = LanguageEnum.Uzbek,
        Kazakh = LanguageEnum.Kazakh,
        /// <summary>
        /// Kazakh_English takes the value 18 of KazakhEnglish.
        /// </summary>
        Kazakh_English = LanguageEnum.KazakhEnglish,
        Czech = LanguageEnum.Czech,
        Romanian = LanguageEnum.Romanian,
        Hungarian = LanguageEnum.Hungarian,
        Bulgarian = LanguageEnum.Bulgarian,
        Slovenian = LanguageEnum.Slovenian,
        Latvian = LanguageEnum.Latvian,
        Lithuanian = LanguageEnum.Lithuanian,
        Estonian = LanguageEnum.Estonian,
        Turkish = LanguageEnum.Turkish
    }
}
