/*
 * Renders one page of a PDF to a TIFF image through the native oak functions in Imports. A session
 * handle from oakBegin is set up with output folder, name prefix, image type, bit depth,
 * compression and resolution. The page is then exported and the handle released with oakEnd.
 */
using System;

namespace Welsavex.PdfToImageOD
{
	public static class ImageWriter
	{
		public static Int32 GeneratePageImage( Int32 pageNumber, String source, String output, Int32 dpi, Int32 bpc, Boolean ignoreText, String ownerPassword )
		{
			Int32 Status = 0, Handle, PageCount;
			
			Handle = Imports.oakBegin( source, ownerPassword, JU.P.O( null, 637693528, 1 ) );
			
			// A negative handle means the session did not open, so the method returns 0 without
			// calling oakEnd.
			if ( Handle < 0 )
			{
				return Status;
			}
			
			Status = Imports.oakSetup( Handle, Definitions.oak_PROP_OUTDIR, output, 0, 0 );
			Status = Imports.oakSetup( Handle, Definitions.oak_PROP_PREFIX, JU.P.O( null, 637693530, 0 ), 0, 0 );
			Status = Imports.oakSetup( Handle, Definitions.oak_PROP_IMAGETYPE, JU.P.O( null, 637693529, 0 ), Definitions.oak_IMAGE_TIF, 0 );
			Status = Imports.oakSetup( Handle, Definitions.oak_PROP_BITCOUNT, JU.P.O( null, 637693532, 5 ), bpc, 0 );
			// Passes CCITT Group 4 when bpc is 1 and LZW for any other depth.
			Status = Imports.oakSetup( Handle, Definitions.oak_PROP_COMPRESSION, JU.P.O( null, 637693532, 5 ), bpc == 1 ? Definitions.oak_TIFF_COMPRESSION_CCITTG4 : Definitions.oak_TIFF_COMPRESSION_LZW, 0 );
			Status = Imports.oakSetup( Handle, Definitions.oak_PROP_XDPI, JU.P.O( null, 637693535, 6 ), dpi, 0 );
			Status = Imports.oakSetup( Handle, Definitions.oak_PROP_YDPI, JU.P.O( null, 637693530, 3 ), dpi, 0 );
			
			PageCount = 0;
			Status = Imports.oakGetPageTotal( Handle, ref PageCount );
			Status = Imports.oakSetup( Handle, Definitions.oak_PROP_OUTTEXT, null, ignoreText ? 0 : 1, 0 );
			// The method returns this export status, because each earlier setup status is
			// overwritten.
			Status = Imports.oakExport( Handle, pageNumber );
			
			Imports.oakEnd( Handle );
			
			return Status;
		}
	}
}
