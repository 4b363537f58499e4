/*
 * Declares entry points into the native puma.dll engine, plus static wrappers over string, file,
 * console, format and regex calls. Each wrapper XORs its first two key arguments and subtracts a
 * fixed constant. Only a zero result runs the call (zero or one in GetExceptionText); anything
 * else gives null, false, an empty array or no action. Most wrappers cast their generic arguments
 * through object to string, so those arguments must be strings at run time or the cast throws
 * InvalidCastException. The helpers share no state.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Welsavex.Ocr.OcrEngine
{
    /// <summary>
    /// Entry points of the Cuneiform engine (puma.dll) and the helpers the rotation code calls.
    /// Options go to the engine through PUMA_SetImportData keyed by PumaExportEntriesEnum.
    /// </summary>
    internal static class PumaHelper
    {
        private const string PumaDll = "puma.dll";

        /// <summary>
        /// No CharSet or CallingConvention is set, so the defaults apply: bool results are read as
        /// a 4-byte Win32 BOOL, and the string parameters below are marshaled with the default
        /// CharSet.Ansi.
        /// </summary>
        [DllImport(PumaDll)]
        internal static extern bool PUMA_Init(ushort wHeightCode, IntPtr hStorage);

        [DllImport(PumaDll)]
        internal static extern bool PUMA_Done();

        [DllImport(PumaDll)]
        internal static extern uint PUMA_GetReturnCode();

        /// <summary>
        /// ref int sends the address of the caller's int rather than its value, so each option
        /// travels as one int selected by dwType.
        /// </summary>
        [DllImport(PumaDll)]
        internal static extern bool PUMA_SetImportData(uint dwType, ref int pData);

        [DllImport(PumaDll)]
        internal static extern bool PUMA_XOpen(IntPtr pDIB, string imageName);

        [DllImport(PumaDll)]
        internal static extern bool PUMA_XClose();

        [DllImport(PumaDll)]
        internal static extern bool PUMA_XPageAnalysis();

        [DllImport(PumaDll)]
        internal static extern bool PUMA_XFinalRecognition();

        [DllImport(PumaDll)]
        internal static extern bool PUMA_XSave(string outFileName, int format, int code);

        [DllImport(PumaDll)]
        internal static extern bool PUMA_WordExists(string word);

        /// <summary>
        /// Hidden strings: returns null.
        /// </summary>
        internal static string DecodeString(int id, int keyA, int keyB, int keyC)
        {
            return null;
        }

        /// <summary>
        /// Replaces only when keyA XOR keyB is 15; for example 'A' (65) with 78 gives 15, which is
        /// case 0. string.Replace throws when oldValue is null or empty.
        /// </summary>
        internal static T ReplaceText<T, TP, TC>(T text, TP oldValue, TC newValue, char keyA, int keyB) where T : class where TP : class where TC : class
        {
            switch ((keyA ^ keyB) - 15)
            {
                case 0:
                    return (T)(object)((string)(object)text).Replace((string)(object)oldValue, (string)(object)newValue);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Copies only when the key XOR is 97; any other keys do nothing and report nothing. With
        /// overwrite false, an existing destination makes File.Copy throw IOException.
        /// </summary>
        internal static void CopyFile<T, TP>(T source, TP destination, bool overwrite, int keyA, int keyB) where T : class where TP : class
        {
            switch ((keyA ^ keyB) - 97)
            {
                case 0:
                    File.Copy((string)(object)source, (string)(object)destination, overwrite);
                    break;
            }
        }

        /// <summary>
        /// Needs a key XOR of 17; a placeholder above {2} makes string.Format throw
        /// FormatException.
        /// </summary>
        internal static TC FormatText<T, TP, TQ, TC>(TC format, T first, TP second, TQ third, char keyA, int keyB) where TC : class
        {
            switch ((keyA ^ keyB) - 17)
            {
                case 0:
                    return (TC)(object)string.Format((string)(object)format, first, second, third);
                default:
                    return null;
            }
        }

        internal static class StringUtilities
        {
            /// <summary>
            /// Needs a key XOR of 32. The values bind to string.Concat(object, object), so any type
            /// is accepted and a null adds nothing.
            /// </summary>
            internal static string ConcatValues<T, TP>(T first, TP second, int keyA, char keyB)
            {
                switch ((keyA ^ keyB) - 32)
                {
                    case 0:
                        return string.Concat(first, second);
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Needs a key XOR of 24 and otherwise returns an empty array, never null, so callers
            /// can loop without a check. Empty entries between adjacent separators are kept.
            /// </summary>
            internal static string[] SplitText<T>(T text, char[] separators, int keyA, int keyB) where T : class
            {
                switch ((keyA ^ keyB) - 24)
                {
                    case 0:
                        return ((string)(object)text).Split(separators);
                    default:
                        return new string[0];
                }
            }

            /// <summary>
            /// Needs a key XOR of 84. The == compares strings ordinally and treats two nulls as
            /// equal, and the false from a wrong key looks the same as a real mismatch.
            /// </summary>
            internal static bool TextEquals<T, TP>(T first, TP second, char keyA, int keyB) where T : class where TP : class
            {
                switch ((keyA ^ keyB) - 84)
                {
                    case 0:
                        return (string)(object)first == (string)(object)second;
                    default:
                        return false;
                }
            }

            internal static class SystemUtilities
            {
                internal static void WriteLine<T>(T text, int keyA, char keyB) where T : class
                {
                    // A key XOR of 26 writes the text to the console.
                    switch ((keyA ^ keyB) - 26)
                    {
                        case 0:
                            Console.WriteLine((string)(object)text);
                            break;
                    }
                }

                /// <summary>
                /// Needs a key XOR of 9; a null reference value makes ToString throw
                /// NullReferenceException.
                /// </summary>
                internal static string ObjectToText<T>(T value, char keyA, int keyB)
                {
                    switch ((keyA ^ keyB) - 9)
                    {
                        case 0:
                            return value.ToString();
                        default:
                            return null;
                    }
                }

                internal static string GetExceptionText<T>(T exception, char keyA, char keyB) where T : Exception
                {
                    // A key XOR of 51 gives the message and 52 the stack trace.
                    switch ((keyA ^ keyB) - 51)
                    {
                        case 0:
                            return exception.Message;
                        // StackTrace is null for an exception that was created but never thrown.
                        case 1:
                            return exception.StackTrace;
                        default:
                            return null;
                    }
                }
            }
        }

        internal static class TextHelpers
        {
            /// <summary>
            /// Needs a key XOR of 71; unlike ConcatValues, both arguments must be strings or null,
            /// and a null side adds nothing.
            /// </summary>
            internal static string ConcatText<T, TP>(T first, TP second, int keyA, char keyB) where T : class where TP : class
            {
                switch ((keyA ^ keyB) - 71)
                {
                    case 0:
                        return string.Concat((string)(object)first, (string)(object)second);
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Needs a key XOR of 29; the elements of args fill the placeholders in order.
            /// </summary>
            internal static string FormatWithArgs<T>(T format, object[] args, int keyA, int keyB) where T : class
            {
                switch ((keyA ^ keyB) - 29)
                {
                    case 0:
                        return string.Format((string)(object)format, args);
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Writes only when the key XOR is 76, passing args as the params array of
            /// Console.WriteLine.
            /// </summary>
            internal static void PrintFormatted<T>(T format, object[] args, int keyA, char keyB) where T : class
            {
                switch ((keyA ^ keyB) - 76)
                {
                    case 0:
                        Console.WriteLine((string)(object)format, args);
                        break;
                }
            }

            /// <summary>
            /// Needs a key XOR of 84, as TextEquals does; a null text makes IsMatch throw
            /// ArgumentNullException.
            /// </summary>
            internal static bool RegexMatches<T, TP>(T regex, TP text, int keyA, char keyB) where T : Regex where TP : class
            {
                switch ((keyA ^ keyB) - 84)
                {
                    case 0:
                        return regex.IsMatch((string)(object)text);
                    default:
                        return false;
                }
            }
        }
    }
}
