/*
 * Wraps iTextSharp and framework calls in small generic helpers that take extra char, short or int
 * arguments. In K and J, the XOR of those extra arguments minus a constant picks the operation,
 * and any other value gives 0 or false. The other helpers ignore the extra arguments and forward
 * to PdfDictionary, PdfNumber, ArrayList, File.Copy or Object.Equals. The nested class P fills
 * static arrays in its static constructor, and its O method returns null for every input.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Welsavex.PdfToImageOD
{
	internal sealed class JU
	{
		/// <summary>
		/// The selector is (key ^ code) - 112. A value of 0 returns Width, 1 returns Height, and
		/// anything else returns 0. For example, code 0 and key 113 give 113 - 112 = 1, so the
		/// result is Height.
		/// </summary>
		internal static float K<T0>(T0 rectangle, short code, int key) where T0 : Rectangle
		{
			switch ((key ^ code) - 112)
			{
				case 0:
					return rectangle.Width;
				case 1:
					return rectangle.Height;
				default:
					return 0f;
			}
		}

		internal static PdfObject W<T0, T1>(T1 dictionary, T0 name, char code, short key) where T0 : PdfName where T1 : PdfDictionary
		{
			return dictionary.Get(name);
		}

		internal static bool F<T0, T1>(T0 dictionary, T1 name, char code, int key) where T0 : PdfDictionary where T1 : PdfName
		{
			return dictionary.Contains(name);
		}

		/// <summary>
		/// Both arguments are cast to string, so other reference types throw InvalidCastException.
		/// The selector is (code ^ key) - 55. A value of 0 tests for a substring, 1 tests for exact
		/// equality, and anything else returns false. For example, code '7' (55) and key '\0' give
		/// 0, so the call is Contains.
		/// </summary>
		internal static bool J<T0, T1>(T0 text, T1 value, char code, char key) where T0 : class where T1 : class
		{
			switch ((code ^ key) - 55)
			{
				case 0:
					return ((string)(object)text).Contains((string)(object)value);
				case 1:
					return ((string)(object)text).Equals((string)(object)value);
				default:
					return false;
			}
		}

		/// <summary>
		/// The code and key arguments are ignored. File.Copy throws IOException if the destination
		/// exists and overwrite is false.
		/// </summary>
		internal static void S<T0, T1>(T1 source, T0 destination, bool overwrite, char code, int key) where T0 : class where T1 : class
		{
			File.Copy((string)(object)source, (string)(object)destination, overwrite);
		}

		internal sealed class P
		{
			private static readonly Array X;

			private static readonly Array K;

			private static readonly Array S;

			/// <summary>
			/// The strings are hidden: none is decoded here, so every id answers null.
			/// </summary>
			internal static string O(Assembly assembly, int id, int salt)
			{
				return null;
			}

			/// <summary>
			/// Copies the keys into a new list, so later changes to the dictionary do not change
			/// the returned collection.
			/// </summary>
			internal static ICollection H<T0>(T0 dictionary, int code, char key) where T0 : PdfDictionary
			{
				return new System.Collections.Generic.List<PdfName>(dictionary.Keys);
			}

			/// <summary>
			/// Equals is called on first, so a null first throws NullReferenceException.
			/// </summary>
			internal static bool M<T0, T1>(T1 first, T0 second, short code, int key)
			{
				return ((object)first).Equals((object)second);
			}

			internal static int C<T0>(T0 number, char code, int key) where T0 : PdfNumber
			{
				return number.IntValue;
			}

			/// <summary>
			/// An index outside the list makes ArrayList throw ArgumentOutOfRangeException.
			/// </summary>
			internal static object A<T0>(T0 list, int index, short code, int key) where T0 : ArrayList
			{
				return list[index];
			}

			/// <summary>
			/// Runs once before P is first used. It fills K with a fixed character table, S with
			/// twelve null slots and X with eight characters.
			/// </summary>
			static P()
			{
				K = new char[] { '퍄', '퍁', '퍄', '켿', '쀨', '\uD964', '\uF1E0', '쒄', 'ᰎ', 'ᰇ', 'ᰏ', 'ெ', 'པ', '⡽', 'ຼ', 'q', 'ཏ', 'ᘒ', '㺟', '௩', '⮗', '⮓', '⮕', '㣝', 'Ὸ', '㤯', '㟁', '畯', '略', '畬', '椐', '明', '罄', '埍', '抧', '昕', '䄫', '柮', '椿', '晅', '뷛', '뷜', '뷟', '覺', '꼻', 'ꆺ', '껳', '럢', '鼪', 'ꨍ', '栭', '栯', '栨', '筼', '戫', '\uDF4E', '\uDF4C', '\uDF48', '좑', '찤', '懫', '懩', '懬', '獮', '綴', '뙌', '뙈', '뙄', 'ꨰ', 'ꔭ', '뱸', '钣', '\uF707', '\uF70A', '\uF70E', '\uEB7B', '\uE46B', 'ﴷ', '헨', '\uE09B', '\uE409', '쌫', '\uE5E6', '\uEB2D', '\uE467', 'ﴤ', '햧', '\uE0FA', '㖏', '㖏', '㖅', '猪', '晴', '精', '칯', '\uE8A0', '\uE66D', '\uE943' };
				S = new string[12];
				X = new char[] { 'K', 'E', 'Y', '_', 'H', 'E', 'R', 'E' };
			}
		}
	}
}
