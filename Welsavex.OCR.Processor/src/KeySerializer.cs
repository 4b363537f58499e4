/*
 * Writes a Key to a file with BinaryFormatter and reads it back. Reads go through the binder, so
 * only types from this assembly resolve.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Welsavex.OCR.Processor
{
	internal class KeySerializer
	{
		public void SerializeObject(string filename, Key objectToSerialize)
		{
			// FileMode.Create replaces any existing file.
			using (Stream stream = File.Open(filename, FileMode.Create))
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(stream, objectToSerialize);
				stream.Close();
			}
		}

		public Key DeSerializeObject(string filename)
		{
			Key result;
			using (Stream stream = File.Open(filename, FileMode.Open))
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Binder = new AssemblyToAssemblyDeserializationBinder();
				// The cast throws if the file holds some other type from this assembly.
				result = (Key)binaryFormatter.Deserialize(stream);
				stream.Close();
			}
			return result;
		}
	}
}
