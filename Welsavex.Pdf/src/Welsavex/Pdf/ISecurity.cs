/*
 * Declares the contract for a PDF's encryption key length, user and owner passwords, and separate
 * permission flags.
 */
namespace Welsavex.Pdf
{
    public interface ISecurity
    {
        int EncryptionStrength { get;set; }
        string UserPassword { get; set; }
        string OwnerPassword { get; set; }
        bool ModifyContents { get; set; }
        bool Printing { get; set; }
        bool Copy { get; set; }
        bool ModifyAnnotations { get; set; }
        bool FillIn { get; set; }
        bool ScreenReaders { get; set; }
        bool Assembly { get; set; }
        bool DegradedPrinting { get; set; }

        void AllowAll();
        /// <summary>
        /// Takes the permissions packed as bits of one integer, instead of setting each flag
        /// property.
        /// </summary>
        void SetPermissions(int value);
    }
}
