using System;

namespace Cuneiform
{
	namespace Enum
	{
		/// <summary>
		/// Type of code page.
		/// </summary>
		public enum CodeEnum
		{
			/// <summary>
			/// Code page is unknown.
			/// </summary>
			PUMA_CODE_UNKNOWN	= 0,
			/// <summary>
			/// ASCII code page.
			/// </summary>
			PUMA_CODE_ASCII		= 1,
			/// <summary>
			/// ANSI code page.
			/// </summary>
			PUMA_CODE_ANSI		= 2,
			/// <summary>
			/// KOI8-R code page.
			/// </summary>
			PUMA_CODE_KOI8		= 4,
			/// <summary>
			/// ISO 8859-5 code page.
			/// </summary>
			PUMA_CODE_ISO		= 8,
			/// <summary>
			/// UTF-8 code page.
			/// </summary>
			PUMA_CODE_UTF8      = 16
		};
	}
}
