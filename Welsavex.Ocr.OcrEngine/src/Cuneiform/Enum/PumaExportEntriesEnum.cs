/*
 * Gives each named entry a fixed integer code, running from 1 to 47 with no gaps or duplicates.
 * The part of each name after PUMA_ groups the entries: FNPUMA, Word32, Bool32, pchar, Point32,
 * Handle, LPPUMAENTRY and Word8. Because every value is written out, reordering the members keeps
 * each code the same.
 */
namespace Cuneiform.Enum 
{
    internal enum PumaExportEntriesEnum
    {

        /// <summary>
        /// Changing a number changes which entry any stored or passed integer refers to. A new
        /// entry needs an unused number, such as 48, to keep the codes unique.
        /// </summary>
        PUMA_FNPUMA_XOpen = 1,
        PUMA_FNPUMA_XClose = 2,
        PUMA_FNPUMA_XPageAnalysis = 3,
        PUMA_FNPUMA_XFinalRecognition = 4,
        PUMA_FNPUMA_XSave = 5,
        PUMA_FNPUMA_EnumLanguages = 6,
        PUMA_FNPUMA_EnumFormats = 7,
        PUMA_FNPUMA_EnumCodes = 8,
        PUMA_Word32_Language = 9,
        PUMA_Bool32_Speller = 10,
        PUMA_Bool32_OneColumn = 11,
        PUMA_Bool32_Fax100 = 12,
        PUMA_Bool32_DotMatrix = 13,
        PUMA_pchar_UserDictName = 14,
        PUMA_Bool32_Bold = 15,
        PUMA_Bool32_Italic = 16,
        PUMA_Bool32_Size = 17,
        PUMA_Bool32_Format = 18,
        PUMA_pchar_SerifName = 19,
        PUMA_pchar_SansSerifName = 20,
        PUMA_pchar_CourierName = 21,
        PUMA_Word32_Pictures = 22,
        PUMA_Word32_Tables = 23,
        PUMA_pchar_Version = 24,
        PUMA_Word32_Format = 25,
        PUMA_FNPUMA_EnumFormatMode = 26,
        PUMA_FNPUMA_EnumTable = 27,
        PUMA_FNPUMA_EnumPicture = 28,
        PUMA_Word8_Format = 29,
        PUMA_FNPUMA_XGetRotateDIB = 30,
        PUMA_FNPUMA_ProgressStart = 31,
        PUMA_FNPUMA_ProgressFinish = 32,
        PUMA_FNPUMA_ProgressStep = 33,
        PUMA_Bool32_AutoRotate = 34,
        PUMA_Point32_PageSize = 35,
        PUMA_FNPUMA_RenameImageName = 36,
        PUMA_FNPUMA_XSetTemplate = 37,
        PUMA_Handle_CurrentEdPage = 38,
        PUMA_FNPUMA_Save = 39,
        PUMA_Bool32_PreserveLineBreaks = 40,
        PUMA_FNPUMA_XOpenClbk = 41,
        PUMA_LPPUMAENTRY_CED = 42,
        PUMA_LPPUMAENTRY_ROUT = 43,
        PUMA_FNPUMA_SaveToMemory = 44,
        PUMA_FNPUMA_GetSpecialBuffer = 45,
        PUMA_FNPUMA_SetSpecialProject = 46,
        PUMA_FNPUMA_XGetTemplate = 47
    }
}
