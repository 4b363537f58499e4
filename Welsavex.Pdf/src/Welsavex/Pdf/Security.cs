using System;

namespace Welsavex.Pdf
{
	/// <summary>
	/// The Security class is used to add encryption and permissions to all pages within the 
	/// document.   A PDF document consists of pages of content along with optional access 
    /// permissions, which control whether other users can open, print, modify, or extracting 
    /// text and graphics from the document. 
	/// </summary> 
	/// 
	///<example>Allow printing and protect with passwords:
	/// <code>
    /// Welsavex.Pdf.Security permissions = new Welsavex.Pdf.Security(2052);
    ///
    /// permissions.UserPassword = "userpassword";
    /// permissions.OwnerPassword = "ownerpassword";
    /// permissions.EncryptionStrength = 128;
    /// </code>
	/// </example>
	public class Security : Welsavex.Pdf.ISecurity
    {
        private int _encryptionStrength;
        private String _userPassword;
        private String _ownerPassword;
        private Boolean _modifyContents;
        private Boolean _printing;
        private Boolean _copy;
        private Boolean _modifyAnnotations;
        private Boolean _fillIn;
        private Boolean _screenReaders;
        private Boolean _assembly;
        private Boolean _degradedPrinting;

        /// <summary>
        /// The default instance allows everything, uses no encryption strength and has empty
        /// passwords.
        /// </summary>
        public Security()
        {
            this.AllowAll();

            this.EncryptionStrength = 0;
            this.UserPassword = String.Empty;
            this.OwnerPassword = string.Empty;
        }

        /// <summary>
        /// The passwords stay null here until the caller sets them, unlike the default constructor,
        /// which sets them to empty strings.
        /// </summary>
        public Security(int permissions)
        {
            this.SetPermissions(permissions);

            // This runs after SetPermissions, so 128 applies whatever the mask contains.
            this.EncryptionStrength = 128;
        }

        /// <summary>
        /// 	<para>Encryption key length in bits.</para>
        /// </summary>
        public int EncryptionStrength{get{return _encryptionStrength;}set{_encryptionStrength = value;}}
        /// <summary>
        /// This method accesses or stores a user supplied password. 
        /// If a document contains only a user password, access to the document is controlled at the document open level. 
        /// When a document is protected with a user password, all of the encryption and permissions access that user facilities provide
        /// </summary>
        public string UserPassword { get { return _userPassword; } set { _userPassword = value; } }
        /// <summary>
        /// This method accesses or stores a password supplied by the owner. 
        /// If a document contains only an owner password, access to the document is not restricted;
        /// however, all security features are still present.
        /// </summary>
        public string OwnerPassword { get { return _ownerPassword; } set { _ownerPassword = value; } }
        public Boolean ModifyContents { get { return _modifyContents; } set { _modifyContents = value; } }
        public Boolean Printing { get { return _printing; } set { _printing = value; } }
        public Boolean Copy { get { return _copy; } set { _copy = value; } }
        public Boolean ModifyAnnotations { get { return _modifyAnnotations; } set { _modifyAnnotations = value; } }
        public Boolean FillIn { get { return _fillIn; } set { _fillIn = value; } }
        public Boolean ScreenReaders { get { return _screenReaders; } set { _screenReaders = value; } }
        public Boolean Assembly { get { return _assembly; } set { _assembly = value; } }
        public Boolean DegradedPrinting { get { return _degradedPrinting; } set { _degradedPrinting = value; } }

        public void AllowAll()
        {
            _modifyContents = true;
            _printing = true;
            _copy = true;
            _modifyAnnotations = true;
            _fillIn = true;
            _screenReaders = true;
            _assembly = true;
            _degradedPrinting = true;

        }
        /// <summary>
        /// Private so that SetPermissions can always start from a fully cleared state.
        /// </summary>
        private void AllowNone()
        {
            _modifyContents = false;
            _printing = false;
            _copy = false;
            _modifyAnnotations = false;
            _fillIn = false;
            _screenReaders = false;
            _assembly = false;
            _degradedPrinting = false;
        }
        /// <summary>
        /// Every flag is first cleared, then only the bits present turn their permission on.
        /// Example: 2052 (2048 + 4) sets both Printing and DegradedPrinting, since 4 is part of
        /// 2052.
        /// </summary>
        public void SetPermissions(int value)
        {
            this.AllowNone();

            // Printing requires both bits 2048 and 4 to be set; bit 4 alone gives only
            // DegradedPrinting.
            if ((value & 2052) == 2052)
            { Printing = true; }
            if ((value & 4) == 4)
            { DegradedPrinting = true; EncryptionStrength = 128; }
            if ((value & 8) == 8)
            { ModifyContents = true; }
            if ((value & 1024) == 1024)
            { Assembly = true; EncryptionStrength = 128; }
            if ((value & 16) == 16)
            { Copy = true; }
            if ((value & 512) == 512)
            { ScreenReaders = true; EncryptionStrength = 128; }
            if ((value & 32) == 32)
            { ModifyAnnotations = true; }
            if ((value & 256) == 256)
            { FillIn = true; EncryptionStrength = 128; }
        }
    }
}
