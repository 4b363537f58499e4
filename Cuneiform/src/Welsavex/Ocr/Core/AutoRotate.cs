/*
 * Estimates which way a scanned page is turned from its OCR text, then rotates or converts the
 * image files through native routines. score sorts each whitespace-separated token into one of
 * five counters that the caller owns and passes by reference. rotateDecision turns those counts
 * into a code from 0 to 3, and GetRotationAngleFromResult maps that code to degrees. RotateJpg,
 * RotateBmp and SaveBmpToFinalFormat pass file paths to the native library. score only adds to the
 * counters and never resets them, so the caller must start them at zero and may score several
 * texts before deciding.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Cuneiform.Enum;

namespace Welsavex.Ocr.Core
{
    /// <summary>
    /// Summary description for AutoRotate.
    /// </summary>
    internal  class AutoRotate
    {

        #region Methods

        #region [RE]

        /// <summary>
        /// Each native routine takes an input path and an output path, and the rotations also take
        /// an angle in degrees; every caller in this file discards the int result.
        /// </summary>
        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaRotateBMP(string f1, string f2, int r);

        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaRotateJPEG(string f1, string f2, int r);

        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaSaveBMPAsGroup4TIFF(string f1, string f2);

        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaSaveBMPAsJPEG(string f1, string f2);

       

        #endregion [RE]


        /// <summary>
        /// A token shorter than four characters counts in sc4. A longer one counts in the first
        /// tier it matches: sc1 for good words, sc2 for acceptable words, sc3 for tokens with no
        /// letter or digit, and sc5 when no tier matches.
        /// </summary>
        public static void score(string S, ref int sc1, ref int sc2, ref int sc3, ref int sc4, ref int sc5, bool debug)
        {
            // An empty separator array splits on whitespace, so runs of spaces yield empty
            // strings; the loop skips those without counting them.
            string[] Words = S.Split(new char[0]);

            const int MINWORDLENGTH = 4;

            // These match a capitalised or lowercase word, an all-capitals word, or a number, each
            // with optional brackets, quotes or trailing punctuation; for example "Hello," and
            // "(Word)." both count as good.
            Regex[] ReValidLowerWord = new Regex[]
                                   {
                                       new Regex(@"^[(]?[""]?[a-zA-Z][a-z]*[""]?[)]?[.,:]?$"),
				                       new Regex(@"^[(]?[""]?[A-Z]*[""]?[)]?[.,:]?$"),
				                       new Regex(@"^[0-9]*[.,]?[0-9]*[""']?$")
				                   };
            // These accept mixed letters and digits with one apostrophe or hyphen, such as "HeLLo"
            // or "e-mail", which fail the stricter tier.
            Regex[] ReValidWord = new Regex[]
		                           {
                                       new Regex(@"^[(]?[""]?[a-zA-Z0-9]*['-]?[a-zA-Z0-9]*[""]?[)]?[.,:]?$"),
                                       new Regex(@"^[0-9.,]*$")
		                           };
            // This matches tokens made only of symbols, such as "----".
            Regex[] ReInvalidWord = new Regex[]
		                             {
                                          new Regex(@"^[^a-zA-Z0-9]*$")
		                             };


            for (int i = 0; i < Words.Length; ++i)
            {
                bool done = false;
                if (Words[i] == "") continue;

                // For example, "cat" has three characters and goes straight to sc4 without any
                // regex test.
                if (Words[i].Length >= MINWORDLENGTH)
                {
                    for (int j = 0; j < ReValidLowerWord.Length; j++)
                    {
                        if (ReValidLowerWord[j].IsMatch(Words[i]))
                        {
                            sc1++;
                            if (debug) Console.WriteLine("Good word : " + Words[i]);
                            done = true;
                            break;
                        }
                    }

                    if (!done)
                    {
                        for (int j = 0; j < ReValidWord.Length; j++)
                        {
                            if (ReValidWord[j].IsMatch(Words[i]))
                            {
                                sc2++;
                                if (debug) Console.WriteLine("OK word : " + Words[i]);
                                done = true;
                                break;
                            }
                        }
                    }

                    if (!done)
                    {
                        for (int j = 0; j < ReInvalidWord.Length; j++)
                        {
                            if (ReInvalidWord[j].IsMatch(Words[i]))
                            {
                                sc3++;
                                if (debug) Console.WriteLine("BAD word : " + Words[i]);
                                done = true;
                                break;
                            }
                        }
                    }

                    if (!done)
                    {
                        sc5++;
                        if (debug) Console.WriteLine("INDETERMINATE : " + Words[i]);
                    }
                }
                else
                {
                    sc4++;
                }
            }
            if (debug)
            {
                System.Console.WriteLine("Scores");
                System.Console.WriteLine("sc1=" + sc1);
                System.Console.WriteLine("sc2=" + sc2);
                System.Console.WriteLine("sc3=" + sc3);
                System.Console.WriteLine("sc4=" + sc4);
                System.Console.WriteLine("sc5=" + sc5);
            }
        }

        /// <summary>
        /// factor1 is the ratio of good to bad words (sc1/sc3), and factor2 is the ratio of short
        /// tokens to good words (sc4/sc1). The tests run in order and the first match wins: 1 means
        /// turned 90 degrees, 0 means upright, 2 means upside down and 3 means unsure.
        /// </summary>
        public static int rotateDecision(int sc1, int sc2, int sc3, int sc4, int sc5, bool debug)
        {
            const double GBR = 2.0;
            const double SGR = 10;
            const double IDRM = 1.2;
            const int OKWCMIN = 3;
            const int OKWGRMIN = 3;
            const int MINSC1FORROTATION = 20;

            double factor1 = 0;
            double factor2 = 0;

            // A zero divisor falls back to the numerator itself, so sc1=2, sc3=0 gives factor1=2.
            if (sc3 != 0) factor1 = (double)sc1 / (double)sc3; else factor1 = sc1;
            if (sc1 != 0) factor2 = (double)sc4 / (double)sc1; else factor2 = sc4;

            if (debug)
            {
                Console.WriteLine("GBR=" + factor1);
                Console.WriteLine("SGR=" + factor2);
            }

            // Many short fragments with few or weak good words suggest sideways text; sc1=2,
            // sc3=0, sc4=50 gives factor2=25, and since sc1 is below 20 the result is 1.
            if (factor2 >= SGR && (sc1 < MINSC1FORROTATION || factor1 <= GBR))
            {
                if (debug)
                {
                    Console.WriteLine("Image is at 90 degrees");
                }
                return 1;
            }
            // For example, sc1=30, sc3=5, sc4=40 gives factor1=6 and factor2 about 1.33, so the
            // page is judged upright.
            if (factor1 >= GBR && sc1 >= OKWCMIN)
            {
                if (debug)
                {
                    Console.WriteLine("Image is OK");
                }
                return 0;
            }
            // This needs good words to be no more than 1.2 times bad words while at least three
            // acceptable words exist.
            if (factor1 <= IDRM && sc2 >= OKWGRMIN)
            {
                if (debug)
                {
                    Console.WriteLine("Image is Upside Down");
                }
                return 2;
            }
            if (debug)
            {
                Console.WriteLine("Not Sure");
            }
            return 3;
        }

        /// <summary>
        /// Any code outside 0 to 3 falls through with angle 0. An unsure result (3) still yields a
        /// 90 degree turn.
        /// </summary>
        public static int GetRotationAngleFromResult(int rotationResult)
        {
            int rotationAngle = 0; 

            switch (rotationResult)
            {
                case 0:
                    {
                        //Normal                                                       
                        break;
                    }
                case 1:
                    {
                        //rotate right                                               
                        rotationAngle = 270;       
                        break;
                    }
                case 2:
                    {
                        //upside down                                              
                        rotationAngle = 180;
                        break;
                    }
                case 3:
                    {
                        //not sure                                               
                        rotationAngle = 90;
                        break;
                    }
            }

            return rotationAngle;
        }

        /// <summary>
        /// An angle of 0 skips the native call, so this method writes no output file in that case.
        /// </summary>
        public static void RotateJpg(string input, string output, int angle)
        {
            try
            {
                if (angle != 0)
                {
                    leptonicaRotateJPEG( input, output, angle);
                    
                }             
                      
            }
            catch (Exception ex)
            {
                throw ex;
            }            

        }

        public static void RotateBmp(string input, string output, int angle)
        {
            try
            {
                if (angle != 0)
                {
                    leptonicaRotateBMP(input, output, angle);

                }                        
            }
            catch (Exception ex)
            {
                throw ex;
            }           

        }

        /// <summary>
        /// The format is compared case-sensitively against "JPEG" and "GROUP4"; any other value
        /// copies the source over the output unchanged.
        /// </summary>
        public static void SaveBmpToFinalFormat(string source, string output, string format)
        {
            if (format == @"JPEG") leptonicaSaveBMPAsJPEG(source, output);
            else if (format == @"GROUP4") leptonicaSaveBMPAsGroup4TIFF(source, output);
            else System.IO.File.Copy(source, output, true);
        }

        #endregion
    }
}
