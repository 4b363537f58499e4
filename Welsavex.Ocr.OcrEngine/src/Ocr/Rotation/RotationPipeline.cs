/*
 * Decides how a scanned page is oriented from OCR word statistics, and rotates or converts image
 * files through native functions in welsaveximage.dll. ScanPageMatches splits OCR text into words,
 * checks each word against a dictionary and three ordered regex sets, and leaves found and failure
 * counts in static fields. IsBadOrUnknownUsingLookup and RotateDecision then turn such counts into
 * a verdict or a numeric code. The Rotate*Checked and SaveImageChecked wrappers call the native
 * code, log according to verbosity bits, rethrow exceptions and throw FileNotFoundException when
 * the output file is missing or empty. Every threshold, pattern set and count is a static field,
 * so all callers share them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Welsavex.Ocr.OcrEngine;

namespace Ocr.Rotation
{
	/// <summary>
	/// Every member is static, so there is no per-instance state. The static constructor supplies
	/// the defaults that the setters below overwrite.
	/// </summary>
	internal sealed class RotationPipeline
	{
		/// <summary>
		/// Native entry points take file paths and return an int code. The checked wrappers treat
		/// -1 and -2 from the rotate calls as failure.
		/// </summary>
		[DllImport("welsaveximage.dll")]
		private static extern int leptonicaRotateGroup4(string inImage, string outf, int rotation);

		[DllImport("welsaveximage.dll")]
		private static extern int leptonicaRotateBMP(string inImage, string outf, int rotation);

		[DllImport("welsaveximage.dll")]
		private static extern int leptonicaRotateJPEG(string inImage, string outf, int rotation);

		[DllImport("welsaveximage.dll")]
		private static extern int leptonicaSaveBMPAsGroup4TIFF(string inf, string outf);

		[DllImport("welsaveximage.dll")]
		private static extern int leptonicaSaveBMPAsJPEG(string inf, string outf);

		/// <summary>
		/// DetectFlipState returns the result of this native call unchanged.
		/// </summary>
		[DllImport("welsaveximage.dll")]
		private static extern int flipDetect(string inImage);

		internal static void SetWordMatchThreshold(double value)
		{
			// wordMatchThreshold is the percentage cut-off used by IsBadOrUnknownUsingLookup.
			wordMatchThreshold = value;
		}

		/// <summary>
		/// Returns the stored array itself, not a copy, so changing its elements changes later
		/// scans.
		/// </summary>
		internal static Regex[] GetGoodPatterns()
		{
			return goodPatterns;
		}

		internal static void SetGoodPatterns(Regex[] value)
		{
			// Replaces the whole set. ScanPageMatches reads Length of this array, so a null value
			// throws there. Order matters because the first matching pattern wins.
			goodPatterns = value;
		}

		internal static Regex[] GetOkPatterns()
		{
			return okPatterns;
		}

		internal static void SetOkPatterns(Regex[] value)
		{
			// Same rules as SetGoodPatterns. This set is tried only after no good pattern matched.
			okPatterns = value;
		}

		internal static Regex[] GetBadPatterns()
		{
			return badPatterns;
		}

		internal static void SetBadPatterns(Regex[] value)
		{
			// This set is tried last, only for words that matched no good or OK pattern.
			badPatterns = value;
		}

		internal static int GetMinWordLength()
		{
			return minWordLength;
		}

		internal static void SetMinWordLength(int value)
		{
			// This threshold is the minimum length of a word for that word to count and to
			// be checked against the patterns.
			minWordLength = value;
		}

		internal static double GetMinConfidence()
		{
			return minConfidence;
		}

		internal static void SetMinConfidence(double value)
		{
			// minConfidence takes part in two tests in RotateDecision: the acceptance ratio test
			// uses ">" and the return-0 test uses ">=".
			minConfidence = value;
		}

		internal static double GetUpperThreshold()
		{
			return upperThreshold;
		}

		internal static void SetUpperThreshold(double value)
		{
			// Compared in RotateDecision with matchShare, which is the 180 count divided by the
			// total words.
			upperThreshold = value;
		}

		internal static double GetLowerThreshold()
		{
			return lowerThreshold;
		}

		internal static void SetLowerThreshold(double value)
		{
			// Used only in the return-3 test of RotateDecision. A words-per-match ratio above it
			// returns 3.
			lowerThreshold = value;
		}

		internal static int GetMinWordCount()
		{
			return minWordCount;
		}

		internal static void SetMinWordCount(int value)
		{
			// This threshold is used as the minimum word count in both RotateDecision and
			// IsBadOrUnknownUsingLookup.
			minWordCount = value;
		}

		internal static int GetMinMatchCount()
		{
			return minMatchCount;
		}

		internal static void SetMinMatchCount(int value)
		{
			// This threshold is compared with the number of 0-pattern matches in
			// RotateDecision.
			minMatchCount = value;
		}

		internal static int GetMinWordCountForRatio()
		{
			return minWordCountForRatio;
		}

		internal static void SetMinWordCountForRatio(int value)
		{
			// This threshold is the minimum word count for the second acceptance test in
			// RotateDecision.
			minWordCountForRatio = value;
		}

		public static int GetFoundCount()
		{
			// Holds the count from the last ScanPageMatches call that had at least one word. One
			// value is shared by every caller.
			return foundCount;
		}

		public static int GetFailureCount()
		{
			return failureCount;
		}

		/// <summary>
		/// Splits the OCR output into words and adds them into the caller's counters through ref.
		/// The pattern and unmatched counters are incremented and never reset here, so their
		/// starting values must be set by the caller. wordCount and missingWordCount are
		/// overwritten from the static counts.
		/// </summary>
		internal static void ScanPageMatches(string sOut, ref int goodWords, ref int okWords, ref int badWords, ref int emptyOutputs, ref int unmatchedWords, ref int wordCount, ref int missingWordCount, int verbosity)
		{
			// When any AllLevels bit is set, the minimum length and every pattern in the three
			// sets are printed before scanning.
			if ((verbosity & (int)DebugMask.AllLevels) > 0)
			{
				PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.StringUtilities.ConcatValues<object, object>(PumaHelper.DecodeString(831018393, verbosity, verbosity, 8), GetMinWordLength(), 866, '͂'), 638, 'ɤ');
				PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.DecodeString(831018471, verbosity, 10, 6), 579, 'ə');
				var good = GetGoodPatterns();
				for (var i = 0; i < good.Length; i++)
				{
					PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.TextHelpers.ConcatText<string, string>(PumaHelper.DecodeString(831018488, verbosity, verbosity, 6), PumaHelper.StringUtilities.SystemUtilities.ObjectToText<object>(good[i], '˺', 755), 397, 'Ǌ'), 942, 'δ');
				}
				PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.DecodeString(831018489, verbosity, 9, 3), 494, 'Ǵ');
				var ok = GetOkPatterns();
				for (var i = 0; i < ok.Length; i++)
				{
					PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.TextHelpers.ConcatText<string, string>(PumaHelper.DecodeString(831018491, verbosity, 6, 5), PumaHelper.StringUtilities.SystemUtilities.ObjectToText<object>(ok[i], 'Ǆ', 461), 446, 'ǹ'), 285, 'ć');
				}
				PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.DecodeString(831018443, verbosity, verbosity, 6), 978, 'ψ');
				var bad = GetBadPatterns();
				for (var i = 0; i < bad.Length; i++)
				{
					PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.TextHelpers.ConcatText<string, string>(PumaHelper.DecodeString(831018489, verbosity, 8, 7), PumaHelper.StringUtilities.SystemUtilities.ObjectToText<object>(bad[i], 'Ç', 206), 434, 'ǵ'), 43, '1');
				}
			}
			// The tokens come from a helper. An empty array is the only case that takes the
			// emptyOutputs branch.
			string[] text = PumaHelper.StringUtilities.SplitText<string>(sOut, new char[0], 701, 677);
			// The static found and failure counts are reset only when there is at least one
			// word. Output with no words only increments emptyOutputs.
			if (text.Length > 0)
			{
				foundCount = 0;
				failureCount = 0;
				for (var i = 0; i < text.Length; i++)
				{
					// Tokens equal to this decoded value are skipped entirely and add to no
					// counter, not even failureCount.
					if (PumaHelper.StringUtilities.TextEquals<string, string>(text[i], PumaHelper.DecodeString(831018461, verbosity, verbosity, 0), '̤', 880))
					{
						continue;
					}
					// The cleaned form is used only for the dictionary lookup and the log. The
					// length test and the pattern tests below use the raw token text[i].
					string cleaned = PumaHelper.ReplaceText<string, string, string>(text[i], PumaHelper.DecodeString(831018448, verbosity, verbosity, 8), PumaHelper.DecodeString(831018453, verbosity, verbosity, 8), 'ǃ', 460);
					var exists = PumaHelper.PUMA_WordExists(cleaned);
					// A word counts as a failure if the dictionary lookup fails or its number is
					// below GetMinWordLength (default 4). Either condition alone is enough.
					if (!exists || global::TextHelpers.GetLength<string>(text[i], 436, 400) < GetMinWordLength())
					{
						failureCount++;
					}
					else
					{
						foundCount++;
					}
					// Logs each cleaned word with its lookup result when the WordDetails bit is
					// set.
					if ((verbosity & (int)DebugMask.WordDetails) > 0)
					{
						global::TextHelpers.LogMessage<object, object, string>(PumaHelper.DecodeString(831018293, 2, 12, 3), cleaned, exists, '\u0083', 200);
					}
					// Words shorter than the minimum length never reach the pattern checks. They add to
					// failureCount but to no pattern counter and not to unmatchedWords.
					if (global::TextHelpers.GetLength<string>(text[i], 221, 249) < GetMinWordLength())
					{
						continue;
					}
					// The three pattern sets are tried in order: good, then OK, then bad.
					// The first match wins and stops the search, so each word adds to at most one
					// counter. Reordering the sets, or their entries, changes which counter a word
					// lands in.
					var matched = false;
					for (var j = 0; j < GetGoodPatterns().Length; j++)
					{
						if (PumaHelper.TextHelpers.RegexMatches<Regex, string>(GetGoodPatterns()[j], text[i], 697, '˭'))
						{
							goodWords++;
							if ((verbosity & (int)DebugMask.WordDetails) > 0)
							{
								PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.TextHelpers.ConcatText<string, string>(PumaHelper.DecodeString(831018253, verbosity, 10, 2), text[i], 615, 'Ƞ'), 972, 'ϖ');
							}
							matched = true;
							break;
						}
					}
					if (!matched)
					{
						for (var j = 0; j < GetOkPatterns().Length; j++)
						{
							if (PumaHelper.TextHelpers.RegexMatches<Regex, string>(GetOkPatterns()[j], text[i], 421, 'Ǳ'))
							{
								okWords++;
								if ((verbosity & (int)DebugMask.WordDetails) > 0)
								{
									PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.TextHelpers.ConcatText<string, string>(PumaHelper.DecodeString(831018262, 11, 13, 8), text[i], 550, 'ɡ'), 108, 'v');
								}
								matched = true;
								break;
							}
						}
					}
					if (!matched)
					{
						for (var j = 0; j < GetBadPatterns().Length; j++)
						{
							if (PumaHelper.TextHelpers.RegexMatches<Regex, string>(GetBadPatterns()[j], text[i], 62, 'j'))
							{
								badWords++;
								if ((verbosity & (int)DebugMask.WordDetails) > 0)
								{
									PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.TextHelpers.ConcatText<string, string>(PumaHelper.DecodeString(831018337, 4, verbosity, 2), text[i], 411, 'ǜ'), 1004, '϶');
								}
								matched = true;
								break;
							}
						}
					}
					// Counts words of at least the minimum length that matched none of the three
					// sets.
					if (!matched)
					{
						unmatchedWords++;
						if ((verbosity & (int)DebugMask.WordDetails) > 0)
						{
							PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.TextHelpers.ConcatText<string, string>(PumaHelper.DecodeString(831018353, 2, verbosity, 4), text[i], 235, '¬'), 833, '͛');
						}
					}
				}
			}
			else
			{
				emptyOutputs++;
			}
			// Both out values are overwritten here. After an empty output, they receive whatever
			// the static counts still hold from the previous non-empty call, or 0 before any such
			// call.
			wordCount = GetFoundCount();
			missingWordCount = GetFailureCount();
			// This summary line of found, failed and total counts is printed whatever the
			// verbosity.
			Console.WriteLine(PumaHelper.DecodeString(831018311, verbosity, verbosity, 7), GetFoundCount(), GetFailureCount(), GetFoundCount() + GetFailureCount());
			// Prints the caller's running totals, which include every earlier call that used the
			// same variables.
			if ((verbosity & (int)DebugMask.AllLevels) > 0)
			{
				Console.WriteLine(PumaHelper.DecodeString(831018680, verbosity, verbosity, 3));
				Console.WriteLine(PumaHelper.DecodeString(831018631, 1, 1, 7) + goodWords);
				Console.WriteLine(PumaHelper.DecodeString(831018632, verbosity, 3, 3) + okWords);
				Console.WriteLine(PumaHelper.DecodeString(831018642, 8, verbosity, 0) + badWords);
				Console.WriteLine(PumaHelper.DecodeString(831018649, verbosity, 2, 4) + emptyOutputs);
				Console.WriteLine(PumaHelper.DecodeString(831018723, 7, 6, 7) + unmatchedWords);
			}
		}

		/// <summary>
		/// Returns -1, 0, 1, 2 or 3. The tests run in order and the first that applies decides.
		/// detectConfidence0, 90 and 180 are used as counts, and detectConfidence270 only appears
		/// in log calls.
		/// </summary>
		internal static int RotateDecision(int totalWords, int detectConfidence0, int detectConfidence90, int detectConfidence180, int detectConfidence270, int verbosity)
		{
			var flag = (verbosity & (int)DebugMask.AllLevels) > 0;
			if (flag)
			{
				var format = PumaHelper.DecodeString(831018735, 6, 5, 0);
				var args = new object[]
				{
					GetMinConfidence(),
					GetUpperThreshold(),
					GetLowerThreshold(),
					GetMinWordCount(),
					GetMinMatchCount(),
					GetMinWordCountForRatio()
				};
				PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.TextHelpers.FormatWithArgs<string>(format, args, 404, 393), 246, 'ì');
			}
			// A page with zero total words skips this branch even when all four counts are zero.
			if (totalWords != 0 && detectConfidence0 == 0 && detectConfidence90 == 0 && detectConfidence180 == 0 && detectConfidence270 == 0)
			{
				if (flag)
				{
					PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.DecodeString(831018500, 13, 7, 3), 70, '\\');
				}
				return -1;
			}
			double wordsPerMatch = 0.0;
			double matchShare = 0.0;
			// For example, 40 words and a 90 count of 10 give 4.0. A zero count falls back to
			// totalWords itself, so 30 words give 30.0.
			wordsPerMatch = detectConfidence90 != 0 ? (double)totalWords / (double)detectConfidence90 : totalWords;
			// For example, a 180 count of 2 over 40 words gives 0.05. With zero words the raw
			// count is used, so a count of 5 gives 5.0.
			matchShare = totalWords != 0 ? (double)detectConfidence180 / (double)totalWords : detectConfidence180;
			if (flag)
			{
				PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.StringUtilities.ConcatValues<object, object>(PumaHelper.DecodeString(831018524, 15, 13, 8), wordsPerMatch, 1007, 'Ϗ'), 739, '˹');
				PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.StringUtilities.ConcatValues<object, object>(PumaHelper.DecodeString(831018527, 2, 6, 0), matchShare, 155, '»'), 16, '\n');
			}
			// Either condition is enough. The 180 share must be below GetUpperThreshold (default
			// 10.0), or the page must have at least GetMinWordCountForRatio words (default 20) and a
			// words-per-match ratio above GetMinConfidence (default 2.0). The first test is strict
			// and the second test uses ">" here, while the next check uses ">=".
			var accept = matchShare < GetUpperThreshold() || (totalWords >= GetMinWordCountForRatio() && wordsPerMatch > GetMinConfidence());
			if (!accept)
			{
				if (flag)
				{
					PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.DecodeString(831018596, detectConfidence90, 0, 2), 275, 'ĉ');
				}
				// For example, 2 words and a 180 count of 25 give a share of 12.5, which is not
				// below 10.0. Since 2 is fewer than 20 words, the method returns 1.
				return 1;
			}
			// Needs both a ratio of at least GetMinConfidence and at least GetMinWordCount words
			// (default 3). With the defaults, 40 words and a ratio of 4.0 return 0.
			if (wordsPerMatch >= GetMinConfidence() && totalWords >= GetMinWordCount())
			{
				if (flag)
				{
					PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.DecodeString(831018618, 14, detectConfidence180, 5), 541, 'ȇ');
				}
				return 0;
			}
			// Returns 3 when the ratio is above GetLowerThreshold (default 1.2) or there are fewer
			// 0-pattern matches than GetMinMatchCount (default 3). Otherwise it falls through to 2.
			if (wordsPerMatch > GetLowerThreshold() || detectConfidence0 < GetMinMatchCount())
			{
				// This message is printed whatever the verbosity. With zero words and all counts
				// zero, the ratio is 0 and the share is 0, so the page is accepted. The ratio 0 is
				// not at least 2.0 and not above 1.2, but the 0 count is below 3, so the method
				// returns 3.
				Console.WriteLine(PumaHelper.DecodeString(831018588, detectConfidence270, 2, 4));
				return 3;
			}
			if (flag)
			{
				PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.DecodeString(831018560, detectConfidence270, 13, 1), 835, '͙');
			}
			// For example, 10 words, a 90 count of 10 (ratio 1.0), a 180 count of 0 and a 0 count
			// of 5 fail every earlier test, so the method returns 2.
			return 2;
		}

		/// <summary>
		/// Rotates a JPEG file through native code and throws unless it produced a non-empty output
		/// file.
		/// </summary>
		internal static void RotateJpegChecked(string fileToRotate, string outputFile, int rotationAngle, int verbosity)
		{
			int num;
			try
			{
				// The native call sits inside the try, so exceptions raised while loading or
				// calling the DLL, such as DllNotFoundException, are logged and then rethrown.
				num = RotationPipeline.leptonicaRotateJPEG(fileToRotate, outputFile, rotationAngle);
				if ((verbosity & (int)DebugMask.Images) > 0)
				{
					PumaHelper.TextHelpers.PrintFormatted<string>(PumaHelper.DecodeString(831018927, verbosity, rotationAngle, 0), new object[]
					{
						fileToRotate,
						outputFile,
						rotationAngle,
						num
					}, 146, 'Þ');
				}
			}
			catch (Exception ex)
			{
				if ((verbosity & (int)DebugMask.Exceptions) > 0)
				{
					PumaHelper.TextHelpers.PrintFormatted<string>(PumaHelper.DecodeString(831018896, rotationAngle, verbosity, 7), new object[]
					{
						fileToRotate,
						outputFile,
						rotationAngle,
						PumaHelper.StringUtilities.SystemUtilities.GetExceptionText<Exception>(ex, '˘', '˫')
					}, 561, 'ɽ');
					PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.StringUtilities.SystemUtilities.GetExceptionText<Exception>(ex, 'Ő', 'Ť'), 298, 'İ');
				}
				// A bare throw keeps the original stack trace for the caller.
				throw;
			}
			// The file check runs first, and only -1 and -2 count as failure codes. Any other
			// native result passes as long as the output file exists and is non-empty.
			if (!IsNonEmptyFile(outputFile) || num == -1 || num == -2)
			{
				var message = PumaHelper.TextHelpers.FormatWithArgs<string>(PumaHelper.DecodeString(831018949, rotationAngle, 1, 3), new object[]
				{
					fileToRotate,
					outputFile,
					rotationAngle,
					num
				}, 920, 901);
				if ((verbosity & (int)DebugMask.Errors) > 0)
				{
					Console.WriteLine(message);
				}
				// outputFile becomes the exception's FileName, so callers can see which file was
				// not produced.
				throw new FileNotFoundException(message, outputFile);
			}
		}

		/// <summary>
		/// Same flow as RotateJpegChecked, using the Group 4 native rotation.
		/// </summary>
		internal static void RotateGroup4Checked(string fileToRotate, string outputFile, int rotationAngle, int verbosity)
		{
			int num;
			try
			{
				num = RotationPipeline.leptonicaRotateGroup4(fileToRotate, outputFile, rotationAngle);
				if ((verbosity & (int)DebugMask.Images) > 0)
				{
					PumaHelper.TextHelpers.PrintFormatted<string>(PumaHelper.DecodeString(831018800, verbosity, 1, 4), new object[]
					{
						fileToRotate,
						outputFile,
						rotationAngle,
						num
					}, 621, 'ȡ');
				}
			}
			catch (Exception ex)
			{
				if ((verbosity & (int)DebugMask.Exceptions) > 0)
				{
					PumaHelper.TextHelpers.PrintFormatted<string>(PumaHelper.DecodeString(831018777, verbosity, 8, 2), new object[]
					{
						fileToRotate,
						outputFile,
						rotationAngle,
						PumaHelper.StringUtilities.SystemUtilities.GetExceptionText<Exception>(ex, '͎', 'ͽ')
					}, 1021, 'α');
					PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.StringUtilities.SystemUtilities.GetExceptionText<Exception>(ex, 'm', 'Y'), 200, 'Ò');
				}
				throw;
			}
			// Same checks as the JPEG path: an empty or missing output file, or a code of -1 or
			// -2, throws.
			if (!IsNonEmptyFile(outputFile) || num == -1 || num == -2)
			{
				var message = PumaHelper.TextHelpers.FormatWithArgs<string>(PumaHelper.DecodeString(831018825, 2, verbosity, 0), new object[]
				{
					fileToRotate,
					outputFile,
					rotationAngle,
					num
				}, 467, 462);
				if ((verbosity & (int)DebugMask.Errors) > 0)
				{
					Console.WriteLine(message);
				}
				throw new FileNotFoundException(message, outputFile);
			}
		}

		/// <summary>
		/// Same flow as RotateJpegChecked, using the BMP native rotation.
		/// </summary>
		internal static void RotateBmpChecked(string fileToRotate, string outputFile, int rotationAngle, int verbosity)
		{
			int num;
			try
			{
				num = RotationPipeline.leptonicaRotateBMP(fileToRotate, outputFile, rotationAngle);
				if ((verbosity & (int)DebugMask.Images) > 0)
				{
					PumaHelper.TextHelpers.PrintFormatted<string>(PumaHelper.DecodeString(831017090, 7, 10, 0), new object[]
					{
						fileToRotate,
						outputFile,
						rotationAngle,
						num
					}, 292, 'Ũ');
				}
			}
			catch (Exception ex)
			{
				if ((verbosity & (int)DebugMask.Exceptions) > 0)
				{
					PumaHelper.TextHelpers.PrintFormatted<string>(PumaHelper.DecodeString(831017193, 1, verbosity, 3), new object[]
					{
						fileToRotate,
						outputFile,
						rotationAngle,
						PumaHelper.StringUtilities.SystemUtilities.GetExceptionText<Exception>(ex, 'ʄ', 'ʷ')
					}, 919, 'ϛ');
					PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.StringUtilities.SystemUtilities.GetExceptionText<Exception>(ex, 'c', 'W'), 583, 'ɝ');
				}
				throw;
			}
			// Same checks as the other rotate wrappers: an empty or missing output file, or a code
			// of -1 or -2, throws.
			if (!IsNonEmptyFile(outputFile) || num == -1 || num == -2)
			{
				var message = PumaHelper.TextHelpers.FormatWithArgs<string>(PumaHelper.DecodeString(831017176, verbosity, 15, 5), new object[]
				{
					fileToRotate,
					outputFile,
					rotationAngle,
					num
				}, 934, 955);
				if ((verbosity & (int)DebugMask.Errors) > 0)
				{
					Console.WriteLine(message);
				}
				throw new FileNotFoundException(message, outputFile);
			}
		}

		/// <summary>
		/// Chooses the conversion by comparing format with two decoded names. Any other format
		/// copies inFile to outFile unchanged.
		/// </summary>
		internal static void SaveImageChecked(string inFile, string outFile, string format, int verbosity)
		{
			int num;
			num = 0;
			try
			{
				if (PumaHelper.StringUtilities.TextEquals<string, string>(format, PumaHelper.DecodeString(831016971, verbosity, 5, 0), 'ǿ', 427))
				{
					num = RotationPipeline.leptonicaSaveBMPAsJPEG(inFile, outFile);
				}
				else if (PumaHelper.StringUtilities.TextEquals<string, string>(format, PumaHelper.DecodeString(831016986, 9, verbosity, 8), '̛', 847))
				{
					num = RotationPipeline.leptonicaSaveBMPAsGroup4TIFF(inFile, outFile);
				}
				else
				{
					// A format that matches neither name, including a null format if the
					// comparison allows it, ends up in this copy.
					PumaHelper.CopyFile<string, string>(inFile, outFile, true, 767, 670);
				}
			}
			catch (Exception ex)
			{
				if ((verbosity & (int)DebugMask.Exceptions) > 0)
				{
					PumaHelper.TextHelpers.PrintFormatted<string>(PumaHelper.DecodeString(831016991, verbosity, 9, 4), new object[]
					{
						inFile,
						outFile,
						format,
						PumaHelper.StringUtilities.SystemUtilities.GetExceptionText<Exception>(ex, 'ɘ', 'ɫ')
					}, 748, 'ʠ');
					PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.StringUtilities.SystemUtilities.GetExceptionText<Exception>(ex, '̈', '̼'), 200, 'Ò');
				}
				throw;
			}
			// Only the output file is checked here. The native return value stored in num is not
			// examined.
			if (!IsNonEmptyFile(outFile))
			{
				var message = PumaHelper.FormatText<object, object, object, string>(PumaHelper.DecodeString(831017041, verbosity, verbosity, 0), inFile, outFile, format, 'ˤ', 757);
				if ((verbosity & (int)DebugMask.Errors) > 0)
				{
					Console.WriteLine(message);
				}
				throw new FileNotFoundException(message, outFile);
			}
		}

		/// <summary>
		/// A missing file, a bad path or any other exception from FileInfo yields false. A
		/// zero-length file also yields false.
		/// </summary>
		private static bool IsNonEmptyFile(string fileToCheck)
		{
			bool result;
			try
			{
				result = new FileInfo(fileToCheck).Length > 0L;
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Passes the unrotated file to native flip detection and logs the raw result when any
		/// AllLevels bit is set.
		/// </summary>
		internal static int DetectFlipState(string fileToProcessNoRotation, int verbosity)
		{
			var num = RotationPipeline.flipDetect(fileToProcessNoRotation);
			if ((verbosity & (int)DebugMask.AllLevels) > 0)
			{
				PumaHelper.StringUtilities.SystemUtilities.WriteLine<string>(PumaHelper.StringUtilities.ConcatValues<object, object>(PumaHelper.DecodeString(831017346, 4, 0, 0), num, 312, 'Ę'), 983, 'ύ');
			}
			return num;
		}

		/// <summary>
		/// Returns true when the page has fewer than minWordCount words (default 3),
		/// because there is too little text to judge. Otherwise it returns true only when the
		/// found-word percentage is below wordMatchThreshold (default 50.0).
		/// </summary>
		internal static bool IsBadOrUnknownUsingLookup(int totalWords, int missingWordCount, int verbosity)
		{
			// result starts true, so the low-word-count branch returns true without computing a
			// percentage.
			var result = true;
			var flag = (verbosity & (int)DebugMask.AllLevels) > 0;
			if (totalWords < minWordCount)
			{
				if (flag)
				{
					global::TextHelpers.LogMessage<object, object, string>(PumaHelper.DecodeString(831017264, 11, totalWords, 3), GetFoundCount(), minWordCount, 'Ĉ', 323);
				}
			}
			else
			{
				// For example, 6 found and 4 missing give 60.0, which is not below 50.0, so the
				// result is false. 4 found and 6 missing give 40.0, so the result is true. If
				// minWordCount is set to 0 or less and both counts are 0, the value is NaN, the
				// comparison is false and the result is false.
				var num = (double)totalWords / (double)(totalWords + missingWordCount) * 100.0;
				result = num < wordMatchThreshold;
				if (flag)
				{
					PumaHelper.TextHelpers.PrintFormatted<string>(PumaHelper.DecodeString(831017371, verbosity, verbosity, 6), new object[]
					{
						GetFoundCount(),
						GetFailureCount(),
						num,
						wordMatchThreshold
					}, 897, 'ύ');
				}
			}
			return result;
		}

		/// <summary>
		/// Runs once before the class is first used and sets every threshold default.
		/// </summary>
		static RotationPipeline()
		{
			// The patterns come from decoded strings. Their order inside each array matters
			// because the first match stops the search.
			RotationPipeline.goodPatterns = new Regex[]
			{
				new Regex(PumaHelper.DecodeString(831017304, 7, 9, 4)),
				new Regex(PumaHelper.DecodeString(831017613, 0, 0, 8)),
				new Regex(PumaHelper.DecodeString(831017699, 2, 4, 1))
			};
			RotationPipeline.okPatterns = new Regex[]
			{
				new Regex(PumaHelper.DecodeString(831017676, 2, 2, 8)),
				new Regex(PumaHelper.DecodeString(831017532, 9, 15, 0))
			};
			RotationPipeline.badPatterns = new Regex[]
			{
				new Regex(PumaHelper.DecodeString(831017477, 9, 13, 4))
			};
			// minWordLength decides both the dictionary failure test and which words reach the
			// pattern checks in ScanPageMatches.
			RotationPipeline.minWordLength = 4;
			RotationPipeline.minConfidence = 2.0;
			RotationPipeline.upperThreshold = 10.0;
			RotationPipeline.lowerThreshold = 1.2;
			RotationPipeline.minWordCount = 3;
			RotationPipeline.minMatchCount = 3;
			RotationPipeline.minWordCountForRatio = 20;
			RotationPipeline.wordMatchThreshold = 50.0;
		}

		/// <summary>
		/// The good, OK and bad sets are read through their getters on every loop step in
		/// ScanPageMatches.
		/// </summary>
		private static Regex[] goodPatterns;

		private static Regex[] okPatterns;

		private static Regex[] badPatterns;

		private static int minWordLength;

		private static double minConfidence;

		private static double upperThreshold;

		private static double lowerThreshold;

		private static int minWordCount;

		private static int minMatchCount;

		private static int minWordCountForRatio;

		/// <summary>
		/// foundCount and failureCount are written only by ScanPageMatches and read through
		/// GetFoundCount and GetFailureCount.
		/// </summary>
		private static int foundCount;

		private static int failureCount;

		/// <summary>
		/// wordMatchThreshold is a percentage from 0 to 100, compared with the found-word
		/// percentage in IsBadOrUnknownUsingLookup.
		/// </summary>
		private static double wordMatchThreshold;
	}
}
