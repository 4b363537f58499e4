using System;

namespace Welsavex.PdfToImageOD
{
	public static class ImageWriter
	{
		public static Int32 GeneratePageImage( Int32 pageNumber, String source, String output, Int32 dpi, Int32 bpc, Boolean ignoreText, String ownerPassword )
		{
			Int32 Status = 0, Handle, PageCount;
			Boolean ed;
			
			Handle = JU.B( source, ownerPassword, JU.P.O( null, 637693528, 1 ) );
			
			// A negative handle ends the method here, before any other call is made, and it
			// returns 0.
			ed = Handle < 0;		
			if ( ed )
			{
				return Status;
			}
			
			Status = JU.D( Handle, 1, output, 0, 0 );
			Status = JU.D( Handle, 2, JU.P.O( null, 637693530, 0 ), 0, 0 );
			Status = JU.D( Handle, 5, JU.P.O( null, 637693529, 0 ), 7, 0 );
			Status = JU.D( Handle, 6, JU.P.O( null, 637693532, 5 ), bpc, 0 );
			// Passes 4 when bpc is 1 and passes 1 for any other depth.
			Status = JU.D( Handle, 10, JU.P.O( null, 637693532, 5 ), bpc == 1 ? 4 : 1, 0 );
			Status = JU.D( Handle, 7, JU.P.O( null, 637693535, 6 ), dpi, 0 );
			Status = JU.D( Handle, 8, JU.P.O( null, 637693530, 3 ), dpi, 0 );
			
			PageCount = 0;
			Status = JU.D( Handle, ref PageCount );
			Status = JU.D( Handle, 16, (String)null, ignoreText ? 0 : 1, 0 );
			// Only this status reaches the caller, because each earlier status is overwritten.
			Status = JU.L( Handle, pageNumber );
			
			// The result of this call is discarded, so the returned status does not reflect it.
			JU.D( Handle );
			
			return Status;
		}
	}
}
