/*
 * Drives the Cuneiform engine through PumaHelper, one page at a time. Initialize starts the
 * engine. OcrImageFile turns a TIFF into a BMP, recognises it and scores the text with AutoRotate.
 * When Autorotate is non-zero, it tries one corrective rotation and keeps it only if the turned
 * page scores upright. It then has SaveOcrTextToFiles write the queued outputs from the page still
 * open in the engine. RotateImages later applies BestRotation to the page's image files, and
 * ReleaseOcrEngine closes the page before shutting the engine down. The scores, word counts and
 * _pageOpen flag are reset on every recognition, so they describe only the last run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Cuneiform.Enum;
using Welsavex.OCR.Definitions.Enums;
using Welsavex.OCR.Definitions.Interfaces;
using Welsavex.OCR.Definitions.Structs;

namespace Welsavex.Ocr.OcrEngine
{
    /// <summary>
    /// IOcrEngine over the Cuneiform engine. Recognises one page at a time, scores its text with
    /// AutoRotate and, when Autorotate is set, finds the rotation that makes the page read upright;
    /// OcrImageFile writes the outputs added with AddOutputFileFormatAndName.
    /// </summary>
    public class EngineWrapper : IOcrEngine
    {
        private List<LanguageStruct> _supportedLanguages;
        private List<FormatStruct> _outputFormats;
        /// <summary>
        /// Outputs queued for the next SaveOcrTextToFiles, which clears the queue. Pairs are used
        /// so one format can be queued twice with different paths.
        /// </summary>
        private List<KeyValuePair<OutputFormatEnum, string>> _outputFiles;
        private LanguageEnum _languageCode;
        private OutputFormatEnum _outputformat;
        private string _outfilename;
        private string _imageFilePath;
        private string _imageFormat;
        private string _tempFolder;
        /// <summary>
        /// The turned BMP kept by the last OcrImageFile. RotateImages copies it over a .bmp source,
        /// and the next OcrImageFile clears it.
        /// </summary>
        private string _rotatedImage;
        private int _pictures;
        private int _tables;
        private int _autorotate;
        /// <summary>
        /// Rotation in degrees: 0, or the angle that made the page score upright.
        /// </summary>
        private int _bestRotation;
        private int _dotmatrix;
        private int _oneColumn;
        private int _debug;
        private int _sc1;
        private int _sc2;
        private int _sc3;
        private int _sc4;
        private int _sc5;
        private int _matchedWords;
        private int _mismatchedWords;
        private int _dictionaryLookup;
        private int _heuristics;
        private int _flipDetect;
        private bool _useMrcImages;
        /// <summary>
        /// Tracks whether the engine holds an open page, so ClosePage calls PUMA_XClose only when
        /// one is open.
        /// </summary>
        private bool _pageOpen;

        public EngineWrapper()
        {
            _supportedLanguages = new List<LanguageStruct>();
            // Every LanguageEnum member becomes a supported language named by its member name, for
            // example RussianEnglish.
            foreach (LanguageEnum language in Enum.GetValues(typeof(LanguageEnum)))
            {
                _supportedLanguages.Add(new LanguageStruct(language, language.ToString()));
            }
            // ToFile isn't offered, and TableText shares the txt extension with ToText.
            _outputFormats = new List<FormatStruct>()
            {
                new FormatStruct(OutputFormatEnum.ToText, "txt", "Plain text"),
                new FormatStruct(OutputFormatEnum.ToRTF, "rtf", "Rich text format"),
                new FormatStruct(OutputFormatEnum.TableText, "txt", "Plain text, tables as text"),
                new FormatStruct(OutputFormatEnum.ToHtml, "html", "HTML"),
                new FormatStruct(OutputFormatEnum.ToHocr, "hocr", "hOCR, HTML with word and character boxes")
            };
            _outputFiles = new List<KeyValuePair<OutputFormatEnum, string>>();
            _languageCode = LanguageEnum.English;
            _outputformat = OutputFormatEnum.ToText;
            _outfilename = "";
            _imageFilePath = "";
            _imageFormat = "";
            _tempFolder = Path.GetTempPath();
            // Dictionary lookup, heuristics and flip detection start switched on (1), while
            // Pictures, Tables, Autorotate, Dotmatrix and OneColumn start at 0.
            _dictionaryLookup = 1;
            _heuristics = 1;
            _flipDetect = 1;
        }

        public List<LanguageStruct> SupportedLanguages { get { return _supportedLanguages; } }

        public List<FormatStruct> OutputFormats { get { return _outputFormats; } }

        public LanguageEnum LanguageCode { get { return _languageCode; } set { _languageCode = value; } }

        public OutputFormatEnum Outputformat { get { return _outputformat; } set { _outputformat = value; } }

        public string Outfilename { get { return _outfilename; } set { _outfilename = value; } }

        public string ImageFilePath { get { return _imageFilePath; } set { _imageFilePath = value; } }

        public string ImageFormat { get { return _imageFormat; } set { _imageFormat = value; } }

        public int Pictures { get { return _pictures; } set { _pictures = value; } }

        public int Tables { get { return _tables; } set { _tables = value; } }

        public int Autorotate { get { return _autorotate; } set { _autorotate = value; } }

        public int BestRotation { get { return _bestRotation; } }

        public int Dotmatrix { get { return _dotmatrix; } set { _dotmatrix = value; } }

        public int OneColumn { get { return _oneColumn; } set { _oneColumn = value; } }

        /// <summary>
        /// Write-only; the value is passed to every AutoRotate call.
        /// </summary>
        public int DebugOutput { set { _debug = value; } }

        public int Sc1 { get { return _sc1; } }

        public int Sc2 { get { return _sc2; } }

        public int Sc3 { get { return _sc3; } }

        public int Sc4 { get { return _sc4; } }

        public int Sc5 { get { return _sc5; } }

        public string TempFolder { get { return _tempFolder; } set { _tempFolder = value; } }

        public bool UseMrcImages { get { return _useMrcImages; } set { _useMrcImages = value; } }

        public int MatchedWords { get { return _matchedWords; } }

        public int MismatchedWords { get { return _mismatchedWords; } }

        /// <summary>
        /// These three switches are write-only, and any non-zero value turns the check on.
        /// </summary>
        public int DictionaryLookup { set { _dictionaryLookup = value; } }

        public int Heuristics { set { _heuristics = value; } }

        public int FlipDetect { set { _flipDetect = value; } }

        /// <summary>
        /// Percentage of a page's words that must be found in the dictionary for the page to read
        /// upright.
        /// </summary>
        public void SetWordMatchThreshold(float threshold)
        {
            // WordMatchThreshold is static on AutoRotate, so every EngineWrapper shares one
            // threshold.
            AutoRotate.WordMatchThreshold = threshold;
        }

        public void Initialize()
        {
            // PUMA_Init must succeed before any recognition; on failure, the engine's return code
            // goes into the exception message.
            if (!PumaHelper.PUMA_Init(0, IntPtr.Zero))
                throw EngineError("PUMA_Init");
        }

        public void ReleaseOcrEngine()
        {
            // The page is closed first so none is left open when PUMA_Done runs.
            ClosePage();
            PumaHelper.PUMA_Done();
        }

        public void OcrImageFile()
        {
            // Uses the path last set through ImageFilePath.
            OcrImageFile(_imageFilePath);
        }

        /// <summary>
        /// Recognises the page, keeps its scores and, with Autorotate set, tries the rotation the
        /// scores (or, when they give no angle, flip detection) point to: the turned page is kept
        /// only when it reads upright. Then writes the outputs added for this page.
        /// </summary>
        public void OcrImageFile(string sourceFilePath)
        {
            _imageFilePath = sourceFilePath;
            // Rotation state is reset per page, so a BestRotation from an earlier page never
            // carries over.
            _bestRotation = 0;
            _rotatedImage = null;
            string bmp = sourceFilePath;
            string ext = Path.GetExtension(sourceFilePath).ToLowerInvariant();
            // Only .tif and .tiff, in any case, are converted. Any other file is passed to
            // Recognize as is, and Recognize reads it as a bitmap file.
            if (ext == ".tif" || ext == ".tiff")
            {
                bmp = TempFile(sourceFilePath, ".bmp");
                AutoRotate.SaveTIFFToBMP(sourceFilePath, bmp, _debug);
            }
            int result = ScorePage(Recognize(bmp));
            // No rotation is tried when the first score already reads upright (Degress0).
            if (_autorotate != 0 && result != (int)AutoRotateResult.Degress0)
            {
                int angle = AutoRotate.GetRotationAngleFromResult(result);
                // When the scores map to angle 0, flip detection is used if enabled, and a
                // positive result counts as upside down (180).
                if (angle == 0 && _flipDetect != 0 && AutoRotate.FlipDetect(bmp, _debug) > 0)
                    angle = 180;
                if (angle != 0)
                {
                    // The turned copy is named after the source and the angle, for example
                    // page1_90.bmp, in the temp folder.
                    string rotated = TempFile(sourceFilePath, "_" + angle + ".bmp");
                    AutoRotate.RotateBmp(bmp, rotated, angle, _debug);
                    // If the turned page doesn't score upright, the copy is deleted and the
                    // original is recognised again. That way the open page and the scores are the
                    // original's when the outputs are saved.
                    if (ScorePage(Recognize(rotated)) == (int)AutoRotateResult.Degress0)
                    {
                        _bestRotation = angle;
                        _rotatedImage = rotated;
                    }
                    else
                    {
                        File.Delete(rotated);
                        ScorePage(Recognize(bmp));
                    }
                }
            }
            // Outputs are written from whichever page is open: the turned one if it was kept.
            SaveOcrTextToFiles();
        }

        public void AddOutputFileFormatAndName(OutputFormatEnum outputFormat, string filePath)
        {
            _outputFiles.Add(new KeyValuePair<OutputFormatEnum, string>(outputFormat, filePath));
        }

        /// <summary>
        /// Writes the recognised page to each output added (or, when none was added, to Outfilename
        /// in Outputformat), UTF-8, then forgets the outputs.
        /// </summary>
        public void SaveOcrTextToFiles()
        {
            // Outfilename with Outputformat is used only when nothing was queued; with an empty
            // name and an empty queue, nothing is written.
            if (_outputFiles.Count == 0 && !String.IsNullOrEmpty(_outfilename))
                AddOutputFileFormatAndName(_outputformat, _outfilename);
            foreach (KeyValuePair<OutputFormatEnum, string> output in _outputFiles)
            {
                // Every output is saved as UTF-8. The first failure throws before the queue is
                // cleared, so the queued outputs stay in place.
                if (!PumaHelper.PUMA_XSave(output.Value, (int)output.Key, (int)CodeEnum.PUMA_CODE_UTF8))
                    throw EngineError("PUMA_XSave " + output.Value);
            }
            _outputFiles.Clear();
        }

        /// <summary>
        /// Turns the page images that go with the recognised page by BestRotation: the OCR bitmap
        /// (replaced by the turned copy made while finding the rotation), the final JPEG or G4 TIFF
        /// and, with MRC images, the text, foreground and background layers.
        /// </summary>
        public bool RotateImages()
        {
            // The page's image files share the source's folder and base name, so p1.bmp leads to
            // p1.jpg, p1.tif and p1_text.tif in the same folder.
            string fName = Path.Combine(Path.GetDirectoryName(_imageFilePath), Path.GetFileNameWithoutExtension(_imageFilePath));
            // The kept BMP replaces the source only when the source is itself a .bmp file.
            if (_rotatedImage != null && Path.GetExtension(_imageFilePath).ToLowerInvariant() == ".bmp")
            {
                File.Copy(_rotatedImage, _imageFilePath, true);
                File.Delete(_rotatedImage);
                _rotatedImage = null;
            }
            // ImageFormat is compared exactly with "JPEG" and "GROUP4"; any other value turns
            // neither file.
            if (_imageFormat == "JPEG")
                RotateFile(fName + ".jpg", AutoRotate.RotateJpg);
            else if (_imageFormat == "GROUP4")
                RotateFile(fName + ".tif", AutoRotate.RotateGroup4);
            if (_useMrcImages)
            {
                RotateFile(fName + "_text.tif", AutoRotate.RotateGroup4);
                RotateFile(fName + "_fg.jpg", AutoRotate.RotateJpg);
                RotateFile(fName + "_bg.jpg", AutoRotate.RotateJpg);
                RotateFile(fName + "_jb2.bmp", AutoRotate.RotateBmp);
            }
            // Returns true in every case; files that don't exist are skipped, not reported.
            return true;
        }

        private void RotateFile(string file, Action<string, string, int, int> rotate)
        {
            if (!File.Exists(file))
                return;
            // The file is turned into a temp copy named with _rot and its own extension, then
            // copied back over the original so the path stays the same.
            string rotated = TempFile(file, "_rot" + Path.GetExtension(file));
            rotate(file, rotated, _bestRotation, _debug);
            File.Copy(rotated, file, true);
            File.Delete(rotated);
        }

        /// <summary>
        /// Scores the text into Sc1..Sc5 and the matched and mismatched word counts, and gives the
        /// page's AutoRotateResult: from the scores when Heuristics is set, and not upright when
        /// DictionaryLookup is set and too few words were found.
        /// </summary>
        private int ScorePage(string text)
        {
            // All scores and word counts are zeroed before AutoRotate.Score fills them through
            // ref.
            _sc1 = _sc2 = _sc3 = _sc4 = _sc5 = 0;
            _matchedWords = _mismatchedWords = 0;
            AutoRotate.Score(text, ref _sc1, ref _sc2, ref _sc3, ref _sc4, ref _sc5, ref _matchedWords, ref _mismatchedWords, _debug);
            int result = (int)AutoRotateResult.Degress0;
            // With Heuristics off, the result stays Degress0 unless dictionary lookup rejects it.
            if (_heuristics != 0)
                result = AutoRotate.RotateDecision(_sc1, _sc2, _sc3, _sc4, _sc5, _debug);
            // Dictionary lookup can only change an upright result to Unknown, which makes
            // OcrImageFile try a rotation; it never picks an angle itself.
            if (_dictionaryLookup != 0 && result == (int)AutoRotateResult.Degress0 && AutoRotate.IsBadOrUnknownUsingLookup(_matchedWords, _mismatchedWords, _debug))
                result = (int)AutoRotateResult.Unknown;
            return result;
        }

        /// <summary>
        /// Opens the bitmap in the engine (as a DIB), runs page analysis and final recognition with
        /// the current options and returns the page's text. The page stays open for saving.
        /// </summary>
        private string Recognize(string bmpFile)
        {
            // Any page still open is closed first, so the engine holds at most one page at a time.
            ClosePage();
            // Options are pushed before every open, so a changed language or layout flag applies
            // to the next recognition, including the re-runs made during autorotation.
            SetOption(PumaExportEntriesEnum.PUMA_Word32_Language, (int)_languageCode);
            SetOption(PumaExportEntriesEnum.PUMA_Bool32_OneColumn, _oneColumn);
            SetOption(PumaExportEntriesEnum.PUMA_Bool32_DotMatrix, _dotmatrix);
            SetOption(PumaExportEntriesEnum.PUMA_Word32_Pictures, _pictures);
            SetOption(PumaExportEntriesEnum.PUMA_Word32_Tables, _tables);
            byte[] bitmap = File.ReadAllBytes(bmpFile);
            // The byte array is pinned so the engine receives a fixed address; the pin is freed in
            // finally even if the open throws.
            GCHandle pin = GCHandle.Alloc(bitmap, GCHandleType.Pinned);
            try
            {
                // The DIB follows the 14 byte file header.
                _pageOpen = PumaHelper.PUMA_XOpen(pin.AddrOfPinnedObject() + 14, bmpFile);
            }
            finally
            {
                pin.Free();
            }
            if (!_pageOpen)
                throw EngineError("PUMA_XOpen " + bmpFile);
            if (!PumaHelper.PUMA_XPageAnalysis())
                throw EngineError("PUMA_XPageAnalysis");
            if (!PumaHelper.PUMA_XFinalRecognition())
                throw EngineError("PUMA_XFinalRecognition");
            // The text comes back through a temporary UTF-8 file named after the bitmap with
            // _engine.txt, which is deleted once read.
            string textFile = TempFile(bmpFile, "_engine.txt");
            if (!PumaHelper.PUMA_XSave(textFile, (int)OutputFormatEnum.ToText, (int)CodeEnum.PUMA_CODE_UTF8))
                throw EngineError("PUMA_XSave " + textFile);
            string text = File.ReadAllText(textFile);
            File.Delete(textFile);
            return text;
        }

        private void ClosePage()
        {
            if (_pageOpen)
                PumaHelper.PUMA_XClose();
            // Cleared even when no page was open.
            _pageOpen = false;
        }

        private static void SetOption(PumaExportEntriesEnum option, int value)
        {
            // Every option is sent as a 32-bit int by reference; the bool options use 0 for off
            // and non-zero for on.
            PumaHelper.PUMA_SetImportData((uint)option, ref value);
        }

        private string TempFile(string file, string suffix)
        {
            // A null or empty TempFolder falls back to the system temp path.
            string folder = String.IsNullOrEmpty(_tempFolder) ? Path.GetTempPath() : _tempFolder;
            return Path.Combine(folder, Path.GetFileNameWithoutExtension(file) + suffix);
        }

        private static Exception EngineError(string call)
        {
            // Every engine failure becomes an InvalidOperationException that names the call and
            // carries PUMA_GetReturnCode, for example "PUMA_XPageAnalysis failed with engine code"
            // followed by that code.
            return new InvalidOperationException(String.Format("{0} failed with engine code {1}", call, PumaHelper.PUMA_GetReturnCode()));
        }
    }
}
