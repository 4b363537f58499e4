/// <summary>
/// Holds string and file helpers that each make one standard .NET call (IndexOf, File.WriteAllText,
/// File.ReadAllText, Remove, Concat or IndexOf from a start index). The call runs only when key XOR
/// salt equals the number subtracted in its switch; otherwise the helper returns -1, returns null
/// or does nothing. The generic arguments are cast to string, so a non-string argument throws
/// InvalidCastException. DecodeString returns null for every input.
/// </summary>
internal sealed class StringDecoder
{
    // Hidden strings (the RTF markers and pieces RtfWriter merges pages with): not decoded, so
    // every one is null.
    internal static string DecodeString(int key, int salt, string text)
    {
        return null;
    }

    internal static int IndexOfText<T0, T1>(T0 text, T1 value, char salt, char key) where T0 : class where T1 : class
    {
        // Searches only when key XOR salt is 57. Any other pair gives -1, the same value IndexOf
        // returns when the value is absent.
        switch ((key ^ salt) - 57)
        {
            case 0:
                return ((string)(object)text).IndexOf((string)(object)value);
            default:
                return -1;
        }
    }

    internal static void WriteTextFile<T0, T1, T2>(T1 path, T2 text, T0 encoding, char salt, int key) where T0 : System.Text.Encoding where T1 : class where T2 : class
    {
        // Writes only when key XOR salt is 37; any other pair returns with no file written.
        switch ((key ^ salt) - 37)
        {
            case 0:
                System.IO.File.WriteAllText((string)(object)path, (string)(object)text, encoding);
                break;
        }
    }

    internal sealed class TextFileOps
    {
        internal static string ReadTextFile<T0, T1>(T1 path, T0 encoding, int key, int salt) where T0 : System.Text.Encoding where T1 : class
        {
            // Reads only when key XOR salt is 92; any other pair returns null without touching the
            // file.
            switch ((key ^ salt) - 92)
            {
                case 0:
                    return System.IO.File.ReadAllText((string)(object)path, encoding);
                default:
                    return null;
            }
        }

        internal static string RemoveText<T0>(T0 text, int index, int count, int key, char salt) where T0 : class
        {
            // Removes count characters from index only when key XOR salt is 46; any other pair
            // returns null.
            switch ((key ^ salt) - 46)
            {
                case 0:
                    return ((string)(object)text).Remove(index, count);
                default:
                    return null;
            }
        }

        internal static string ConcatText<T0, T1>(T0 first, T1 second, int key, int salt) where T0 : class where T1 : class
        {
            // Joins the two values only when key XOR salt is 26; any other pair returns null.
            switch ((key ^ salt) - 26)
            {
                case 0:
                    return string.Concat(first, second);
                default:
                    return null;
            }
        }
    }

    internal sealed class SubstringSearch
    {
        internal static int FindSubstring<T0, T1>(T0 text, T1 value, int start, char salt, int key) where T0 : class where T1 : class
        {
            // Searches from start only when key XOR salt is 12; any other pair returns -1.
            switch ((key ^ salt) - 12)
            {
                case 0:
                    return ((string)(object)text).IndexOf((string)(object)value, start);
                default:
                    return -1;
            }
        }
    }
}
