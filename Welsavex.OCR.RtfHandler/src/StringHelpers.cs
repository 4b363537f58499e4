/// <summary>
/// Wraps string, file-existence and encoding calls behind a numeric gate: each method computes key
/// XOR salt, subtracts a fixed offset, and makes its call only when the result is zero. Any other
/// result returns a fallback such as false, null, 0, -1 or '\0'. Generic arguments are cast through
/// object to string, so a non-string argument that passes the gate throws InvalidCastException. A
/// nested class also holds a DocumentState record whose fields have no behaviour of their own.
/// </summary>
internal sealed class StringHelpers
{
    internal static bool AreStringsEqual<T0, T1>(T0 first, T1 second, int key, char salt) where T0 : class where T1 : class
    {
        // Two results pass here. With salt '\0', key 57 gives 0 (inequality) and key 58 gives 1
        // (equality). Key 59 gives 2 and falls to false.
        switch ((key ^ salt) - 57)
        {
            case 0:
                return (string)(object)first != (string)(object)second;
            case 1:
                // The casts select the string operators, so both comparisons are by value, not by
                // reference.
                return (string)(object)first == (string)(object)second;
            default:
                return false;
        }
    }

    internal static string ReplaceText<T0, T1, T2>(T0 text, T1 oldText, T2 newText, int key, char salt) where T0 : class where T1 : class where T2 : class
    {
        switch ((key ^ salt) - 26)
        {
            case 0:
                return ((string)(object)text).Replace((string)(object)oldText, (string)(object)newText);
            default:
                return null;
        }
    }

    internal static char[] ConvertToCharArray<T0>(T0 text, int key, int salt) where T0 : class
    {
        switch ((key ^ salt) - 42)
        {
            case 0:
                return ((string)(object)text).ToCharArray();
            default:
                return null;
        }
    }

    internal static char ParseChar<T0>(T0 text, int key, int salt) where T0 : class
    {
        switch ((key ^ salt) - 42)
        {
            case 0:
                // char.Parse throws unless the string is exactly one character long.
                return char.Parse((string)(object)text);
            default:
                return '\0';
        }
    }

    internal sealed class FileHelpers
    {
        internal static bool FileExists<T0>(T0 path, int key, char salt) where T0 : class
        {
            switch ((key ^ salt) - 17)
            {
                case 0:
                    return System.IO.File.Exists((string)(object)path);
                default:
                    return false;
            }
        }

        /// <summary>
        /// The parameter order here is salt then key, the reverse of the other methods, so callers
        /// must swap them.
        /// </summary>
        internal static System.Text.Encoding GetDefaultEncoding(char salt, int key)
        {
            switch ((key ^ salt) - 66)
            {
                case 0:
                    // Encoding.Default is the system ANSI code page on .NET Framework and UTF-8 on
                    // .NET Core.
                    return System.Text.Encoding.Default;
                default:
                    return null;
            }
        }

        internal static int GetLength<T0>(T0 text, int key, int salt) where T0 : class
        {
            switch ((key ^ salt) - 15)
            {
                case 0:
                    return ((string)(object)text).Length;
                default:
                    return 0;
            }
        }

        internal static string ConcatStrings<T0, T1>(T0 first, T1 second, int key, int salt) where T0 : class where T1 : class
        {
            switch ((key ^ salt) - 2)
            {
                case 0:
                    return (string)(object)first + (string)(object)second;
                default:
                    return null;
            }
        }

        internal static int LastIndexOfChar<T0>(T0 text, char value, int key, char salt) where T0 : class
        {
            switch ((key ^ salt) - 31)
            {
                case 0:
                    return ((string)(object)text).LastIndexOf(value);
                default:
                    // This fallback equals the "not found" result, so callers cannot tell a failed
                    // gate from a missing character.
                    return -1;
            }
        }

        internal static string JoinStrings(string[] parts, int key, int salt)
        {
            switch ((key ^ salt) - 50)
            {
                case 0:
                    // string.Concat treats null elements as empty strings.
                    return string.Concat(parts);
                default:
                    return null;
            }
        }

        internal static string ToText<T0>(T0 value, int key, int salt) where T0 : class
        {
            switch ((key ^ salt) - 54)
            {
                case 0:
                    // A null value that passes the gate throws NullReferenceException here.
                    return value.ToString();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Every field starts null; Entries must be assigned a dictionary before it is used.
        /// </summary>
        internal sealed class DocumentState
        {
            internal System.Collections.Generic.Dictionary<int, string> Entries;
            internal string Body;
            internal string Destination;
            internal string Header;

            internal DocumentState()
            {
            }
        }
    }
}
