/*
 * Holds licence details, either the field defaults of a trial key or values parsed from an encoded
 * key string. The string constructor runs Deserialize, which fills private fields that the
 * properties then expose and GetObjectData writes out for .NET serialization. Integer fields hold
 * booleans as 1 or 0, and the bool properties convert them. The nullable expires field records
 * whether an expiry entry was present, and Valid, ExpiryStored and the expiry getters depend on
 * it.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.Globalization;

namespace Welsavex.OCR.Manager
{
    [Serializable]
    internal class Key : ISerializable
    {
        private int result = 1;
        private int clientCode = 1;
        private string credits = "Thank you for choosing Welsavex";
        private string customer = "Welsavex";
        private int publicCode = 1;
        /// <summary>
        /// Stays null unless the key string has an Expires entry, so null means no expiry was
        /// supplied.
        /// </summary>
        private long? expires = null;
        private byte[] key;
        private int exists = 0;
        private long customerID;
        private string desktopInstance = "";
        private Version vers = new Version();

        // Constructor for the trial key
        public Key ()
        {
        }

        // Constructor for deserialize
        public Key (string keyString)
        {
            Deserialize(keyString);
        }

        // Parse key from string
        private void Deserialize (string keyString)
        {
            // Restores base64 padding that may have been stripped: a 10-character string gives (4
            // - 2) % 4 = 2 '=' characters, while a 12-character string gives (4 - 0) % 4 = 0.
            int pad = (4 - keyString.Length % 4) % 4;
            keyString = keyString.PadRight(keyString.Length + pad, '=');
            byte[] enc = Convert.FromBase64String(keyString);
            string desKey = Encoding.ASCII.GetString(enc);
            // The decoded text is a list of Name=value entries separated by ';'. Entries with no
            // recognised prefix are ignored, and a repeated name keeps its last value.
            string[] kv = desKey.Split(';');
            foreach (string s in kv)
            {
                if (s.StartsWith("Expires="))
                {
                    // Finding an expiry is what makes Valid return true.
                    exists = 1;
                    expires = Convert.ToInt64(s.Replace("Expires=", ""), CultureInfo.InvariantCulture);
                }
                if (s.StartsWith ("Sign="))
                    key = parseHexString(s.Replace("Sign=", ""));
                if (s.StartsWith("Credits="))
                    credits = s.Replace("Credits=", "");

                if (s.StartsWith("Customer="))
                    customer = s.Replace("Customer=", "");

                // Convert.ToBoolean accepts "True" or "False" in any letter case and throws on
                // anything else.
                if (s.StartsWith("Result="))
                    result = Convert.ToBoolean(s.Replace("Result=", ""), CultureInfo.InvariantCulture) ? 1 : 0;

                if (s.StartsWith("IsPublic="))
                    publicCode = Convert.ToBoolean(s.Replace("IsPublic=", ""), CultureInfo.InvariantCulture) ? 1 : 0;

                // PublicCode= fills clientCode (the ClientCode property), while IsPublic= fills
                // publicCode.
                if (s.StartsWith("PublicCode="))
                    clientCode = Convert.ToInt32(s.Replace("PublicCode=", ""), CultureInfo.InvariantCulture);
                if (s.StartsWith("CustomerID="))
                    customerID = Convert.ToInt64(s.Replace("CustomerID=", ""), CultureInfo.InvariantCulture);
                if (s.StartsWith("InstanceProtection="))
                    desktopInstance = s.Replace("InstanceProtection=", "");
                if (s.StartsWith("productVersion="))
                    vers = new Version(s.Replace("productVersion=", ""));
            }
        }

        // Convert hex string to byte array
        public byte[] parseHexString(string hex)
        {
            hex = hex.Replace(" ", "");
            // Each pair of hex digits gives one byte, so "0A FF" becomes "0AFF" and then { 0x0A,
            // 0xFF }.
            byte[] ret = new byte[hex.Length / 2];

            for (int i = 0; i < hex.Length; i += 2)
                ret[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);

            return ret;
        }

        // Get object data for serialization
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Customer", customer);
            // Expires is left out entirely when no expiry was parsed, rather than being written as
            // null.
            if (expires.HasValue)
                info.AddValue("Expires", expires);
            info.AddValue("Sign", key);
            info.AddValue("Product", desktopInstance);
            info.AddValue("Result", Result);
            info.AddValue("Credits", credits);
            info.AddValue("Vers", vers.ToString());
            info.AddValue("PublicCode", clientCode);
            info.AddValue("Exists", exists);
            info.AddValue("CustomerID", customerID);
        }

        // Properties
        public string CustomerName
        {
            get { return customer; }
            set { customer = value; }
        }
        public int ClientCode
        {
            get { return clientCode; }
            set { clientCode = value; }
        }
        public byte[] HashValue
        {
            get { return key; }
            set { key = value; }
        }
        public DateTime Expires
        {
            // The stored long is treated as DateTime ticks. Reading .Value throws
            // InvalidOperationException when no expiry was parsed, so check ExpiryStored first.
            get { return new DateTime(expires.Value); }
        }
        public string ProductName
        {
            get { return desktopInstance; }
            set { desktopInstance = value; }
        }
        public string Credits
        {
            get { return credits; }
        }
        public bool Valid
        {
            get { return exists == 1; }
        }
        public bool Result
        {
            get { return result == 1; }
            set
            {
                if (value == true)
                    result = 1;
                else
                    result = 0;
            }
        }
        public bool IsPublic
        {
            get { return publicCode == 1; }
            set
            {
                if (value == true)
                    publicCode = 1;
                else
                    publicCode = 0;
            }
        }
        public long CustomerID
        {
            get { return customerID; }
        }
        public long ExpiryDateAsLong
        {
            get { return expires.Value; }
        }
        public Version Version
        {
            get { return vers; }
        }

        // Values the licence check reads
        public string CustomerId { get; set; }
        public bool IsTrial { get; set; }
        public int NumberConcurrentOcrs { get; set; }
        public long CreationDateAsLong { get; }
        /// <summary>
        /// Guard for Expires and ExpiryDateAsLong, which both need a parsed expiry.
        /// </summary>
        public bool ExpiryStored
        {
            get { return expires.HasValue; }
        }
    }
}
