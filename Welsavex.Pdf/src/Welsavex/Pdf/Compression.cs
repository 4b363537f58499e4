namespace Welsavex.Pdf
{
	/// <summary>
	/// Compression settings
	/// </summary>
	public class Compression
	{
	}
}
