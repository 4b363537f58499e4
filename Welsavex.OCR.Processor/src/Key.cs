/*
 * Holds the licence values for the OCR processor: defaults from the parameterless constructor, or
 * fields decoded from a key string. The string constructor sets the same defaults and then calls
 * SetKeyValues. SetKeyValues base64-decodes the text, splits it on semicolons and overwrites each
 * field whose name prefix matches an entry. Properties expose the fields, some under other names,
 * and GetObjectData writes a subset to a SerializationInfo for ISerializable serialization. Flag
 * fields are ints holding 1 or 0, and their bool properties compare with 1.
 */
using System;
using System.Text;
using Welsavex.OCR;
using System.Management;
using System.Runtime.Serialization;

namespace Welsavex.OCR.Processor
{
    #region Key
    [Serializable]
    sealed class Key : ISerializable
    {
        /// <summary>
        /// These hold 1 for on and 0 for off; SecuredSettings is parsed as any integer, so it may
        /// hold other values.
        /// </summary>
        int _securedSettings, _securedWorkingDirectory;
        string _licenseKey, _computerID;
        int _officeEnabled;
        /// <summary>
        /// Null unless the key has an ExpiryDate entry; Expiry and ExpiryDateAsLong read .Value and
        /// throw InvalidOperationException when it is null, so check ExpiryStored first.
        /// </summary>
        long? _expiryDate;
        byte[] _licenseDetails;
        /// <summary>
        /// Set to 1 only when an ExpiryDate entry is parsed; otherwise it keeps its default of 0.
        /// </summary>
        int _isTrueAdvantage;
        long _generatedTicks;
        string _LowestSuppportedModuleVersion;
        Version _PackageVersion;


        public Key()
        {
            _securedSettings = 1;

            _securedWorkingDirectory = 1;

            _licenseKey = "OcrKey";

            _computerID = "OcrId";

            _officeEnabled = 1;

            _expiryDate = null;

            // Date drops the time of day, so every key built on the same local day gets the same
            // default tick count.
            _generatedTicks = DateTime.Now.Date.Ticks;

            _LowestSuppportedModuleVersion = "ModVer";

            _PackageVersion = new Version();
        }

        public Key(string key)
        {
            _securedSettings = 1;

            _securedWorkingDirectory = 1;

            _licenseKey = "OcrKey";

            _computerID = "OcrKey";

            _officeEnabled = 1;

            _expiryDate = null;

            _generatedTicks = DateTime.Now.Date.Ticks;

            _LowestSuppportedModuleVersion = "ModVer";

            _PackageVersion = new Version();

            // Called after the defaults so any entry missing from the key string leaves its field
            // at the default set above.
            SetKeyValues(key);
        }

        private void SetKeyValues(string encoded)
        {
            // Restores base64 padding the key may omit: a length of 10 gives (4 - 2) % 4 = 2 '='
            // characters, and a length of 12 gives (4 - 0) % 4 = 0.
            int padding = (4 - encoded.Length % 4) % 4;

            encoded = encoded.PadRight(encoded.Length + padding, '=');

            // Throws FormatException if the padded text is not valid base64, and the exception
            // leaves the constructor.
            byte[] bytKey = Convert.FromBase64String(encoded);

            string decoded = Encoding.UTF8.GetString(bytKey);

            // Empty segments, such as one after a trailing ';', match no prefix below and are
            // skipped.
            string[] KeyValues = decoded.Split(new char[] { ';' });

            foreach (string sValue in KeyValues)
            {
                // Prefixes are tested in this order and the first match wins; Replace then strips
                // the "Name=" text to leave the value.
                if (sValue.StartsWith("ComputerId"))
                {
                    _computerID = sValue.Replace("ComputerId=", string.Empty);
                }
                else if (sValue.StartsWith("SecuredSettings"))
                {
                    // Throws FormatException if the value is not an integer.
                    _securedSettings = Convert.ToInt32(sValue.Replace("SecuredSettings=", string.Empty), System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (sValue.StartsWith("SecuredWorkingDirectory"))
                {
                    // Convert.ToBoolean accepts only "True" or "False", in any case, and throws
                    // FormatException on values such as "1".
                    _securedWorkingDirectory = Convert.ToBoolean(sValue.Replace("SecuredWorkingDirectory=", string.Empty)) ? 1 : 0;
                }
                else if (sValue.StartsWith("LicenseKey"))
                {
                    _licenseKey = sValue.Replace("LicenseKey=", string.Empty);
                }
                else if (sValue.StartsWith("GeneratedTicks"))
                {
                    _generatedTicks = Convert.ToInt64(sValue.Replace("GeneratedTicks=", string.Empty), System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (sValue.StartsWith("ExpiryDate"))
                {
                    // Any ExpiryDate entry marks the key as IsTrueAdvantage, whatever its value.
                    _isTrueAdvantage = 1;
                    // Stored as a tick count, which Expiry turns back into a DateTime.
                    _expiryDate = Convert.ToInt64(sValue.Replace("ExpiryDate=", string.Empty), System.Globalization.CultureInfo.InvariantCulture);
                }
                else if (sValue.StartsWith("LicenseDetails"))
                {
                    // The value is hex text, turned into raw bytes by StringToASCIIBytes.
                    _licenseDetails = StringToASCIIBytes(sValue.Replace("LicenseDetails=", string.Empty));
                }
                else if (sValue.StartsWith("OfficeEnabled"))
                {
                    _officeEnabled = Convert.ToBoolean(sValue.Replace("OfficeEnabled=", string.Empty)) ? 1 : 0;
                }
                else if (sValue.StartsWith("LowestSuppportedModuleVersion"))
                {
                    _LowestSuppportedModuleVersion = sValue.Replace("LowestSuppportedModuleVersion=", string.Empty);
                }
                else if (sValue.StartsWith("PackageVersion"))
                {
                    // Version parsing needs two to four numeric parts, such as "1.2.3", and throws
                    // on other text.
                    _PackageVersion = new Version(sValue.Replace("PackageVersion=", string.Empty));
                }
            }
        }

        /// <summary>
        /// Removes dashes, then reads each two-character pair as a hex byte: "1F-2a" becomes
        /// "1F2a", giving [31, 42]. An odd length after dash removal makes the last Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public byte[] StringToASCIIBytes(string v)
        {
            byte[] result;

            v = v.Replace("-", String.Empty);

            result = new byte[v.Length / 2];

            for (int idx = 0; idx < v.Length; idx += 2)
            {
                result[idx / 2] = (byte)Convert.ToInt32(v.Substring(idx, 2), 16);
            }

            return result;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_computerID", _computerID, typeof(string));
            info.AddValue("_securedSettings", _securedSettings);
            // Writes the bool from SecuredAccessToTempWorkingDirectory, not the int field.
            info.AddValue("_securedWorkingDirectory", SecuredAccessToTempWorkingDirectory);
            info.AddValue("_licenseKey", _licenseKey, typeof(string));
            info.AddValue("_LowestSuppportedModuleVersion", _LowestSuppportedModuleVersion, typeof(string));
            info.AddValue("_generatedTicks", _generatedTicks);
            // With an expiry it writes _officeEnabled as 1 and the expiry ticks; without one it
            // writes only _isTrueAdvantage as 0.
            if (_expiryDate.HasValue)
            {
                info.AddValue("_officeEnabled", 1);
                info.AddValue("_expiryDate", _expiryDate);
            }
            else
            {
                info.AddValue("_isTrueAdvantage", 0);
            }
            // May be null when the key had no LicenseDetails entry.
            info.AddValue("_licenseDetails", HashValue, typeof(byte[]));
            // Stored as text; the default new Version() writes "0.0".
            info.AddValue("_PackageVersion", _PackageVersion.ToString(), typeof(string));
        }

        /// <summary>
        /// Reads and writes the licence key field.
        /// </summary>
        public string CustomerId
        {
            get
            {
                return _licenseKey;
            }
            set
            {
                _licenseKey = value;
            }
        }

        public int SecuredSettings
        {
            get
            {
                return _securedSettings;
            }
            set
            {
                _securedSettings = value;
            }
        }

        /// <summary>
        /// Returns the array itself, so a caller that changes its bytes changes this key's data.
        /// </summary>
        public byte[] HashValue
        {
            get
            {
                return _licenseDetails;
            }
            set
            {
                _licenseDetails = value;
            }
        }

        public DateTime Expiry 
        { 
            get
            {
                return new DateTime(_expiryDate.Value);
            }
        }

        public string LowestSuppportedModuleVersion
        {
            get
            {
                return _LowestSuppportedModuleVersion;
            }
            set
            {
                _LowestSuppportedModuleVersion = value;
            }
        }

        /// <summary>
        /// Read-only view of the computer id field.
        /// </summary>
        public string CustomerName
        {
            get
            {
                return _computerID;
            }
        }

        public bool SecuredAccessToTempWorkingDirectory
        {
            get
            {
                return _securedWorkingDirectory == 1;
            }
            set
            {
                _securedWorkingDirectory = value == true ? 1 : 0;
            }
        }

        public bool IsOfficeEnabled
        {
            get
            {
                return _officeEnabled == 1;
            }
        }

        public bool IsTrueAdvantage
        {
            get
            {
                return _isTrueAdvantage == 1;
            }
        }

        public long CreationDateAsLong
        {
            get
            {
                return _generatedTicks;
            }
        }

        public long? ExpiryDateAsLong
        {
            get
            {
                // Throws when no expiry is stored, because it reads .Value.
                return _expiryDate.Value;
            }
        }

        public Version Version
        {
            get
            {
                return _PackageVersion;
            }
        }

        // Values the licence check reads
        public bool IsTrial { get; set; }

        /// <summary>
        /// Like IsTrial, parsing and GetObjectData leave it alone; it is 0 until a caller sets it.
        /// </summary>
        public int NumberConcurrentOcrs { get; set; }

        /// <summary>
        /// True only after an ExpiryDate entry was parsed.
        /// </summary>
        public bool ExpiryStored
        {
            get
            {
                return _expiryDate.HasValue;
            }
        }
    }
    #endregion
}
