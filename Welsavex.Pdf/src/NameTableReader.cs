/*
 * Static reading state shared by every caller: reader, byte buffers, entry count, offset and
 * names.
 */
using System.Collections.Generic;
using System.IO;

internal static class NameTableReader
{
    /// <summary>
    /// Capacity 71 only presizes the dictionary; more entries still fit.
    /// </summary>
    static readonly Dictionary<int, string> nameTable = new Dictionary<int, string>(71);
    private static BinaryReader reader;
    private static byte[] headerBytes;
    private static short entryCount;
    private static int dataOffset;
    private static byte[] recordBytes;
}
