using System;
using Cuneiform.Enum;

namespace Cuneiform
{
	namespace Enum
	{
		/// <summary>
		/// Identifiers of Cuneiform entry points.
		/// </summary>
		public enum PumaExportEntriesEnum  
		{
			/// <summary>
			/// Open entry point.
			/// </summary>
			PUMA_FNPUMA_XOpen			= 1,
			/// <summary>
			/// Close entry point.
			/// </summary>
			PUMA_FNPUMA_XClose			= 2,
			/// <summary>
			/// Page Layout Analysis entry point.
			/// </summary>
			PUMA_FNPUMA_XPageAnalysis	= 3,
			/// <summary>
			/// Final recognition entry point.
			/// </summary>
			PUMA_FNPUMA_XFinalRecognition	= 4, 
        
			/// <summary>
			/// File Save entry point (ANSI version).
			/// </summary>
			PUMA_FNPUMA_XSave			= 5,
			/// <summary>
			/// Language Enumeration entry point.
			/// </summary>
			PUMA_FNPUMA_EnumLanguages	= 6,
			/// <summary>
			/// File Format Enumeration entry point.
			/// </summary>
			PUMA_FNPUMA_EnumFormats		= 7,
			/// <summary>
			/// Codepage Enumeration entry point.
			/// </summary>
			PUMA_FNPUMA_EnumCodes		= 8,
			/// <summary>
			/// Language value of a system variable.
			/// </summary>
			PUMA_Word32_Language		= 9,
			/// <summary>
			/// Spell-check indicator of a system variable.
			/// </summary>
			PUMA_Bool32_Speller			= 10,
			/// <summary>
			/// Single-column mode indicator of a system variable.
			/// </summary>
			PUMA_Bool32_OneColumn		= 11,
			/// <summary>
			/// 100 dpi mode indicator of a system variable.
			/// </summary>
			PUMA_Bool32_Fax100			= 12,
			/// <summary>
			/// Dot matrix mode indicator of a system variable.
			/// </summary>
			PUMA_Bool32_DotMatrix 		= 13,
			/// <summary>
			/// User dictionary path name of a system variable.
			/// </summary>
			PUMA_pchar_UserDictName		= 14,
			/// <summary>
			/// Bold mode indicator of a system variable.
			/// </summary>
			PUMA_Bool32_Bold 			= 15,
			/// <summary>
			/// Italic mode indicator of a system variable.
			/// </summary>
			PUMA_Bool32_Italic 			= 16,
			/// <summary>
			/// Size mode indicator of a system variable.
			/// </summary>
			PUMA_Bool32_Size 			= 17,
			/// <summary>
			/// Format mode indicator of a system variable.
			/// </summary>
			PUMA_Bool32_Format 			= 18,
			/// <summary>
			/// Serif font name of a system variable.
			/// </summary>
			PUMA_pchar_SerifName		= 19,
			/// <summary>
			/// Sans-Serif font name of a system variable.
			/// </summary>
			PUMA_pchar_SansSerifName	= 20,
			/// <summary>
			/// Courier font name of a system variable.
			/// </summary>
			PUMA_pchar_CourierName		= 21,
			/// <summary>
			/// Graphics extraction mode of a system variable.
			/// </summary>
			PUMA_Word32_Pictures		= 22,
			/// <summary>
			/// Table recognition mode of a system variable.
			/// </summary>
			PUMA_Word32_Tables			= 23,
			/// <summary>
			/// System version of a system variable.
			/// </summary>
			PUMA_pchar_Version			= 24,
			/// <summary>
			/// Output format of a system variable.
			/// </summary>
			PUMA_Word32_Format			= 25,
			/// <summary>
			/// Output format mode enumeration entry point.
			/// </summary>
			PUMA_FNPUMA_EnumFormatMode 	= 26,
        
			/// <summary>
			/// Recognized table getter entry point.
			/// </summary>
			PUMA_FNPUMA_EnumTable		= 27,
			/// <summary>
			/// Extracted picture getter entry point.
			/// </summary>
			PUMA_FNPUMA_EnumPicture		= 28,
        
			/// <summary>
			/// Output format of a system variable (alternate type).
			/// </summary>
			PUMA_Word8_Format			= 29,
			/// <summary>
			/// Rotated image getter entry point.
			/// </summary>
			PUMA_FNPUMA_XGetRotateDIB	= 30,

			/// <summary>
			/// Progress indicator starter callback function.
			/// </summary>
			PUMA_FNPUMA_ProgressStart	= 31,
			/// <summary>
			/// Progress indicator finalizer callback function.
			/// </summary>
			PUMA_FNPUMA_ProgressFinish	= 32,
			/// <summary>
			/// Progress indicator incrementer callback function.
			/// </summary>
			PUMA_FNPUMA_ProgressStep	= 33,
			/// <summary>
			/// Auto-rotation indicator of a system variable.
			/// </summary>
			PUMA_Bool32_AutoRotate 		= 34, 
			/// <summary>
			/// Page size of a system variable.
			/// </summary>
			PUMA_Point32_PageSize		= 35,
			/// <summary>
			/// File renaming callback function.
			/// </summary>
			PUMA_FNPUMA_RenameImageName	= 36, 
			/// <summary>
			/// Applying the template to the specified file.
			/// </summary>
			PUMA_FNPUMA_XSetTemplate	= 37,
			/// <summary>
			/// Current page of a system variable.
			/// </summary>
			PUMA_Handle_CurrentEdPage	= 38,
			/// <summary>
			/// File Save entry point (Unicode version).
			/// </summary>
			PUMA_FNPUMA_Save 			= 39,
			/// <summary>
			/// Preservation indicator of end-of-line characters of a system variable.
			/// </summary>
			PUMA_Bool32_PreserveLineBreaks = 40,
			/// <summary>
			/// File Open entry point (Unicode version).
			/// </summary>
			PUMA_FNPUMA_XOpenClbk		= 41,
			/// <summary>
			/// Current page of a system variable (alternate type).
			/// </summary>
			PUMA_LPPUMAENTRY_CED		= 42,
			/// <summary>
			/// Export engine handle of a system variable.
			/// </summary>
			PUMA_LPPUMAENTRY_ROUT		= 43,
			/// <summary>
			/// Special entry point for saving images in the image field.
			/// </summary>
			PUMA_FNPUMA_SaveToMemory	= 44,
			/// <summary>
			/// Special entry point for obtaining OCR engine specific document presentation.
			/// </summary>
			PUMA_FNPUMA_GetSpecialBuffer = 45,
			/// <summary>
			/// Special entry point for saving document to OCR engine specific presentation.
			/// </summary>
			PUMA_FNPUMA_SetSpecialProject = 46,
			/// <summary>
			/// Template detection entry point.
			/// </summary>
			PUMA_FNPUMA_XGetTemplate	= 47
		};
	}
}
