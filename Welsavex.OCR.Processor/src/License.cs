/*
 * Works out which licence the processor runs under. A key is built from a string or read from
 * key.dat, and its stored SHA-256 hash is then checked against a hash of its own fields. If
 * building, reading or checking fails, or the hashes differ, the result is a trial key: customer
 * "Trial", one concurrent OCR and no hash. CheckLicenseHash changes the key in place instead of
 * returning a result.
 */
using System;
using System.IO;
using System.Text;


using System.Security.Cryptography;

namespace Welsavex.OCR.Processor
{
    internal static class License
    {

        private static byte[] GetHash(String value)
        {
            byte[] data;
            byte[] hash = null;
            data = System.Text.Encoding.ASCII.GetBytes(value);
            hash = new SHA256Managed().ComputeHash(data);

            return hash;

        }

        private static bool CompareHash(byte[] hash1, byte[] hash2)
        {
            bool ok = false;

            // Hashes of different lengths never match. The loop stops at the first differing byte,
            // so i reaches the length only when every byte is equal; for example, 32-byte hashes
            // that differ at byte 5 stop with i = 5.
            if (hash1.Length == hash2.Length)
            {
                int i = 0;
                while ((i < hash1.Length) && (hash1[i] == hash2[i]))
                {
                    i += 1;
                }

                if (i == hash1.Length)
                {
                    // The computed hash matches the expected hash.
                    ok = true;
                }
            }
            return ok;
        }



        internal static Key CreateKeyFromString(String value)
        {
            Key key;
            try
            {
                 // If the Key constructor or the hash check throws, the catch replaces the key
                 // with a fresh trial key.
                 key = new Key(value);
                 CheckLicenseHash(key);
            }
            catch (Exception)
            {
                key = new Key();
                key.CustomerId = "Trial";
                key.IsTrial = true;
                key.NumberConcurrentOcrs = 1;
                key.HashValue = null;
            }
            
            return key;
        }

        internal static Key GetKeyFromFile(String path)
        {
            // These trial values are returned unchanged when key.dat does not exist.
            Key key = new Key();
            key.CustomerId = "Trial";
            key.NumberConcurrentOcrs = 1;
            key.IsTrial = true;
         
            // The path is joined without a separator, so it must end with one: "data/" gives
            // "data/key.dat".
            String keyfile = path + "key.dat";
            if (File.Exists(keyfile))
            {
                try
                {
                    KeySerializer ser = new KeySerializer();
                    key = ser.DeSerializeObject(keyfile);
                    CheckLicenseHash(key);
                }
                catch(Exception)
                {
                    key = new Key();
                    key.CustomerId = "Trial";
                    key.IsTrial = true;
                    key.NumberConcurrentOcrs = 1;
                    key.HashValue = null;
                }
            }

            return key;

        }

        private static void CheckLicenseHash(Key key)
        {

            // A null stored hash makes CompareHash throw on Length, and both callers turn that
            // exception into a trial key.
            byte[] keyHash = key.HashValue;

            // Each field's default string form is appended with no separator, so the order here
            // must match the one used when the stored hash was made.
            string ser = key.CustomerId + key.CreationDateAsLong + key.CustomerName + key.NumberConcurrentOcrs + key.IsTrial;

            // The expiry value is added only when one is stored, so keys with and without an
            // expiry hash differently.
            if (key.ExpiryStored)
            {
                ser = ser + key.ExpiryDateAsLong;
            }

            ser = ser + key.Version;

            byte[] calcHash = GetHash(ser);

            if (!CompareHash(keyHash, calcHash))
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
