/*
 * Holds the integer codes that the rest of the program shares: property identifiers, TIFF
 * compression modes, output image formats and result codes, plus one internal static character
 * array. Every member is static or const, so callers read them without creating an instance.
 */
namespace Welsavex.PdfToImageOD
{
	public class Definitions
	{
		public const int oak_PROP_OUTDIR = 1;

		public const int oak_PROP_PREFIX = 2;

		public const int oak_PROP_PAGEZOOM = 3;

		public const int oak_PROP_BGCOLOR = 4;

		public const int oak_PROP_IMAGETYPE = 5;

		public const int oak_PROP_BITCOUNT = 6;

		public const int oak_PROP_XDPI = 7;

		public const int oak_PROP_YDPI = 8;

		public const int oak_PROP_QUALITY = 9;

		public const int oak_PROP_COMPRESSION = 10;

		public const int oak_PROP_MULTIPAGES = 11;

		public const int oak_PROP_GRAYSCALE = 12;

		public const int oak_PROP_XDIMENSIONS = 13;

		public const int oak_PROP_YDIMENSIONS = 14;

		/// <summary>
		/// Property ids skip 15 and jump from 16 to 20, so the set is not a contiguous range.
		/// </summary>
		public const int oak_PROP_OUTTEXT = 16;

		public const int oak_PROP_PAGECOUNT = 20;

		public const int oak_PROP_PAGEHEIGHT = 21;

		public const int oak_PROP_PAGEWIDTH = 22;

		/// <summary>
		/// TIFF compression modes run from 0 to 6, and 0 means no compression.
		/// </summary>
		public const int oak_TIFF_COMPRESSION_NONE = 0;

		public const int oak_TIFF_COMPRESSION_LZW = 1;

		public const int oak_TIFF_COMPRESSION_JPEG = 2;

		public const int oak_TIFF_COMPRESSION_PACKBITS = 3;

		public const int oak_TIFF_COMPRESSION_CCITTG4 = 4;

		public const int oak_TIFF_COMPRESSION_CCITTG3 = 5;

		public const int oak_TIFF_COMPRESSION_RLE = 6;

		public const int oak_IMAGE_BMP = 1;

		public const int oak_IMAGE_EMF = 2;

		public const int oak_IMAGE_WMF = 3;

		public const int oak_IMAGE_JPG = 4;

		public const int oak_IMAGE_PNG = 5;

		public const int oak_IMAGE_GIF = 6;

		public const int oak_IMAGE_TIF = 7;

		public const int oak_IMAGE_PCX = 8;

		/// <summary>
		/// oak_IMAGE_JPEG and oak_IMAGE_TIFF equal oak_IMAGE_JPG (4) and oak_IMAGE_TIF (7), so a
		/// switch on these values cannot have separate cases for both spellings.
		/// </summary>
		public const int oak_IMAGE_JPEG = 4;

		public const int oak_IMAGE_TIFF = 7;

		/// <summary>
		/// Success is the only positive result and every error code is negative, so a caller can
		/// test result &lt; 0.
		/// </summary>
		public const int RTN_OK = 1;

		public const int ERR_UNKNOWN = -99;

		public const int ERR_OVER_MAXTHREADS = -1;

		public const int ERR_FILE_UNEXIST = -2;

		public const int ERR_FILE_DAMAGED = -3;

		public const int ERR_FILE_RESTRICTED = -4;

		public const int ERR_INVALID_PAGE = -5;

		public const int ERR_CONVERT_FAILURE = -8;

		public const int ERR_INVALID_STREAM = -9;

		public const int ERR_INVALID_HANDLE = -10;

		/// <summary>
		/// It has no initializer, so it stays null until code elsewhere assigns it.
		/// </summary>
		internal static char[] B;
	}
}
