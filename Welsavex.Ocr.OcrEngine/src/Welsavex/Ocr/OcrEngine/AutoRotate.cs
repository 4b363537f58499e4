/*
 * Judges the orientation of recognised text and rotates or converts image files through native
 * functions in welsaveximage.dll. Score splits text into words, looks each one up through
 * PumaHelper.PUMA_WordExists, and sorts words by length and regex pattern into five counters.
 * RotateDecision turns those counters into an AutoRotateResult value, and
 * GetRotationAngleFromResult maps that value to a rotation angle in degrees.
 * IsBadOrUnknownUsingLookup gives a second verdict from the found and missing word counts. All
 * state is static, so every caller shares the patterns, the thresholds and the word counts from
 * the last Score call. The file-producing methods run a native call and then require a non-empty
 * output file, throwing FileNotFoundException otherwise.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Cuneiform;

namespace Welsavex.Ocr.OcrEngine
{
    internal class AutoRotate
    {
        /// <summary>
        /// Score tries these patterns first, on words of at least MinLength characters; a match
        /// adds to sc1, the count RotateDecision treats as upright text. They accept, with optional
        /// brackets, quotes and trailing punctuation, a letter followed by lowercase letters, an
        /// all-capitals word, or digits with slashes.
        /// </summary>
        private static Regex[] _good = new Regex[] { 
            new Regex(@"^[(]?[""]?[a-zA-Z][a-z]*[""]?[)]?[.,:]?$" ),
            new Regex(@"^[(]?[""]?[A-Z]*[""]?[)]?[.,:]?$" ),
            new Regex(@"^[0-9/]*[.,/]?[0-9/]*[""']?$" ) };

        /// <summary>
        /// Score tries these only when no Good pattern matches, and a hit adds to sc2, which the
        /// upside-down case in RotateDecision needs. The first pattern accepts letters and digits
        /// with one apostrophe or hyphen; the second accepts only digits, dots and commas.
        /// </summary>
        private static Regex[] _ok = new Regex[] { 
            new Regex(@"^[(]?[""]?[a-zA-Z0-9]*['-]?[a-zA-Z0-9]*[""]?[)]?[.,:]?$" ),
            new Regex(@"^[0-9.,]*$") };

        /// <summary>
        /// Score tries these only after the Good and Ok patterns all fail; a hit adds to sc3, the
        /// divisor of the good-to-bad ratio in RotateDecision.
        /// </summary>
        private static Regex[] _bad = new Regex[] { 
            new Regex(@"[^a-zA-Z0-9]*" ) };

        /// <summary>
        /// Length is measured on the raw word, before punctuation is stripped. Words shorter than
        /// this go to sc4 and are never counted as found.
        /// </summary>
        private static int _minLength = 4;
        /// <summary>
        /// Ratio limits read by RotateDecision: Factor1 bounds GBR for the upright and 90-degree
        /// cases, Factor2 is the SGR level for 90 degrees, and Factor3 is the highest GBR allowed
        /// for upside down.
        /// </summary>
        private static double _factor1 = 2.0;
        private static double _factor2 = 10.0;
        private static double _factor3 = 1.2;
        /// <summary>
        /// Count minimums: Min1 good words for the upright verdict, which IsBadOrUnknownUsingLookup
        /// also uses; Min2 ok words for upside down; Min3 good words, below which a high SGR alone
        /// gives the 90-degree verdict.
        /// </summary>
        private static int _min1 = 3;
        private static int _min2 = 3;
        private static int _min3 = 20;
        /// <summary>
        /// Written by Score and read back through WordsFound and WordsMissing; being static, they
        /// hold the last scored text for every caller.
        /// </summary>
        private static int _wordsFound = 0;
        private static int _wordsMissing = 0;
        /// <summary>
        /// Percentage of looked-up words that must be found for IsBadOrUnknownUsingLookup to return
        /// false.
        /// </summary>
        private static double _wordMatchThreshold = 50.0;

        /// <summary>
        /// The rotate wrappers below treat a result of -1 or -2 as failure, and every wrapper also
        /// requires a non-empty output file.
        /// </summary>
        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaRotateGroup4(string f1, string f2, int r);

        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaRotateBMP(string f1, string f2, int r);

        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaRotateJPEG(string f1, string f2, int r);

        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaSaveBMPAsGroup4TIFF(string f1, string f2);

        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaSaveBMPAsJPEG(string f1, string f2);

        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaSaveTIFFPageAsBMP(string source, string destination, int page);

        [DllImport("welsaveximage.dll")]
        private static extern int flipDetect(string file);


        /// <summary>
        /// Write-only; only IsBadOrUnknownUsingLookup reads the value.
        /// </summary>
        internal static double WordMatchThreshold
        {
            set { _wordMatchThreshold = value; }
        }

        /// <summary>
        /// Replacing any pattern array changes how Score classifies words in all later calls, since
        /// the fields are static.
        /// </summary>
        internal static Regex[] Good
        {
            get { return _good; }
            set { _good = value; }
        }

        internal static Regex[] Ok
        {
            get { return _ok; }
            set { _ok = value; }
        }

        internal static Regex[] Bad
        {
            get { return _bad; }
            set { _bad = value; }
        }

        internal static int MinLength
        {
            get { return _minLength; }
            set { _minLength = value; }
        }

        internal static double Factor1
        {
            get { return _factor1; }
            set { _factor1 = value; }
        }

        internal static double Factor2
        {
            get { return _factor2; }
            set { _factor2 = value; }
        }

        internal static double Factor3
        {
            get { return _factor3; }
            set { _factor3 = value; }
        }

        internal static int Min1
        {
            get { return _min1; }
            set { _min1 = value; }
        }

        internal static int Min2
        {
            get { return _min2; }
            set { _min2 = value; }
        }

        internal static int Min3
        {
            get { return _min3; }
            set { _min3 = value; }
        }

        /// <summary>
        /// Counts from the latest Score call, not a running total.
        /// </summary>
        public static int WordsFound
        {
            get
            {
                return _wordsFound;
            }
        }

        public static int WordsMissing
        {
            get
            {
                return _wordsMissing;
            }
        }


        /// <summary>
        /// Adds to the caller's sc counters without resetting them, so a per-text score needs them
        /// at zero beforehand. A word shorter than MinLength adds to sc4. A longer word adds to
        /// sc1, sc2 or sc3 for the first of Good, Ok or Bad that matches, or to sc5 if none does.
        /// Separately, a word counts as found only if the lookup succeeds and it is at least
        /// MinLength long.
        /// </summary>
        internal static void Score(string S, ref int sc1, ref int sc2, ref int sc3, ref int sc4, ref int sc5,
            ref int matchedWords, ref int mismatchedWords,
            int debug)
        {
            // Each debug bit enables one kind of console output; AllLevels prints the active
            // settings before scoring.
            if ((debug & (int)DebugMask.AllLevels) > 0)
            {
                Console.WriteLine("Min Length = " + MinLength);
                Console.WriteLine("Good patterns:");
                foreach (Regex r in Good)
                    Console.WriteLine("\t" + r.ToString());
                Console.WriteLine("OK patterns:");
                foreach (Regex r in Ok)
                    Console.WriteLine("\t" + r.ToString());
                Console.WriteLine("Bad patterns:");
                foreach (Regex r in Bad)
                    Console.WriteLine("\t" + r.ToString());
            }
            // Split with no arguments breaks on any whitespace; runs of whitespace leave empty
            // entries, which are skipped below.
            string[] words = S.Split();
            if (words.Length > 0)
            {
                // Reset on each call, unlike the ref counters.
                _wordsFound = 0;
                _wordsMissing = 0;
                for (int k = 0; k < words.Length; k++)
                {
                    bool match = false;
                    if (words[k] != "")
                    {
                        // Symbols are stripped only for the lookup; the length test and pattern
                        // matching still use the raw word. For example, "(Hello)," is looked up as
                        // Hello but measured as 8 characters.
                        String trimmedWord = Regex.Replace(words[k], "[.,!:;?()&\"£$%]", "");
                        bool wordExists = PumaHelper.PUMA_WordExists(trimmedWord);
                        // A word shorter than MinLength counts as missing even when the lookup
                        // finds it.
                        if (wordExists && words[k].Length >= MinLength)
                        {
                            _wordsFound++;
                        }
                        else
                        {
                            _wordsMissing++;
                        }
                        if ((debug & (int)DebugMask.WordDetails) > 0)
                            Console.WriteLine("Word \"{0}\" found = {1}", trimmedWord, wordExists);
                        if (words[k].Length >= MinLength)
                        {
                            // The order matters: a word that fits both a Good and an Ok pattern
                            // scores only as good, because each later group runs only while match
                            // is false.
                            for (int i = 0; i < Good.Length; i++)
                            {
                                if (Good[i].IsMatch(words[k]))
                                {
                                    sc1++;
                                    if ((debug & (int)DebugMask.WordDetails) > 0)
                                        Console.WriteLine("Good word : " + words[k]);
                                    match = true;
                                    break;
                                }
                            }
                            if (!match)
                            {
                                for (int i = 0; i < Ok.Length; i++)
                                {
                                    if (Ok[i].IsMatch(words[k]))
                                    {
                                        sc2++;
                                        if ((debug & (int)DebugMask.WordDetails) > 0)
                                            Console.WriteLine("OK word : " + words[k]);
                                        match = true;
                                        break;
                                    }
                                }
                            }
                            if (!match)
                            {
                                for (int i = 0; i < Bad.Length; i++)
                                {
                                    if (Bad[i].IsMatch(words[k]))
                                    {
                                        sc3++;
                                        if ((debug & (int)DebugMask.WordDetails) > 0)
                                            Console.WriteLine("BAD word : " + words[k]);
                                        match = true;
                                        break;
                                    }
                                }
                            }
                            if (!match)
                            {
                                sc5++;
                                if ((debug & (int)DebugMask.WordDetails) > 0)
                                    Console.WriteLine("INDETERMINATE : " + words[k]);
                            }
                        }
                        else
                        {
                            sc4++;
                        }
                    }
                }
                // The ref outputs are copied from the static counts after the loop.
                matchedWords = AutoRotate.WordsFound;
                mismatchedWords = AutoRotate.WordsMissing;
                // This summary is printed whatever the debug mask holds.
                Console.WriteLine("{0} words found, {1} words missing, {2} words total.",
                    AutoRotate.WordsFound,
                    AutoRotate.WordsMissing,
                    AutoRotate.WordsFound + AutoRotate.WordsMissing);
                if ((debug & (int)DebugMask.AllLevels) > 0)
                {
                    Console.WriteLine("Scores");
                    Console.WriteLine("sc1=" + sc1);
                    Console.WriteLine("sc2=" + sc2);
                    Console.WriteLine("sc3=" + sc3);
                    Console.WriteLine("sc4=" + sc4);
                    Console.WriteLine("sc5=" + sc5);
                }
            }
        }

        /// <summary>
        /// Returns -1 when all five counters are zero, and otherwise a value cast from
        /// AutoRotateResult. GBR is sc1/sc3 and SGR is sc4/sc1, each falling back to its numerator
        /// when the divisor is zero. The 90-degree, upright and upside-down tests then run in that
        /// order, and the first that holds decides. sc5 matters only to the all-zero check.
        /// </summary>
        internal static int RotateDecision(int sc1, int sc2, int sc3, int sc4, int sc5, int debug)
        {
            double GBR, SGR;
            if ((debug & (int)DebugMask.AllLevels) > 0)
                Console.WriteLine(String.Format("Factor 1 = {0}, Factor 2 = {1}, Factor 3 = {2}, Min 1 = {3}, Min 2 = {4}, Min 3 = {5}",
                    Factor1, Factor2, Factor3, Min1, Min2, Min3
                    ));
            if (sc1 == 0 && sc2 == 0 && sc3 == 0 && sc4 == 0 && sc5 == 0)
            {
                if ((debug & (int)DebugMask.AllLevels) > 0)
                    Console.WriteLine("No words found");
                return -1;
            }
            else
            {
                GBR = SGR = 0.0;
                // With defaults, sc1=12, sc3=4 and sc4=6 give GBR=3.0 and SGR=0.5. SGR is below
                // Factor2 (10), so the 90-degree test fails; GBR>=2 with sc1>=3 then returns
                // Degress0.
                if (sc3 == 0)
                    GBR = sc1;
                else
                    GBR = (double)sc1 / (double)sc3;
                if (sc1 == 0)
                    SGR = sc4;
                else
                    SGR = (double)sc4 / (double)sc1;
                if ((debug & (int)DebugMask.AllLevels) > 0)
                {
                    Console.WriteLine("GBR=" + GBR);
                    Console.WriteLine("SGR=" + SGR);
                }
                // Many short words relative to good ones read as sideways text. For sc1=2 and
                // sc4=30, SGR=15 meets Factor2 and sc1 is under Min3 (20), so the result is
                // Degress90 whatever GBR is.
                if (SGR >= Factor2 && (sc1 < Min3 || GBR <= Factor1))
                {
                    if ((debug & (int)DebugMask.AllLevels) > 0)
                        Console.WriteLine("Image is at 90 degrees");
                    return (int)AutoRotateResult.Degress90;
                }
                else if (GBR >= Factor1 && sc1 >= Min1)
                {
                    if ((debug & (int)DebugMask.AllLevels) > 0)
                        Console.WriteLine("Image is OK");
                    return (int)AutoRotateResult.Degress0;
                }
                else if (GBR <= Factor3 && sc2 >= Min2)
                {
                    if ((debug & (int)DebugMask.AllLevels) > 0)
                        Console.WriteLine("Image is Upside Down");
                    return (int)AutoRotateResult.Degress180;
                }
                else
                {
                    if ((debug & (int)DebugMask.AllLevels) > 0)
                        Console.WriteLine("Not Sure");
                    return (int)AutoRotateResult.Unknown;
                }
            }
        }

        /// <summary>
        /// Maps a RotateDecision result to a correcting angle: text judged at 90 degrees turns 270,
        /// text at 270 turns 90, and upside-down text turns 180. Degress0, Unknown, -1 and any
        /// other value give 0, meaning no rotation.
        /// </summary>
        internal static int GetRotationAngleFromResult(int rotationResult)
        {
            int angle = 0;
            switch (rotationResult)
            {
                case (int)AutoRotateResult.Degress0:
                    break;
                case (int)AutoRotateResult.Degress90:
                    angle = 270;
                    break;
                case (int)AutoRotateResult.Degress180:
                    angle = 180;
                    break;
                case (int)AutoRotateResult.Degress270:
                    angle = 90;
                    break;
            }
            return angle;
        }

        /// <summary>
        /// Throws FileNotFoundException naming output when the output is missing or empty, or when
        /// the native result is -1 or -2. Exceptions from the native call are logged if the
        /// Exceptions bit is set, then rethrown.
        /// </summary>
        internal static void RotateJpg(string input, string output, int angle, int debug)
        {

            int r;
            string errorMessage;
            try
            {
                r = AutoRotate.leptonicaRotateJPEG(input, output, angle);
                if ((debug & (int)DebugMask.Images) > 0)
                    Console.WriteLine("RotateJpg({0}, {1}, {2}) returned {3}", input, output, angle, r);
            }
            catch (Exception e)
            {
                if ((debug & (int)DebugMask.Exceptions) > 0)
                {
                    Console.WriteLine("RotateJpg({0}, {1}, {2}) threw exception {3}", input, output, angle, e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                throw (e);
            }
            if (!CheckFileExists(output) || r == -1 || r == -2)
            {
                errorMessage = string.Format("RotateJpg({0}, {1}, {2}) failed with result {3}", input, output, angle, r);
                if ((debug & (int)DebugMask.Errors) > 0)
                {
                    Console.WriteLine(errorMessage);
                }
                throw new FileNotFoundException(errorMessage, output);
            }
        }
    
        /// <summary>
        /// Same checks and exception handling as RotateJpg, through leptonicaRotateGroup4.
        /// </summary>
        internal static void RotateGroup4(string input, string output, int angle, int debug)
        {
            int r;
            string errorMessage;
            try
            {
                r = AutoRotate.leptonicaRotateGroup4(input, output, angle);
                if ((debug & (int)DebugMask.Images) > 0)
                    Console.WriteLine("RotateGroup4({0}, {1}, {2}) returned {3}", input, output, angle, r);
            }
            catch (Exception e)
            {
                if ((debug & (int)DebugMask.Exceptions) > 0)
                {
                    Console.WriteLine("RotateGroup4({0}, {1}, {2}) threw exception {3}", input, output, angle, e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                throw (e);
            }
            if (!CheckFileExists(output) || r == -1 || r == -2)
            {
                errorMessage = string.Format("RotateGroup4({0}, {1}, {2}) failed with result {3}", input, output, angle, r);
                if ((debug & (int)DebugMask.Errors) > 0)
                {
                    Console.WriteLine(errorMessage);
                }
                throw new FileNotFoundException(errorMessage, output);
            }
        }

        /// <summary>
        /// Same checks and exception handling as RotateJpg, through leptonicaRotateBMP.
        /// </summary>
        internal static void RotateBmp(string input, string output, int angle, int debug)
        {
            int r;
            string errorMessage;
            try
            {
                r = AutoRotate.leptonicaRotateBMP(input, output, angle);
                if ((debug & (int)DebugMask.Images) > 0)
                    Console.WriteLine("RotateBmp({0}, {1}, {2}) returned {3}", input, output, angle, r);
            }
            catch (Exception e)
            {
                if ((debug & (int)DebugMask.Exceptions) > 0)
                {
                    Console.WriteLine("RotateBmp({0}, {1}, {2}) threw exception {3}", input, output, angle, e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                throw (e);
            }
            if (!CheckFileExists(output) || r == -1 || r == -2)
            {
                errorMessage = string.Format("RotateBmp({0}, {1}, {2}) failed with result {3}", input, output, angle, r);
                if ((debug & (int)DebugMask.Errors) > 0)
                {
                    Console.WriteLine(errorMessage);
                }
                throw new FileNotFoundException(errorMessage, output);
            }
        }

        /// <summary>
        /// Format must be exactly "JPEG" or "GROUP4", with case significant. Any other value copies
        /// source to output unchanged, replacing an existing file. Success is decided by the output
        /// file check alone.
        /// </summary>
        internal static void SaveBmpToFinalFormat(string source, string output, string format, int debug)
        {
            int r = 0;
            string errorMessage;
            
            try
            {
                if (format == "JPEG")
                {
                    r = AutoRotate.leptonicaSaveBMPAsJPEG(source, output);
                }
                else if (format == "GROUP4")
                {
                    r = AutoRotate.leptonicaSaveBMPAsGroup4TIFF(source, output);
                }
                else
                {
                    File.Copy(source, output, true);
                }
            }
            catch (Exception e)
            {
                if ((debug & (int)DebugMask.Exceptions) > 0)
                {
                    Console.WriteLine("SaveBmpToFinalFormat({0}, {1}, {2}) threw exception {3}", source, output, format, e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                throw (e);
            }
            if (!CheckFileExists(output))
            {
                errorMessage = string.Format("SaveBmpToFinalFormat({0}, {1}, {2}) failed", source, output, format);
                if ((debug & (int)DebugMask.Errors) > 0)
                {
                    Console.WriteLine(errorMessage);
                }
                throw new FileNotFoundException(errorMessage, output);
            }
        }

        /// <summary>
        /// Passes 0 as the page argument; as in SaveBmpToFinalFormat, only the output file check
        /// decides success.
        /// </summary>
        internal static void SaveTIFFToBMP(string source, string output, int debug)
        {
            int r = 0;
            string errorMessage;
            try
            {
                r = AutoRotate.leptonicaSaveTIFFPageAsBMP(source, output, 0);
            }
            catch (Exception e)
            {
                if ((debug & (int)DebugMask.Exceptions) > 0)
                {
                    Console.WriteLine("leptonicaSaveTIFFPageAsBMP({0}, {1}, 0) threw exception {2}", source, output, e.Message);
                    Console.WriteLine(e.StackTrace);
                }
                throw (e);
            }
            if (!CheckFileExists(output))
            {
                errorMessage = string.Format("SaveTIFFToBMP({0}, {1}) failed", source, output);
                if ((debug & (int)DebugMask.Errors) > 0)
                {
                    Console.WriteLine(errorMessage);
                }
                throw new FileNotFoundException(errorMessage, output);
            }
        }

        /// <summary>
        /// Check if the file exists and is not empty (0 bytes).
        /// </summary>
        /// <param name="filePath">The file to check</param>
        /// <returns>True if the file is satisfactory, else False.</returns>
        private static bool CheckFileExists(string filePath)
        {
            bool r = false;
            try
            {
                if (File.Exists(filePath))
                {
                    FileInfo fi = new FileInfo(filePath);
                    if (fi.Length > 0)
                    {
                        r = true;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception while probing the file, such as one from a malformed path, gives
                // false instead of propagating.
                r = false;
            }
            return r;
        }

        /// <summary>
        /// Returns the native result unchanged, without interpreting it.
        /// </summary>
        internal static int FlipDetect(string file, int debug)
        {
            int hasFlipped = AutoRotate.flipDetect(file);
            if ((debug & (int)DebugMask.AllLevels) > 0)
            {
                Console.WriteLine("FlipDetect returned " + hasFlipped);
            }
            return hasFlipped;
        }

        /// <summary>
        /// Returns true when the lookup evidence is weak, meaning fewer than Min1 found words or a
        /// found percentage below the threshold. For example, 30 found and 20 missing gives 60%,
        /// which meets the default 50, so the result is false. With 2 found, it returns true
        /// without computing a percentage.
        /// </summary>
        internal static bool IsBadOrUnknownUsingLookup(int goodWords, int badWords, int debug)
        {
            bool r = true;
            double matchPercentage;
            if (goodWords >= _min1)
            {
                // Here goodWords is at least _min1, so the divisor is non-zero while Min1 stays
                // positive.
                matchPercentage = ((double)goodWords / (double)(goodWords + badWords)) * 100.0;
                r = matchPercentage < _wordMatchThreshold;
                if ((debug & (int)DebugMask.AllLevels) > 0)
                {
                    Console.WriteLine("IsBadOrUnknownUsingLookup: {0} words found, {1} words not found, {2}%, threshold = {3}%",
                        AutoRotate.WordsFound,
                        AutoRotate.WordsMissing,
                        matchPercentage,
                        _wordMatchThreshold);
                }
            }
            else
            {
                if ((debug & (int)DebugMask.AllLevels) > 0)
                {
                    Console.WriteLine("IsBadOrUnknownUsingLookup: Insufficient good words found (number found = {0} minimum required {1})",
                        AutoRotate.WordsFound,
                        _min1);
                }
            }
            return r;
        }
                       
    }
}
