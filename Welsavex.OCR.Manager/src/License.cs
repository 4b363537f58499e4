/*
 * Builds the license Key from a string or from key.dat, and checks it by recomputing a SHA-256
 * over its fields against the stored HashValue. Any exception while reading or checking, and any
 * mismatch, leaves a trial key: CustomerId "Trial", IsTrial true, one concurrent OCR and no hash.
 * Without key.dat, the file path returns that trial key directly.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;

using Welsavex.OCR.Definitions;
using Welsavex.Ocr;

namespace Welsavex.OCR.Manager
{
    internal static class License
    {
        private static byte[] GetHash(string value)
        {
            // Convert the input string to a byte array and compute the hash.
            byte[] data;
            byte[] hash = null;
            // ASCII encoding turns any non-ASCII character, for example in a customer name, into
            // '?' before hashing.
            data = Encoding.ASCII.GetBytes(value);
            hash = new SHA256Managed().ComputeHash(data);

            return hash;
        }

        private static bool CompareHash(byte[] hash1, byte[] hash2)
        {
            bool result = false;
            if (hash1.Length == hash2.Length)
            {
                int i = 0;
                // Stops at the first differing byte. The result is true only when the lengths
                // match and the loop reaches the end.
                while ((i < hash1.Length) && (hash1[i] == hash2[i]))
                {
                    i += 1;
                }
                if (i == hash1.Length)
                {
                    result = true;
                }
            }
            return result;
        }

        internal static Key CreateKeyFromString(string value)
        {
            Key Key;

            try
            {
                Key = new Key(value);
                CheckLicenseHash(Key);
            }
            catch (System.Exception)
            {
                Key = new Key();
                Key.CustomerId = "Trial";
                Key.IsTrial = true;
                Key.NumberConcurrentOcrs = 1;
                Key.HashValue = null;
            }
            return Key;
        }

        internal static Key GetKeyFromFile(string path)
        {
            Key Key = new Key();
            Key.CustomerId = "Trial";
            Key.NumberConcurrentOcrs = 1;
            Key.IsTrial = true;
            string filename = path + "key.dat";

            if (File.Exists(filename))
            {
                try
                {
                    KeySerializer ser = new KeySerializer();
                    Key = ser.DeSerializeObject(filename);

                    CheckLicenseHash(Key);
                }
                catch (System.Exception)
                {
                    Key = new Key();
                    Key.CustomerId = "Trial";
                    Key.IsTrial = true;
                    Key.NumberConcurrentOcrs = 1;
                    Key.HashValue = null;
                }
            }
            return Key;
        }

        private static void CheckLicenseHash(Key key)
        {
            byte[] keyHash = key.HashValue;

            // The fields are joined in a fixed order using their default string forms, with
            // IsTrial giving "True" or "False". Example: CustomerId "A", creation 5, name "B", 2
            // OCRs and not trial give "A5B2False", followed by the expiry when ExpiryStored and
            // then the Version.
            string hashValue = key.CustomerId + key.CreationDateAsLong + key.CustomerName + key.NumberConcurrentOcrs + key.IsTrial;
            if (key.ExpiryStored)
            {
                hashValue = hashValue + key.ExpiryDateAsLong;
            }
            hashValue = hashValue + key.Version;

            byte[] customerHash = GetHash(hashValue);

            // A key with no HashValue throws here, and both callers turn that into the same trial
            // key. A mismatch does not throw; the key is downgraded in place instead.
            if (!CompareHash(keyHash, customerHash))
            {
                Console.WriteLine("Key mis-match!");
                key.CustomerId = "Trial";
                key.IsTrial = true;
                key.NumberConcurrentOcrs = 1;
                key.HashValue = null;
            }
        }

    }
}
