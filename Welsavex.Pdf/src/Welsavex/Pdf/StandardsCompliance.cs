/*
 * Declares a standards compliance type whose body is empty, holding no state.
 */
namespace Welsavex.Pdf
{
    public class StandardsCompliance
    {
	}
}
