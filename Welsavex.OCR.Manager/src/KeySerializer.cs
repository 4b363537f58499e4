/*
 * Writes a license Key to a file with BinaryFormatter and reads one back. Reading installs
 * AssemblyToAssemblyDeserializationBinder, which maps KeyFileGenerator.Key onto this assembly's
 * Key and refuses any type outside Key's assembly and a few core value types.
 */
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

using Welsavex.OCR.Definitions;
using Welsavex.Ocr;

namespace Welsavex.OCR.Manager
{
    internal class KeySerializer
    {
        public KeySerializer() { }

        public void SerializeObject(string filename, Key objectToSerialize)
        {
            // FileMode.Create replaces an existing file.
            Stream stream = File.Open(filename, FileMode.Create);
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Serialize(stream, objectToSerialize);
            stream.Close();
        }

        public  Key DeSerializeObject(string filename)
        {
            Key keyInfo;
            Stream stream = File.Open(filename, FileMode.Open);
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Binder = new AssemblyToAssemblyDeserializationBinder();
            // Throws InvalidCastException if the stream's root object is some other permitted
            // type.
            keyInfo = (Key)bFormatter.Deserialize(stream);
            stream.Close();
            return (keyInfo);
        }
    }
}
