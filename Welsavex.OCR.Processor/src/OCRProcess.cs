/*
 * Runs as a console worker that takes OCR jobs over a named pipe and processes page images one at
 * a time with the OCR engine. Main loads defaults from Properties.xml, applies command-line
 * options through the same DecodeCommand parser that handles pipe messages, decides trial status,
 * initialises the engine, then calls Run every 100 ms. Pipe commands only set shared static fields
 * and raise the _ocrFile flag. Run then picks up the job, and OcrFile can preprocess a TIFF page
 * with welsavexImage.exe, OCRs the image, builds JBIG2 layers with jbig2enc.exe and reports over
 * the pipe. A threading timer, the shared child-process handle and Environment.Exit calls end the
 * process on timeout, failure, disconnect or /terminate.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text;
using System.Globalization;
using System.Security.Permissions;
using Welsavex.OCR.Definitions.Interfaces;
using Welsavex.Communications;
using Welsavex.OCR.Definitions.Enums;
using Welsavex.Shared.Settings.Enum;
using Welsavex.OCR.Definitions.Structs;
using Welsavex.Shared.Settings;

namespace Welsavex.OCR.Processor
{
    /// <summary>
    /// All members are static, so one process serves one job at a time, and every helper reads
    /// whatever fields the most recently decoded command left behind.
    /// </summary>
    class OcrProcess
    {
        /// <summary>
        /// Returns the folder holding this assembly, with a trailing separator, and caches it in
        /// _resourceFolder. Main calls this before the command line is parsed, so Properties.xml is
        /// always read from the assembly folder. A later /resources option overwrites the cache,
        /// which redirects the later lookups of welsavexImage.exe, jbig2enc.exe and the license
        /// file.
        /// </summary>
        public static string GetResourceFolder()
        {
            if (!String.IsNullOrEmpty(_resourceFolder))
                return _resourceFolder;
            
            string codeBase = Assembly.GetAssembly(typeof(OcrProcess)).CodeBase;
            string resourceFolder = codeBase.Substring(codeBase.IndexOf("file://") + 7);

            resourceFolder = Path.GetDirectoryName(resourceFolder);
            _resourceFolder = resourceFolder + Path.DirectorySeparatorChar;
            return _resourceFolder;
        }
        /// <summary>
        /// A value of -1 (the default) turns blank-page detection off. Any value of zero or more
        /// makes OcrFile count the "on" pixels of the preprocessed image and report the page as
        /// blank when the count is below this threshold.
        /// </summary>
        public static int BlankPageThreshold
        {
            get { return _blankPageThreshold; }
            set { _blankPageThreshold = value; }
        }
        /// <summary>
        /// Bit values passed to the Win32 SetErrorMode call, matching the SEM_FAILCRITICALERRORS,
        /// SEM_NOGPFAULTERRORBOX, SEM_NOALIGNMENTFAULTEXCEPT and SEM_NOOPENFILEERRORBOX constants,
        /// so they can be combined with bitwise OR.
        /// </summary>
        [Flags]
        public enum ErrorModes : int
        {
            Default = 0x0,
            FailCriticalErrors = 0x0001,
            NoGpFaultErrorBox = 0x0002,
            NoAlignmentFaultExcept = 0x0004,
            NoOpenFileErrorBox = 0x8000
        }
        /// <summary>
        /// Managed mirror of the Win32 OSVERSIONINFO structure used by GetVersionEx. The field
        /// order and the 128-character inline CSD string must match the native layout, and
        /// dwOSVersionInfoSize must hold the marshalled size before the call.
        /// </summary>
        public struct OSVERSIONINFO
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            /// <summary>
            /// ByValTStr with SizeConst 128 marshals a fixed inline character array rather than a
            /// pointer, as the native structure expects.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
        }
        /// <summary>
        /// Native page-count export of the helper imaging library; strings marshal with the default
        /// ANSI conversion because no CharSet is given.
        /// </summary>
        [DllImport("welsaveximage.dll")]
        private static extern int TIFFPages(string tiff);
        /// <summary>
        /// Native preprocessing entry point of the helper library; the arguments line up with those
        /// that GetPreprocessingCommand passes to welsavexImage.exe.
        /// </summary>
        [DllImport("welsaveximage.dll")]
        private static extern int welsavexPreProcess(string tiff, int page, string bmp, bool deskew, int despeckle, int boxsize, string output, string typeout, bool isTrial, int binarize, string morph, bool savepredespeckle, double maxDeskew, bool debug);
        /// <summary>
        /// Returns the bits per pixel of a TIFF page. PreProcessTiffPage passes _tiffPage - 1, so
        /// the page argument is zero-based, and uses the result to choose JPEG or Group 4 output.
        /// </summary>
        [DllImport("welsaveximage.dll")]
        private static extern int TIFFPageBPP(string tiff, int page);
        /// <summary>
        /// Consulted only when /adx was given, to decide trial mode from the native library instead
        /// of a license key.
        /// </summary>
        [DllImport("welsaveximage.dll")]
        private static extern bool isLicensed();
        /// <summary>
        /// Counts the foreground pixels in an image file; OcrFile compares the count with
        /// BlankPageThreshold.
        /// </summary>
        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaCountPixelsOn(string image);
        /// <summary>
        /// Writes one page of a TIFF as a BMP. Callers treat a non-zero result (or -1 in OcrFile)
        /// as failure.
        /// </summary>
        [DllImport("welsaveximage.dll")]
        private static extern int leptonicaSaveTIFFPageAsBMP(string source, string destination, int page);

        /// <summary>
        /// Pre-Vista Windows Error Reporting exclusion, so a crash of this executable does not
        /// raise the reporting dialog.
        /// </summary>
        [DllImport("faultrep.dll", CharSet = CharSet.Unicode)]
        private static extern bool AddERExcludedApplication(string name);
        /// <summary>
        /// Vista-and-later replacement for AddERExcludedApplication; the false argument limits the
        /// exclusion to the current user.
        /// </summary>
        [DllImport("Wer.dll", CharSet = CharSet.Unicode)]
        private static extern bool WerAddExcludedApplication(string name, bool bAllUsers);
        /// <summary>
        /// Returns the previous process error mode while setting the new one; Main uses that return
        /// value to merge the old flags with the new ones.
        /// </summary>
        [DllImport("Kernel32.dll")]
        static extern uint SetErrorMode(uint uMode);
        /// <summary>
        /// Fills the OSVERSIONINFO passed by reference; the caller must set dwOSVersionInfoSize
        /// first.
        /// </summary>
        [DllImport("kernel32.Dll")]
        public static extern short GetVersionEx(ref OSVERSIONINFO versionInfo);
        /// <summary>
        /// Win32 conversion of a long path to its 8.3 short form. It returns the length written, or
        /// 0 on failure, and the StringBuilder must be pre-sized to the length passed.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName
        ([MarshalAs(UnmanagedType.LPTStr)]
            string path,
             [MarshalAs(UnmanagedType.LPTStr)]
            StringBuilder shortPath,
             int shortPathLength
             );
        [DllImport("kernel32.Dll")]
        public static extern int GetLastError();

        #region members
        /// <summary>
        /// OCR time limit in milliseconds, 30 seconds by default. Main replaces it with the
        /// Properties.xml value unless a /timeout= argument was given.
        /// </summary>
        private static int _ocrTimeoutMilliSeconds = 30000;

        /// <summary>
        /// Holds either the path of a single .bmp page to OCR or, for any other value, a folder
        /// whose .bmp files are all processed; Run tells the two apart by the ".bmp" ending.
        /// </summary>
        private static string _imageForOcr;
        private static IOcrEngine _ocrEngine;
        /// <summary>
        /// Controls the Main polling loop. PipeConnectionEventHandler sets it, but a disconnect
        /// exits the process before the field changes.
        /// </summary>
        private static bool _keepAlive;
        private static PipeMessagingClient _pipeMessaging;
        /// <summary>
        /// Multi-page TIFF that preprocessing reads the page from; set by /pp= or by the tiff*
        /// sub-argument of /ocr and /mrc.
        /// </summary>
        private static string _sourceTiff;
        private static bool _performPreProcessing;
        private static bool _isTrial;
        /// <summary>
        /// Raised by /ocr or /mrc on the pipe thread and cleared by Run on the main thread; it is
        /// the only hand-off between the two.
        /// </summary>
        private static bool _ocrFile;
        private static string _licenseString;
        /// <summary>
        /// One-based page number from the page* sub-argument; subtract one before it is passed to
        /// the native page functions.
        /// </summary>
        private static int _tiffPage;
        private static Version _currentVersion;
        /// <summary>
        /// Output formats requested by /pdf, /hocr, /txt, /rtf and /html. Each format is added at
        /// most once and none is ever removed, so the list grows for the life of the process.
        /// </summary>
        private static List<OutputFormatEnum> _outputFormats = new List<OutputFormatEnum>();
        /// <summary>
        /// Default pipe name; /pipeName on the command line must come before the pipe client is
        /// created in Main to take effect.
        /// </summary>
        private static string _pipeName = "ocrProcessPipe";
        /// <summary>
        /// Working folder for engine temporaries and OcrProcess.log; it always ends with a
        /// directory separator because /tempfolder appends one when missing.
        /// </summary>
        private static string _tempfolder = Path.GetTempPath() + "WelsavexOcr" + Path.DirectorySeparatorChar;
        /// <summary>
        /// Bit mask of ProcessorDebug flags: each flag turns on one category of logging, and any
        /// non-zero value also echoes log lines to the console.
        /// </summary>
        private static int _debug = 0;
        private static bool autobahnDX = false;
        /// <summary>
        /// Two-stage timeout flag. The first timer tick only sets it, and a later tick that finds
        /// it set ends the process.
        /// </summary>
        private static bool _timeoutStarted = false;
        /// <summary>
        /// The running child process, if any. It is shared with OcrTimeout so a stalled helper can
        /// be killed, and it is reset to null once the launch finishes.
        /// </summary>
        private static Process _process;
        private static string _resourceFolder;
        /// <summary>
        /// Set by /mrc and cleared by /ocr. It selects the mixed raster (text, foreground and
        /// background) layer generation during preprocessing and tells the engine to use those
        /// images.
        /// </summary>
        private static bool _mrc = false;
        private static bool _deskew;
        private static int _despeckle;
        private static int _boxSize;
        /// <summary>
        /// Threshold passed to preprocessing; 200 is also the fixed value of the second,
        /// default-settings pass.
        /// </summary>
        private static int _binarize = 200;
        private static int _blankPageThreshold = -1;
        private static string _morph;
        private static string _removeLines;
        private static int _autorotate;
        private static bool _savePredespeckle;
        private static bool _tables;
        private static bool _noPictures;
        private static bool _onecolumn;
        private static bool _dotmatrix;
        /// <summary>
        /// Largest deskew angle allowed to preprocessing; the settings file overwrites it.
        /// </summary>
        private static float _maxDeskew = 10;
        private static int _mrcForegroundFactor = 3;
        private static int _mrcBackgroundFactor = 3;
        private static int _mrcQuality = 75;
        private static string _jbig2EncFlags = string.Empty;
        private static int _textLayerMaxBoxes = 0;
        private static int _textLayerFilterWidth = 130;
        private static int _textLayerFilterHeight = 130;
        private static double _textLayerFilterRatio = 1;
        private static double _textLayerFilterPercentage = 0.6;
        private static int _textLayerFilterWidthInverted = 40;
        private static int _textLayerFilterHeightInverted = 40;
        private static double _textLayerFilterRatioInverted = 0.95;
        private static double _textLayerFilterPercentageInverted = 0.5;
        private static float _blackPixelLimit = (float)0.65;
        private static float _minDeskewConfidence = (float)3.0;
        private static int _grayscaleQuality = 0;
        private static bool _optimiseOcr = false;
        /// <summary>
        /// Index of the Properties.xml settings set, taken from the numeric prefix of the image
        /// file name. It is used only when /optimiseocr is active.
        /// </summary>
        private static int _setID = 0;
        private static Parser _settingsParser;
        #endregion

        /// <summary>
        /// Entry point. It configures everything before the engine is initialised and the pipe is
        /// opened, then serves pipe jobs until the pipe drops or /terminate exits. It returns 0 on
        /// a normal loop exit and 1 when setup or the loop throws.
        /// </summary>
        [MTAThread]
        [SecurityPermissionAttribute(SecurityAction.Demand, ControlAppDomain = true)]
        static int Main(string[] args)
        {
            // The bare executable file name is the key that the Windows Error Reporting exclusion
            // calls expect.
            string executableName = System.IO.Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName);
            // Hooked first, so an exception on any thread, including pipe and timer callbacks, is
            // logged and ends the process instead of hanging it.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            // Picks the Windows Error Reporting API that matches the OS generation; both only
            // suppress crash dialogs for this executable.
            bool osIsVistaOrGreater = UseWerAddExcludedApplication();
            if (osIsVistaOrGreater)
            {
                WerAddExcludedApplication(executableName, false);
            }
            else
            {
                AddERExcludedApplication(executableName);
            }
            // Resets the option fields before parsing, so the command line and settings file start
            // from known values.
            _debug = 0;
            int returnCode = 0;
            _keepAlive = true;
            _autorotate = 0;
            _noPictures = true;
            _tables = false;
            _savePredespeckle = false;
            _morph = "";
            _removeLines = "";
            _ocrFile = false;
            // The file version becomes _currentVersion, which the license check compares against
            // the version the key allows.
            Assembly assembly = Assembly.GetExecutingAssembly();
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            _currentVersion = new Version(fileVersionInfo.FileVersion);
            try
            {
                // The engine must exist before SetupOptionsFromPropertiesFile, which writes engine
                // properties and casts the engine to EngineWrapper.
                _ocrEngine = new Ocr.OcrEngine.EngineWrapper();
                _settingsParser = new Parser(GetResourceFolder() + "Properties.xml");
                // Settings set 0 is applied first and the command line second, so an explicit
                // option overrides the file default for the same field.
                SetupOptionsFromPropertiesFile(0);
                ParseCommandLine(args);
                //Set up any parameters before calling Initialise
                _ocrEngine.TempFolder = _tempfolder;

                // Default mode suppresses the general-protection-fault dialog only; a non-zero
                // ErrorMode in the settings file replaces it.
                uint errorModeFlag = (uint)(ErrorModes.NoGpFaultErrorBox);
                if (_settingsParser.ErrorMode != 0)
                {
                    errorModeFlag = (uint)_settingsParser.ErrorMode;
                }
                // SetErrorMode returns the mode in force before the call. The second call ORs that
                // old mode with the new flags, so flags already set for the process are kept.
                uint previousMode = SetErrorMode(errorModeFlag);
                SetErrorMode(previousMode | errorModeFlag);
                // The /timeout argument is applied during parsing, so the settings-file timeout is
                // only taken when that argument is absent.
                if (!Array.Exists(args, arg => arg.StartsWith("/timeout=")))
                    _ocrTimeoutMilliSeconds = _settingsParser.OcrTimeout;
                // With /adx the native library decides trial mode; otherwise a key, from the
                // string or from the license file in the resource folder, decides it.
                if (autobahnDX)
                {
                    _isTrial = !isLicensed();
                }
                else
                {
                    _licenseString = "YOUR_LICENSE_KEY";
                    Key theLicense;
                    // An empty key string falls back to reading the license file from
                    // _resourceFolder, which by now may be the /resources override.
                    if (!String.IsNullOrEmpty(_licenseString))
                    {
                        theLicense = License.CreateKeyFromString(_licenseString);
                    }
                    else
                    {
                        theLicense = License.GetKeyFromFile(_resourceFolder);
                    }
                    // A full key becomes trial if it has a stored expiry that has passed, or if
                    // this build's major.minor version is above the key's. For example, build 3.2
                    // with a key for 3.4 passes (3 == 3 and 2 <= 4), while a key for 2.9 fails (3
                    // < 2 and 3 == 2 are both false), so trial mode is set.
                    if (!theLicense.IsTrial)
                    {
                        if ((theLicense.ExpiryStored && DateTime.Compare(theLicense.Expiry, DateTime.Now) < 0) ||
                           !((_currentVersion.Major < theLicense.Version.Major) || (_currentVersion.Major == theLicense.Version.Major && _currentVersion.Minor <= theLicense.Version.Minor)))
                        {
                            _isTrial = true;
                        }
                        else
                            _isTrial = false;
                    }
                    else
                        _isTrial = theLicense.IsTrial;
                }
                // Cleared here and enabled per job by the pp* sub-argument or by /pp=.
                _performPreProcessing = false;
                if ((_debug & (int)ProcessorDebug.OrchestratorLog) > 0)
                {
                    LogMessage(@"Welsavex OCR Process launched");
                }
                if ((_debug & (int)ProcessorDebug.OrchestratorLog) > 0)
                {
                    LogMessage(String.Format("Version = {0}, Trial = {1}", _currentVersion, _isTrial));
                }

                // Initialised only after every engine property and the temp folder are set,
                // because the engine reads its settings at initialisation.
                _ocrEngine.Initialize();

                // The pipe client is created after parsing so a /pipeName argument is honoured.
                // Handlers are attached before the connection wait, so connection events and
                // incoming commands reach DecodeCommand and PipeConnectionEventHandler.
                _pipeMessaging = new PipeMessagingClient(_pipeName);
                _pipeMessaging.MessageReceived += new PipeMessagingClient.MessageReceivedHandler(DecodeCommand);
                _pipeMessaging.PipeConnected += new PipeMessagingClient.PipeConnectionEventHandler(PipeConnectionEventHandler);

                // Spins without sleeping until the pipe client reports a connection; no job can
                // arrive before then.
                while (!_pipeMessaging.Connected)
                {
                }
                // Jobs are decoded on the pipe callback, which only sets fields; this loop runs
                // the work on the main thread, checking every 100 ms.
                while (_keepAlive)
                {
                    Run();
                    Thread.Sleep(100);
                }
                _ocrEngine.ReleaseOcrEngine();
            }
            catch (Exception e)
            {
                // LogMessage writes nothing unless _debug has bits set, so with debugging off a
                // startup failure shows only as exit code 1.
                LogMessage(e.Message);
                LogMessage(e.StackTrace);
                returnCode = 1;
            }
            if ((_debug & (int)ProcessorDebug.OrchestratorLog) > 0)
            {
                LogMessage("Complete with exit code: " + returnCode);
            }
            return returnCode;
        }
        /// <summary>
        /// Returns true when GetVersionEx reports major version 6 or higher, the Vista-and-later
        /// family that offers WerAddExcludedApplication.
        /// </summary>
        static bool UseWerAddExcludedApplication()
        {
            bool result = false;
            OSVERSIONINFO os;
            os = new OSVERSIONINFO();
            // GetVersionEx requires the structure size to be filled in before the call.
            os.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFO));
            GetVersionEx(ref os);
            if (os.dwMajorVersion >= 6)
                result = true;
            return result;
        }

        /// <summary>
        /// The process exits with -1 from the finally block, so it ends even when casting or
        /// logging the exception throws.
        /// </summary>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Exception ex = (Exception)e.ExceptionObject;
                LogMessage("OcrProcess: Unhandled exception:" + ex.ToString());
            }
            finally
            {
                Environment.Exit(-1);		// terminate immediately
            }
        }

        /// <summary>
        /// Called by the main loop. It consumes the _ocrFile flag and dispatches to single-file or
        /// whole-folder OCR.
        /// </summary>
        private static void Run()
        {
            if (_ocrFile)
            {
                // With /optimiseocr, the settings set named by the file's numeric prefix replaces
                // the current options before each job. This overrides earlier command-line values
                // for the same fields.
                if (_optimiseOcr)
                { 
                    SetupOptionsFromPropertiesFile(_setID);
                }
                // Cleared before the work starts, so a new /ocr command received while this job
                // runs queues exactly one more run.
                _ocrFile = false;
                // True when the path ends in ".bmp", for example "C:\tmp\5_0002.bmp". Any other
                // value is treated as a folder and all its top-level .bmp files are processed in
                // turn.
                if (_imageForOcr.LastIndexOf(@".bmp") == _imageForOcr.Length - 4)
                {
                    OcrFile();
                }
                else
                    OcrAllFilesInSourceFolder();
            }
        }

        /// <summary>
        /// Copies one Properties.xml settings set into the static option fields and pushes the
        /// engine-level flags into the OCR engine. Global settings such as DictionaryLookup,
        /// Heuristics, FlipDetect and WordMatchThreshold are taken from the parser itself, not from
        /// the set.
        /// </summary>
        private static void SetupOptionsFromPropertiesFile(int setID)
        {
            _jbig2EncFlags = _settingsParser.GetSettings(setID).Jbig2EncFlags;
            _maxDeskew = _settingsParser.GetSettings(setID).MaxDeskew;
            ((Ocr.OcrEngine.EngineWrapper)_ocrEngine).SetWordMatchThreshold(_settingsParser.WordMatchThreshold);
            _boxSize = _settingsParser.GetSettings(setID).BoxSize;
            _morph = _settingsParser.GetSettings(setID).Morph;
            _removeLines = _settingsParser.GetSettings(setID).RemoveLines;
            _binarize = _settingsParser.GetSettings(setID).Binarize;
            _savePredespeckle = _settingsParser.GetSettings(setID).SavePredespeckle;
            _maxDeskew = _settingsParser.GetSettings(setID).MaxDeskew;
            _tables = _settingsParser.GetSettings(setID).Tables;
            // The engine takes 1 or 0 rather than booleans, so each flag is translated before
            // assignment.
            if (_tables)
            {
                _ocrEngine.Tables = 1;
            }
            else
            {
                _ocrEngine.Tables = 0;
            }
            _noPictures = _settingsParser.GetSettings(setID).NoPictures;
            if (_noPictures)
            {
                _ocrEngine.Pictures = 1;
            }
            else
            {
                _ocrEngine.Pictures = 0;
            }
            _onecolumn = _settingsParser.GetSettings(setID).OneColumn;
            if (_onecolumn)
            {
                _ocrEngine.OneColumn = 1;
            }
            else
            {
                _ocrEngine.OneColumn = 0;
            }
            _dotmatrix = _settingsParser.GetSettings(setID).DotMatrix;
            if (_dotmatrix)
            {
                _ocrEngine.Dotmatrix = 1;
            }
            else
            {
                _ocrEngine.Dotmatrix = 0;
            }
            _mrcForegroundFactor = _settingsParser.GetSettings(setID).MrcForegroundFactor;
            _mrcBackgroundFactor = _settingsParser.GetSettings(setID).MrcBackgroundFactor;
            _mrcQuality = _settingsParser.GetSettings(setID).MrcQuality;
            _jbig2EncFlags = _settingsParser.GetSettings(setID).Jbig2EncFlags;
            _textLayerMaxBoxes = _settingsParser.GetSettings(setID).TextLayerMaxBoxes;
            _textLayerFilterWidth = _settingsParser.GetSettings(setID).TextLayerFilterWidth;
            _textLayerFilterHeight = _settingsParser.GetSettings(setID).TextLayerFilterHeight;
            _textLayerFilterRatio = _settingsParser.GetSettings(setID).TextLayerFilterRatio;
            _textLayerFilterPercentage = _settingsParser.GetSettings(setID).TextLayerFilterPercentage;
            _textLayerFilterWidthInverted = _settingsParser.GetSettings(setID).TextLayerFilterWidthInverted;
            _textLayerFilterHeightInverted = _settingsParser.GetSettings(setID).TextLayerFilterHeightInverted;
            _textLayerFilterRatioInverted = _settingsParser.GetSettings(setID).TextLayerFilterRatioInverted;
            _textLayerFilterPercentageInverted = _settingsParser.GetSettings(setID).TextLayerFilterPercentageInverted;
            _blackPixelLimit = _settingsParser.GetSettings(setID).BlackPixelLimit;
            _minDeskewConfidence = _settingsParser.GetSettings(setID).MinDeskewConfidence;
            _grayscaleQuality = _settingsParser.GetSettings(setID).GrayscaleQuality;
            _ocrEngine.DictionaryLookup = _settingsParser.DictionaryLookup;
            _ocrEngine.Heuristics = _settingsParser.Heuristics;
            _ocrEngine.FlipDetect = _settingsParser.FlipDetect;
            // The stored integer is cast straight to LanguageEnum, so the settings file must hold
            // a numeric value defined by that enum.
            _ocrEngine.LanguageCode = (LanguageEnum)_settingsParser.GetSettings(setID).Language;
        }

        /// <summary>
        /// Renders the requested TIFF page into _imageForOcr with welsavexImage.exe and, for /mrc
        /// jobs, builds the layer images. It returns false and sends
        /// "/PreProcessTiffPageFailed=..." over the pipe when the page cannot be produced, so
        /// OcrFile can stop without sending a result.
        /// </summary>
        private static bool PreProcessTiffPage()
        {
            bool preProcOk = false;
            int preProcessReturn = 0;
            string returnCodes = "";
            string preProcfName = "";
            // _tiffPage is one-based, so the native zero-based page index is one less.
            int bpp = TIFFPageBPP(_sourceTiff, _tiffPage - 1);
            // Clears leftovers with the same base name, including the target .bmp itself. The
            // existence check below therefore proves this run produced the file.
            DeleteTemporaryFiles(_imageForOcr);
            if ((_debug & (int)ProcessorDebug.OrchestratorLog) > 0)
            {
                LogMessage("OcrProcess: PROCESSING PAGE " + _tiffPage);
                LogMessage("OcrProcess: bpp=" + bpp);
            }
            // Colour or grey pages (more than 1 bpp) are written as JPEG and bilevel pages as
            // Group 4 TIFF. A bpp of 0 or less matches neither branch, leaves preProcfName empty
            // and falls through to the failure path with empty return codes.
            if (bpp > 1)
            {
                _ocrEngine.ImageFormat = "JPEG";
                preProcfName = Path.ChangeExtension(_imageForOcr, ".jpg");
                preProcessReturn = PreprocessPage(preProcfName, preProcessReturn, ref returnCodes);
            }
            else if (bpp == 1)
            {
                _ocrEngine.ImageFormat = "GROUP4";
                preProcfName = Path.ChangeExtension(_imageForOcr, ".tif");
                preProcessReturn = PreprocessPage(preProcfName, preProcessReturn, ref returnCodes);
            }
            // Success needs a zero exit code and both the OCR bitmap and the format-specific
            // rendition to exist with non-zero length.
            if ((preProcessReturn == 0) && CheckFileExists(_imageForOcr) && CheckFileExists(preProcfName))
            {
                    //masked rendition
                    string fName = Path.GetDirectoryName(_imageForOcr) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(_imageForOcr);
                    preProcOk = true;
                    // Layer generation is skipped in optimise mode, which only reruns OCR with
                    // different settings.
                    if (_mrc && !_optimiseOcr)
                    {
                        try
                        {
                            if (bpp > 1)
                            {
                                if ((_debug & (int)ProcessorDebug.PreProcessing) > 0)
                                {
                                    LogMessage(String.Format("OcrProcess: MRC Page {0}", _tiffPage));
                                    LogMessage(String.Format("OcrProcess: MRC Foreground Factor = {0}", _mrcForegroundFactor));
                                    LogMessage(String.Format("OcrProcess: MRC Background Factor = {0}", _mrcBackgroundFactor));
                                    LogMessage(String.Format("OcrProcess: MRC Quality = {0}", _mrcQuality));
                                }
                                string mrcArgs;
                                // Mode 25 of welsavexImage.exe reads the preprocessed JPEG and
                                // writes the text mask as "_text.tif" and the colour layers as
                                // "_fg.jpg" and "_bg.jpg", next to the OCR bitmap, using the MRC
                                // factors, quality and text-layer filter values. Only a zero exit
                                // code keeps preProcOk true.
                                mrcArgs = @"25 ""{0}"" ""{1}"" ""{2}"" ""{3}"" {4} {5} {6} {7} {8} {9} {10} {11} {12} {13} {14} {15}";
                                preProcOk = LaunchProcess(_resourceFolder + "welsavexImage.exe", String.Format(CultureInfo.InvariantCulture, mrcArgs, preProcfName, fName + "_text.tif", fName + "_fg.jpg", fName + "_bg.jpg",
                                    _mrcForegroundFactor, _mrcBackgroundFactor, _mrcQuality,
                                    _textLayerFilterWidth, _textLayerFilterHeight, _textLayerFilterWidthInverted, _textLayerFilterHeightInverted,
                                    _textLayerFilterPercentage, _textLayerFilterPercentageInverted, _textLayerFilterRatio, _textLayerFilterRatioInverted,
                                    _textLayerMaxBoxes
                                    )) == 0;

                            }
                            else
                            {
                                Console.WriteLine("Calling leptonicaSaveTIFFPageAsBMP " + preProcfName + fName + "_jb2.bmp");
                                // Bilevel pages need no layer split; the page is saved as
                                // "_jb2.bmp" so OcrFile can later encode it to "<name>.jb2". A
                                // failed save removes partial files but leaves preProcOk true, so
                                // OCR still runs.
                                if (leptonicaSaveTIFFPageAsBMP(preProcfName, fName + "_jb2.bmp", 0) != 0)
                                {
                                    Console.WriteLine("Call to leptonicaSaveTIFFPageAsBMP Failed");
                                    if (File.Exists(fName + "_jb2.bmp"))
                                        File.Delete(fName + "_jb2.bmp");
                                    if (File.Exists(fName + ".jb2"))
                                        File.Delete(fName + ".jb2");
                                }
                                
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception from the helper launch or the native call marks this
                            // job as failed.
                            preProcOk = false;
                        }

                        if (!preProcOk)
                        {
                            if ((_debug & (int)ProcessorDebug.ErrorLog) > 0)
                            {
                                LogMessage(String.Format("OcrProcess: PROCESSING PAGE {0} failed during MRC/JBIG2", _tiffPage));
                            }
                            // This failure message carries no return codes, unlike the
                            // preprocessing failure below.
                            SendMessage("/PreProcessTiffPageFailed=" + _imageForOcr);
                        }
                    }
            }
            else
            {
                if ((_debug & (int)ProcessorDebug.ErrorLog) > 0)
                {
                    LogMessage(String.Format("OcrProcess: PROCESSING PAGE {0} failed", _tiffPage));
                }
                DeleteTemporaryFiles(_imageForOcr);
                // The message has the form "/PreProcessTiffPageFailed=<image>=<codes>", where
                // codes come from PreprocessPage, for example "3 and 0".
                SendMessage("/PreProcessTiffPageFailed=" + _imageForOcr + "=" + returnCodes);
            }
            if ((_debug & (int)ProcessorDebug.ErrorLog) > 0)
            {
                LogMessage(String.Format("OcrProcess: Pre-processing returned {0} and bpp = {1}", returnCodes, bpp));
            }
            return preProcOk;
        }
        /// <summary>
        /// Converts a path to its 8.3 short form using a 256-character buffer. When the API returns
        /// 0 the buffer stays empty and an empty string is returned, with the Win32 error printed
        /// only under PreProcessing debugging.
        /// </summary>
        private static string GetShortPath(string longPath)
        {
            int returnValue;
            int bufferSize = 256;
            StringBuilder buffer = new StringBuilder(bufferSize);
            returnValue = GetShortPathName(longPath, buffer, bufferSize);
            if (returnValue == 0)
            {
                if ((_debug & (int)ProcessorDebug.PreProcessing) > 0)
                {
                    var lastWin32Error = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                    Console.WriteLine(lastWin32Error.Message);
                }
            }
            return buffer.ToString();
        }
        /// <summary>
        /// Encodes a bitmap to JBIG2 with jbig2enc.exe, capturing the encoder's standard output as
        /// the file outputName in the same folder as the input. It returns true only when the
        /// encoder exits with 0 or -4 and the output file exists; on other exit codes a partial
        /// output file is deleted.
        /// </summary>
        static internal bool ConvertToJBIG2(string input, string outputName)
        {
            bool result = false;
            if (File.Exists(input))
            {
                string shortPath = GetShortPath(input);
                // The output folder is derived from the short path, so the result lands beside the
                // input under the short directory name.
                string output = shortPath.Substring(0, shortPath.LastIndexOf(Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar + outputName;
                string encoder = GetShortPath(_resourceFolder + "jbig2enc.exe");
                // The configured encoder flags come first, followed by the quoted input path.
                string args = String.Format(@"{0} ""{1}""", _jbig2EncFlags, shortPath);
                if ((_debug & (int)ProcessorDebug.PreProcessing) > 0)
                {
                    LogMessage(String.Format("Convert To JBIG2 using {0} {1} > {2}", encoder, args, output));
                }
                int returnCode = LaunchProcessToFile(encoder, args, output);
                if ((_debug & (int)ProcessorDebug.PreProcessing) > 0)
                {
                    LogMessage(String.Format("Convert To JBIG2 returned {0}", returnCode));
                }
                // -4 is accepted like 0 as long as the output file was written.
                if (returnCode == -4 || returnCode == 0)
                {
                    if (File.Exists(output))
                        result = true;
                }else if(returnCode != 0)
                {
                    if (File.Exists(output))
                        File.Delete(output);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs a program and streams its standard output byte for byte into outputPath, returning
        /// 0 on success, the exit code when non-zero, or -1 when the launch or copy throws. The
        /// handle is kept in _process while running so OcrTimeout can kill a stalled encoder.
        /// </summary>
        private static int LaunchProcessToFile(string fileName, string args, string outputPath)
        {
            int returnCode = 0;
            _process = new System.Diagnostics.Process();
            try
            {
                _process.StartInfo.FileName = fileName;
                _process.StartInfo.Arguments = args;
                _process.StartInfo.CreateNoWindow = true;
                _process.StartInfo.RedirectStandardOutput = true;
                _process.StartInfo.UseShellExecute = false;
                _process.StartInfo.RedirectStandardError = true;

                _process.Start();
                // Standard error is drained asynchronously, so a child writing to it cannot block
                // on a full pipe while this thread reads standard output.
                _process.BeginErrorReadLine();
                using (FileStream outStream = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                {
                    // The base stream is copied rather than a text reader, so binary output passes
                    // through without character decoding.
                    Stream source = _process.StandardOutput.BaseStream;
                    byte[] buffer = new byte[81920];
                    int read;
                    // Output is read to end of stream before WaitForExit; waiting first could
                    // deadlock once the child fills the output pipe.
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        outStream.Write(buffer, 0, read);
                    }
                }
                _process.WaitForExit();

                if (_process.ExitCode != 0)
                {
                    returnCode = _process.ExitCode;
                }
            }
            catch (Exception)
            {
                returnCode = -1;
            }
            finally
            {
                // The handle is cleared in every case, so OcrTimeout never kills a process
                // launched by an earlier call.
                _process.Dispose();
                _process = null;
            }
            return returnCode;
        }

        /// <summary>
        /// Runs a program with inherited console streams and waits for it. It returns 0 on success,
        /// the exit code when non-zero, or -1 when starting or waiting throws (for example when the
        /// executable is missing).
        /// </summary>
        private static int LaunchProcess(string fileName, string args)
        {
            int returnCode = 0;
            _process = new System.Diagnostics.Process();
            try
            {
                _process.StartInfo.FileName = fileName;
                _process.StartInfo.Arguments = args;
                _process.StartInfo.CreateNoWindow = true;
                _process.StartInfo.RedirectStandardOutput = false;
                _process.StartInfo.UseShellExecute = false;
                _process.StartInfo.RedirectStandardError = false;

                _process.Start();
                _process.WaitForExit();

                if (_process.ExitCode != 0)
                {
                    returnCode = _process.ExitCode;
                }
            }
            catch (Exception)
            {
                returnCode = -1;
            }
            finally
            {
                _process.Dispose();
                _process = null;
            }
            return returnCode;
        }

        /// <summary>
        /// Logs each non-empty line received from a child process's standard output when any debug
        /// bit is set.
        /// </summary>
        internal void ChildProcessStandardOutputDataHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (_debug > 0)
            {
                if (!String.IsNullOrEmpty(outLine.Data))
                {
                    LogMessage(outLine.Data);
                }
            }
        }
        /// <summary>
        /// Same as the output handler, for lines from a child's standard error.
        /// </summary>
        internal void ChildProcessStandardErrorDataHandler(Object sendingProcess, DataReceivedEventArgs outLine)
        {
            if (_debug > 0)
            {
                if (!String.IsNullOrEmpty(outLine.Data))
                {
                    LogMessage(outLine.Data);
                }
            }
        }
        /// <summary>
        /// Runs welsavexImage.exe up to twice. The first run uses the full option set; if it exits
        /// non-zero, a second run uses default settings. returnCodes records both, for example "5
        /// and 0", and the last exit code is returned. The incoming preProcessReturn value is only
        /// the result when an exception occurs before the first launch.
        /// </summary>
        private static int PreprocessPage(string outputFile, int preProcessReturn, ref string returnCodes)
        {
            // Trial builds pass the trial-stamp flag to both runs, so the stamp is applied even in
            // the fallback pass.
            bool trialStamp = _isTrial;
            try
            {
                string argString = GetPreprocessingCommand(outputFile, trialStamp, false);
                Console.WriteLine("Calling welsavexPreProcess with args:");
                Console.WriteLine(argString);
                preProcessReturn = LaunchProcess(_resourceFolder + "welsavexImage.exe", argString);
                returnCodes = preProcessReturn.ToString();
                if (preProcessReturn != 0)
                {
                    /* second pass with only trial stamp added (removing thresholding etc) */
                    argString = GetPreprocessingCommand(outputFile, trialStamp, true);
                    preProcessReturn = LaunchProcess(_resourceFolder + "welsavexImage.exe", argString);
                    returnCodes += " and " + preProcessReturn;
                }
            }
            catch (Exception)
            {
                if ((_debug & (int)ProcessorDebug.ErrorLog) > 0)
                {
                    LogMessage("OcrProcess: PRE FAILED");
                }
            }
            return preProcessReturn;
        }
        /// <summary>
        /// Builds the mode-14 argument line for welsavexImage.exe: source TIFF, zero-based page,
        /// target bitmap, cleanup options, output rendition and format, trial flag, text-layer
        /// filters, debug flag, pixel limit, deskew confidence, grayscale quality and output type.
        /// The defaultSettings variant keeps the same positions but zeroes deskew, despeckle, box
        /// removal and grayscale quality, uses binarize 200 and empty morph and line-removal
        /// strings, and sets save-predespeckle to 1.
        /// </summary>
        private static string GetPreprocessingCommand(string outputFile, bool trialStamp, bool defaultSettings)
        {
            string returnArgs = "";
            // Output type 1 by default, or 8 when RTF is among the requested formats, whatever its
            // position in the list.
            int typeOutAsInt = 1;

            foreach (OutputFormatEnum outputFormat in _outputFormats)
            {
                Console.WriteLine("Output Format is :" + outputFormat.ToString());
                if (outputFormat == OutputFormatEnum.ToRTF)
                    typeOutAsInt = 8;
            }

            if (!defaultSettings)
            {
                returnArgs = @"14 ""{0}"" {1} ""{2}"" {3} {4} {5} ""{6}"" {7} {8} {9} ""{10}"" {11} {12} ""{13}"" {14} {15} {16} {17} {18} {19} {20} {21} {22} {23} {24} {25} {26} {27}";
                // InvariantCulture keeps the decimal point in values such as 0.6 and 0.95
                // regardless of the machine locale, so the helper always parses the same text.
                returnArgs = String.Format(CultureInfo.InvariantCulture, returnArgs, _sourceTiff, _tiffPage - 1, _imageForOcr, _deskew ? 1 : 0, _despeckle, _boxSize, outputFile, _ocrEngine.ImageFormat,
                trialStamp ? 1 : 0, _binarize, _morph, _savePredespeckle ? 1 : 0, _maxDeskew, _removeLines,
                    _textLayerFilterWidth, _textLayerFilterHeight, _textLayerFilterWidthInverted, _textLayerFilterHeightInverted,
                    _textLayerFilterPercentage, _textLayerFilterPercentageInverted, _textLayerFilterRatio, _textLayerFilterRatioInverted,
                    _textLayerMaxBoxes,
                    ((_debug & (int)ProcessorDebug.PreProcessing) > 0) ? 1 : 0, _blackPixelLimit, _minDeskewConfidence, _grayscaleQuality, typeOutAsInt
                    );
            }
            else
            {/*passing minimal args to remove thresholding, deskew etc*/
                returnArgs = @"14 ""{0}"" {1} ""{2}"" {3} {4} {5} ""{6}"" {7} {8} {9} ""{10}"" {11} {12} ""{13}"" {14} {15} {16} {17} {18} {19} {20} {21} {22} {23} {24} {25} {26} {27}";
                returnArgs = String.Format(CultureInfo.InvariantCulture, returnArgs, _sourceTiff, _tiffPage - 1, _imageForOcr, 0, 0, 0, outputFile, _ocrEngine.ImageFormat,
                trialStamp ? 1 : 0, 200, "", 1, _maxDeskew, "",
                    _textLayerFilterWidth, _textLayerFilterHeight, _textLayerFilterWidthInverted, _textLayerFilterHeightInverted,
                    _textLayerFilterPercentage, _textLayerFilterPercentageInverted, _textLayerFilterRatio, _textLayerFilterRatioInverted,
                    _textLayerMaxBoxes,
                    ((_debug & (int)ProcessorDebug.PreProcessing) > 0) ? 1 : 0, _blackPixelLimit, _minDeskewConfidence, 0, typeOutAsInt
                    );
            }
            return returnArgs;
        }
        /// <summary>
        /// True only when the file exists and has non-zero length; any I/O exception counts as
        /// missing.
        /// </summary>
        private static bool CheckFileExists(string filePath)
        {
            bool returnValue = false;
            try
            {
                if (File.Exists(filePath))
                {
                    FileInfo fileInfo = new FileInfo(filePath);
                    if (fileInfo.Length > 0)
                    {
                        returnValue = true;
                    }
                }
            }
            catch (Exception)
            {
                returnValue = false;
            }
            return returnValue;
        }
        /// <summary>
        /// Removes the files sharing the base name of filePath that have an output or image
        /// extension (.rtf, .txt, .hocr, .html, .tif, .bmp, .jpg), then deletes the
        /// "&lt;name&gt;_files" folder and the shared "autorotate" folder in the same directory,
        /// recursively. Other extensions such as .jb2 are left in place.
        /// </summary>
        private static void DeleteTemporaryFiles(string filePath)
        {
            if ((_debug & (int)ProcessorDebug.Debug) > 0)
            {
                LogMessage("OcrProcess: DeleteTemporaryFiles called for " + filePath);
            }
            string directoryName = Path.GetDirectoryName(filePath);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);

            DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
            FileInfo[] filesToDelete = directoryInfo.GetFiles(fileNameWithoutExtension + ".*");

            for (int i = 0; i < filesToDelete.Length; i++)
            {
                FileInfo fileInfo = filesToDelete[i];
                if (fileInfo.Extension == ".rtf" || fileInfo.Extension == ".txt" || fileInfo.Extension == ".hocr" || fileInfo.Extension == ".html" || fileInfo.Extension == ".tif" || fileInfo.Extension == ".bmp" || fileInfo.Extension == ".jpg")
                {
                    fileInfo.Delete();
                }
            }

            directoryInfo = new DirectoryInfo(directoryName + @"\"+ fileNameWithoutExtension + "_files");
            if (directoryInfo.Exists)
            {
                directoryInfo.Delete(true);
            }

            string autorotateDirPath = Path.GetDirectoryName(filePath) + Path.DirectorySeparatorChar + "autorotate";
            directoryInfo = new DirectoryInfo(autorotateDirPath);
            if (directoryInfo.Exists)
            {
                directoryInfo.Delete(true);
            }
        }
        /// <summary>
        /// Logs pipe connection changes. A disconnect ends the process with exit code 1, so
        /// _keepAlive is only ever assigned true here.
        /// </summary>
        private static void PipeConnectionEventHandler(bool value)
        {
            if (value)
            {
                if ((_debug & (int)ProcessorDebug.AppLogging) > 0)
                {
                    LogMessage("OcrProcess: Pipe Connected");
                }
            }
            else
            {
                if ((_debug & (int)ProcessorDebug.AppLogging) > 0)
                {
                    LogMessage("OcrProcess: Pipe Disonnected terminating process.");
                }
                Environment.Exit(1);
            }
            _keepAlive = value;
        }

        /// <summary>
        /// Runs OcrFile on each top-level .bmp in the folder held in _imageForOcr. The field is
        /// overwritten per file, so afterwards it names the last file processed.
        /// </summary>
        private static void OcrAllFilesInSourceFolder()
        {
            List<FileInfo> fileList = GetSourceFileList();
            foreach (FileInfo fileInfo in fileList)
            {
                _imageForOcr = fileInfo.FullName;
                OcrFile();
            }
        }

        /// <summary>
        /// OCRs the image in _imageForOcr, after preprocessing it from the TIFF page when
        /// requested. It then builds JBIG2 layers and sends a "/done=" result line over the pipe. A
        /// preprocessing failure or a blank page returns early after its own message, and an
        /// exception ends the process with -1.
        /// </summary>
        private static void OcrFile()
        {
            string backMessage = "/done=";
            _ocrEngine.ImageFilePath = _imageForOcr;
            // Each requested format gets an output path derived from the image name, for example
            // "C:\tmp\5_0002.bmp" becomes "C:\tmp\5_0002.hocr".
            foreach (OutputFormatEnum outputFormat in _outputFormats)
            {
                SetupForOutputFiles(_imageForOcr, outputFormat);
            }
            _timeoutStarted = false;
            // The timer first fires at once, which only arms _timeoutStarted. The next tick, one
            // timeout period later, finds the flag set and ends the process, so the job
            // effectively has one period before termination.
            using (System.Threading.Timer timer = new System.Threading.Timer(OcrTimeout, null, 0, _ocrTimeoutMilliSeconds))
            {
                try
                {
                    if (_performPreProcessing)
                    {
                        if (!PreProcessTiffPage())
                        {
                            // The timer is stopped before each early return; the failure message
                            // has already been sent by PreProcessTiffPage.
                            timer.Change(-1, -1);
                            return;
                        }
                        if (BlankPageThreshold > -1)
                        {
                            // Counts pixels on the freshly preprocessed bitmap. With a threshold
                            // of 500, a page with 120 on pixels is reported as "/blank=<image>"
                            // and skipped, while 800 continues to OCR.
                            int onPixelCount = leptonicaCountPixelsOn(_imageForOcr);
                            if ((_debug & (int)ProcessorDebug.PreProcessing) > 0)
                            {
                                LogMessage("OcrProcess: onPixelCount = " + onPixelCount);
                            }
                            if (onPixelCount < BlankPageThreshold)
                            {
                                timer.Change(-1, -1);
                                //Send the blank threshold back and deal with it at the higher level.
                                SendMessage("/blank=" + _imageForOcr);
                                return;
                            }
                        }
                    }
                    if ((_debug & (int)ProcessorDebug.OrchestratorLog) > 0)
                    {
                        LogMessage("OcrProcess: OCR file " + _imageForOcr);
                    }

                    _ocrEngine.UseMrcImages = _mrc;
                    _ocrEngine.OcrImageFile();
                    
                    // Restarts the countdown as a single shot for rotation and JBIG2 work. Once
                    // the flag is armed, that shot ends the process if these steps outlast the
                    // timeout.
                    timer.Change(_ocrTimeoutMilliSeconds, -1);
                    // A non-zero best rotation makes the engine rotate its images after OCR.
                    if (_ocrEngine.BestRotation != 0)
                    {
                        _ocrEngine.RotateImages();
                    }
                    
                    string fName = Path.GetDirectoryName(_imageForOcr) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(_imageForOcr);

                    //Produce bmp from tif, then create jbig2 and store in temp folder, as they are removed by the hocr process
                    if (File.Exists(fName + "_text.tif"))
                    {
                        if (leptonicaSaveTIFFPageAsBMP(fName + "_text.tif", fName + "_text.bmp", 0) != -1)
                        {
                            ConvertToJBIG2(fName + "_text.bmp", Path.GetFileNameWithoutExtension(fName) + "_text.jb2");
                        }
                    }
                    // Bilevel MRC pages saved during preprocessing are encoded to "<name>.jb2".
                    if (File.Exists(fName + "_jb2.bmp"))
                    {
                        ConvertToJBIG2(fName + "_jb2.bmp", Path.GetFileNameWithoutExtension(fName) + ".jb2");
                    }
                }
                catch (Exception e)
                {
                    timer.Change(-1, -1);
                    backMessage = "/failed=";
                    if ((_debug & (int)ProcessorDebug.OcrProcess) > 0)
                    {
                        LogMessage("OcrProcess: OCR file " + _imageForOcr + " failed with error: " + e.Message);
                        LogMessage(e.StackTrace);
                    }
                    // The process exits inside this handler, so the "/failed=" prefix set above is
                    // never sent; the lines after the catch run only on success.
                    Environment.Exit(-1);
                }
                timer.Change(-1, -1);
                // Result line sent to the orchestrator, for example
                // "/done=C:\tmp\5_0002.bmp|rotation=0|sc1=..|...|goodwords=412|badwords=9",
                // carrying the engine's scores and matched and mismatched word counts.
                string backMessageString = "{0}{1}|rotation={2}|sc1={3}|sc2={4}|sc3={5}|sc4={6}|sc5={7}|goodwords={8}|badwords={9}";
                backMessageString = String.Format(backMessageString,
                    backMessage, _imageForOcr, _ocrEngine.BestRotation,
                    _ocrEngine.Sc1, _ocrEngine.Sc2, _ocrEngine.Sc3, _ocrEngine.Sc4, _ocrEngine.Sc5,
                    _ocrEngine.MatchedWords, _ocrEngine.MismatchedWords);
                SendMessage(backMessageString);
            }
        }
        private static void SetupForOutputFiles(string filePath, OutputFormatEnum outputFormat)
        {
            string outFilePath = GetOutputFilePath(filePath, outputFormat);
            _ocrEngine.AddOutputFileFormatAndName(outputFormat, outFilePath);
        }
        /// <summary>
        /// Replaces everything after the last period with the format's extension. For
        /// "a.b\page.bmp" and ToText it gives "a.b\page.txt". A path without a period gives just
        /// the bare extension, because Substring(0, 0) is empty.
        /// </summary>
        private static string GetOutputFilePath(string filePath, OutputFormatEnum outputFormat)
        {
            string outFilePath = filePath;
            int periodIndex = outFilePath.LastIndexOf('.');
            outFilePath = outFilePath.Substring(0, periodIndex + 1);
            outFilePath += GetAppropriateExtension(outputFormat);
            return outFilePath;
        }
        /// <summary>
        /// Maps a format to a file extension. ToText, ToFile and TableText share "txt", and any
        /// unlisted format yields an empty extension, which leaves the path ending in a period.
        /// </summary>
        private static string GetAppropriateExtension(OutputFormatEnum outputFormat)
        {
            string extension=String.Empty;
            switch (outputFormat)
            {
                case OutputFormatEnum.ToText:
                case OutputFormatEnum.ToFile:
                case OutputFormatEnum.TableText:
                    extension = "txt";
                    break;
                case OutputFormatEnum.ToRTF:
                    extension = "rtf";
                    break;
                case OutputFormatEnum.ToHocr:
                    extension = "hocr";
                    break;
                case OutputFormatEnum.ToHtml:
                    extension = "html";
                    break;
            }
            return extension;
        }
        /// <summary>
        /// Treats _imageForOcr as a folder and returns its top-level .bmp files, without searching
        /// subfolders.
        /// </summary>
        private static List<FileInfo> GetSourceFileList()
        {
            List<FileInfo> fileInfoList = new List<FileInfo>();
            DirectoryInfo directoryInfo = new DirectoryInfo(_imageForOcr);
            FileInfo[] files = directoryInfo.GetFiles("*.bmp");
            for (int i = 0; i < files.Length; i++)
            {
                FileInfo fileInfo = files[i];
                fileInfoList.Add(fileInfo);
            }
            return fileInfoList;
        }
        /// <summary>
        /// Feeds each argument to the shared decoder. Later arguments override earlier ones for the
        /// same option, and the problem flag only collects results.
        /// </summary>
        private static void ParseCommandLine(string[] args)
        {
            bool problemWithArgs = false;
            for (int i = 0; i < args.Length; i++)
            {
                DecodeCommand(args[i], ref problemWithArgs);
            }
        }
        /// <summary>
        /// Pipe message handler. It decodes the command into the shared fields and then echoes the
        /// original text back over the pipe as an acknowledgement.
        /// </summary>
        private static void DecodeCommand(string message)
        {
            bool problemWithMessage = false;
            if ((_debug & (int)ProcessorDebug.PipeMessages) > 0)
            {
                LogMessage("OcrProcess: " + message + " received");
            }
            DecodeCommand(message, ref problemWithMessage);
            SendMessage(message);
        }
        /// <summary>
        /// Sends only while the pipe reports connected. A disposed pipe is ignored, but other
        /// exceptions from the send propagate to the caller.
        /// </summary>
        private static void SendMessage(string message)
        {
            try
            {
                if (_pipeMessaging.Connected)
                {
                    _pipeMessaging.SendMessage(message);
                }
            }
            catch (ObjectDisposedException)
            {
                //Catch the Pipemessaging being unloaded.
            }
        }
        /// <summary>
        /// With the LogForMe bit set, appends the line to OcrProcess.log in the temp folder,
        /// opening and closing the file on every call; write errors are ignored. Any non-zero
        /// _debug also echoes the line to the console.
        /// </summary>
        internal static void LogMessage(string text)
        {
            try
            {
                if ((_debug & (int)ProcessorDebug.LogForMe) > 0 )
                { 
                    System.IO.TextWriter tw = new StreamWriter(_tempfolder + "OcrProcess.log",true);
                    tw.WriteLine(text);
                    tw.Flush();
                    tw.Close();
                }
            }
            catch (Exception)
            {
                //Swallow – we are a console app
            }
            if (_debug > 0)
            {
                Console.WriteLine(text);
            }
        }
        /// <summary>
        /// Parses one "/name=value" option, from the command line or the pipe, into the shared
        /// static fields and engine properties. Options that read a value need the '=' present,
        /// because indexing argValuePair[1] throws otherwise. Values are split on every '=', so
        /// only options that use GetArgString keep values containing '='. Unrecognised names are
        /// silently ignored.
        /// </summary>
        private static void DecodeCommand(string command, ref bool problemWithArgs)
        {
            int languageCode = -1;
            // Example: "/despeckle=3" splits into "/despeckle" and "3"; "/deskew" gives a single
            // element, which is enough for flag-only options.
            string[] argValuePair = command.Split('=');
            if (argValuePair[0] == "/pipeName")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing pipe name.");
                    problemWithArgs = true;
                }
                else
                {
                    _pipeName = argValuePair[1];
                }
            }
            else if (argValuePair[0] == "/language")
            {
                // An empty value leaves languageCode at -1, which logs the supported languages and
                // flags a problem; a non-numeric value throws from Convert.ToInt32.
                if (argValuePair[1] != "")
                {
                    languageCode = Convert.ToInt32(argValuePair[1], CultureInfo.InvariantCulture);
                    _ocrEngine.LanguageCode = (LanguageEnum)languageCode;
                }
                if (languageCode == -1)
                {
                    LogMessage(String.Format("OcrProcess: Unknown language {0}.", command));
                    LogMessage("OcrProcess: " + GetSupportedLanguages(_ocrEngine.SupportedLanguages));
                    problemWithArgs = true;
                }
            }
            else if (argValuePair[0] == "/ocr")
            {
                // The value is a '|'-separated list of name*value pairs, for example
                // "/ocr=page*2|pp*true|tiff*C:\in.tif|ocrsource*C:\tmp\5_0002.bmp". It sets page
                // 2, enables preprocessing, and sets the source TIFF and the target bitmap. It
                // always clears _mrc and finally raises _ocrFile for Run.
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing source filename.");
                    problemWithArgs = true;
                }
                else
                {
                    _mrc = false;
                    string argString = GetArgString(argValuePair);
                    string[] argStringValuePairs = argString.Split('|');
                    foreach (string argPair in argStringValuePairs)
                    {
                        // Pairs split on '*', so a value containing '*' would be cut at the first
                        // one; unknown pair names are ignored.
                        string[] subargValuePair = argPair.Split('*');
                        if (subargValuePair[0] == "page")
                        {
                            _tiffPage = Convert.ToInt32(subargValuePair[1], CultureInfo.InvariantCulture);
                        }
                        else if (subargValuePair[0] == "pp")
                        {
                            _performPreProcessing = Convert.ToBoolean(subargValuePair[1], CultureInfo.InvariantCulture);
                        }
                        else if (subargValuePair[0] == "tiff")
                        {
                            _sourceTiff = subargValuePair[1];
                        }
                        else if (subargValuePair[0] == "autorotate")
                        {
                            if (Convert.ToBoolean(subargValuePair[1], CultureInfo.InvariantCulture))
                            {
                                _autorotate = 1;
                                // The engine's autorotate setting takes 4 when enabled and 0 when
                                // disabled.
                                _ocrEngine.Autorotate = 4;
                            }
                            else
                            {
                                _autorotate = 0;
                                _ocrEngine.Autorotate = 0;
                            }
                        }
                        else if (subargValuePair[0] == "ocrsource")
                        {
                            _imageForOcr = subargValuePair[1];
                        }

                    }
                    // The file name must start with a number followed by '_', for example
                    // "5_0002", which selects settings set 5 for /optimiseocr.
                    _setID = GetSetIdFromFileName(_imageForOcr);
                    _ocrFile = true;
                }
            }
            else if (argValuePair[0] == "/pdf")
            {
                // /pdf requests the hOCR output, so it registers the same format as /hocr.
                if (!_outputFormats.Contains(OutputFormatEnum.ToHocr))
                {
                    _outputFormats.Add(OutputFormatEnum.ToHocr);
                }
            }
            else if (argValuePair[0] == "/hocr")
            {
                if (!_outputFormats.Contains(OutputFormatEnum.ToHocr))
                {
                    _outputFormats.Add(OutputFormatEnum.ToHocr);
                }
            }
            else if (argValuePair[0] == "/txt")
            {
                if (!_outputFormats.Contains(OutputFormatEnum.ToText))
                {
                    _outputFormats.Add(OutputFormatEnum.ToText);
                }
            }
            else if (argValuePair[0] == "/rtf")
            {
                if (!_outputFormats.Contains(OutputFormatEnum.ToRTF))
                {
                    _outputFormats.Add(OutputFormatEnum.ToRTF);
                }
            }
            else if (argValuePair[0] == "/html")
            {
                if (!_outputFormats.Contains(OutputFormatEnum.ToHtml))
                {
                    _outputFormats.Add(OutputFormatEnum.ToHtml);
                }
            }
            else if (argValuePair[0] == "/terminate")
            {
                try
                {
                    if ((_debug & (int)ProcessorDebug.Program) > 0)
                    {
                        LogMessage("OcrProcess: Calling XDone");
                    }
                    // Stops the pipe client from keeping its connection open, then releases the
                    // engine before exiting with code 0. Exceptions are ignored because the engine
                    // may already have been released by a repeated terminate.
                    _pipeMessaging._keepOpen = false;
                    _ocrEngine.ReleaseOcrEngine();
                }
                catch (Exception)
                {
                    //Catcthis as xdone could be sent twice
                }
                Environment.Exit(0);
            }
            else if (argValuePair[0] == "/pp")
            {
                // "/pp=" with an empty value turns preprocessing off; otherwise the value names
                // the source TIFF and turns it on.
                if (argValuePair[1] == "")
                {
                    _performPreProcessing = false;
                }
                else
                {
                    _sourceTiff = argValuePair[1];
                    _performPreProcessing = true;
                }
            }
            else if (argValuePair[0] == "/deskew")
            {
                _deskew = true;
            }
            else if (argValuePair[0] == "/despeckle")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing value for despeckle.");
                    problemWithArgs = true;
                }
                else
                {
                    _despeckle = Convert.ToInt32(argValuePair[1], CultureInfo.InvariantCulture);
                }
            }
            else if (argValuePair[0] == "/savepredespeckle")
            {
                _savePredespeckle = true;
            }
            else if (argValuePair[0] == "/boxremoval")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing value for box removal.");
                    problemWithArgs = true;
                }
                else
                {
                    _boxSize = Convert.ToInt32(argValuePair[1], CultureInfo.InvariantCulture);
                }
            }
            else if (argValuePair[0] == "/binarize")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing value for binarize.");
                    problemWithArgs = true;
                }
                else
                {
                    _binarize = Convert.ToInt32(argValuePair[1], CultureInfo.InvariantCulture);
                }
            }
            else if (argValuePair[0] == "/blanks")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing value for blanks.");
                    problemWithArgs = true;
                }
                else
                {
                    // Sets the blank-page threshold through the property; -1 disables detection,
                    // as described on BlankPageThreshold.
                    BlankPageThreshold = Convert.ToInt32(argValuePair[1], CultureInfo.InvariantCulture);
                }
            }
            else if (argValuePair[0] == "/morph")
            {
                if (argValuePair[1] != "")
                {
                    _morph = argValuePair[1];
                }
            }
            else if (argValuePair[0] == "/removelines")
            {
                if (argValuePair[1] != "")
                {
                    _removeLines = argValuePair[1];
                }
            }
            else if (argValuePair[0] == "/autorotate")
            {
                _autorotate = 1;
                _ocrEngine.Autorotate = 4;
            }
            else if (argValuePair[0] == "/nopictures")
            {
                _noPictures = true;
                _ocrEngine.Pictures = 1;
            }
            else if (argValuePair[0] == "/tables")
            {
                _tables = true;
                _ocrEngine.Tables = 1;
            }
            else if (argValuePair[0] == "/debug")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing debug value.");
                    problemWithArgs = true;
                }
                else
                {
                    _debug = Convert.ToInt32(argValuePair[1], CultureInfo.InvariantCulture);
                }
                // Passed to the engine even when the value was missing, in which case the current
                // mask is passed unchanged.
                _ocrEngine.DebugOutput = _debug;
            }
            else if (argValuePair[0] == "/tempfolder")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing temporary folder value.");
                    problemWithArgs = true;
                }
                else
                {
                    // GetArgString keeps any '=' inside the folder path, and a separator is
                    // appended so file names can be concatenated directly.
                    _tempfolder = GetArgString(argValuePair);
                    if (!_tempfolder.EndsWith("\\") && !_tempfolder.EndsWith(@"/"))
                    {
                        _tempfolder += Path.DirectorySeparatorChar;
                    }
                }
            }
            else if (argValuePair[0] == "/timeout")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing timeout period.");
                    problemWithArgs = true;
                }
                else
                {
                    _ocrTimeoutMilliSeconds = Convert.ToInt32(argValuePair[1], CultureInfo.InvariantCulture);
                }
            }
            else if (argValuePair[0] == "/key")
            {
                // Without an '=' in the argument, indexing [1] throws here, unlike the flag-only
                // options.
                _licenseString = argValuePair[1];
            }
            else if (argValuePair[0] == "/adx")
            {
                autobahnDX = true;
            }
            else if (argValuePair[0] == "/dotmatrix")
            {
                _dotmatrix = true;
                _ocrEngine.Dotmatrix = 1;
            }
            else if (argValuePair[0] == "/onecolumn")
            {
                _onecolumn = true;
                _ocrEngine.OneColumn = 1;
            }
            else if (argValuePair[0] == "/resources")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing resource folder value.");
                    problemWithArgs = true;
                }
                else
                {
                    // Overrides the cached resource folder used for the helper executables and the
                    // license file; Properties.xml has already been read from the assembly folder
                    // by then.
                    _resourceFolder = GetArgString(argValuePair);
                    if (!_resourceFolder.EndsWith("\\") && !_resourceFolder.EndsWith(@"/"))
                    {
                        _resourceFolder += Path.DirectorySeparatorChar;
                    }
                }
            }
            else if (argValuePair[0] == "/mrcf")
            {
                // Unlike most valued options, a missing MRC value is only logged and does not set
                // the problem flag.
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing value for MRC Foreground Factor.");
                }
                else
                {
                    _mrcForegroundFactor = Convert.ToInt32(argValuePair[1], CultureInfo.InvariantCulture);
                }
            }
            else if (argValuePair[0] == "/mrcb")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing value for MRC Background Factor.");
                }
                else
                {
                    _mrcBackgroundFactor = Convert.ToInt32(argValuePair[1], CultureInfo.InvariantCulture);
                }
            }
            else if (argValuePair[0] == "/mrcq")
            {
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing value for MRC Quality.");
                }
                else
                {
                    _mrcQuality = Convert.ToInt32(argValuePair[1], CultureInfo.InvariantCulture);
                }
            }
            else if (argValuePair[0] == "/mrc")
            {
                // Same sub-argument format as /ocr plus mrcf*, mrcb* and mrcq* overrides, for
                // example
                // "/mrc=page*1|pp*true|tiff*C:\in.tif|ocrsource*C:\tmp\2_0001.bmp|mrcq*60". It
                // sets _mrc, so preprocessing also builds the layer images.
                if (argValuePair[1] == "")
                {
                    LogMessage("OcrProcess: Missing mrc source filename.");
                    problemWithArgs = true;
                }
                else
                {
                    _mrc = true;
                    string argString = GetArgString(argValuePair);
                    string[] argStringValuePairs = argString.Split('|');
                    foreach (string argPair in argStringValuePairs)
                    {
                        string[] subargValuePair = argPair.Split('*');
                        if (subargValuePair[0] == "page")
                        {
                            _tiffPage = Convert.ToInt32(subargValuePair[1], CultureInfo.InvariantCulture);
                        }
                        else if (subargValuePair[0] == "pp")
                        {
                            _performPreProcessing = Convert.ToBoolean(subargValuePair[1], CultureInfo.InvariantCulture);
                        }
                        else if (subargValuePair[0] == "tiff")
                        {
                            _sourceTiff = subargValuePair[1];
                        }
                        else if (subargValuePair[0] == "autorotate")
                        {
                            if (Convert.ToBoolean(subargValuePair[1], CultureInfo.InvariantCulture))
                            {
                                _autorotate = 1;
                                _ocrEngine.Autorotate = 4;
                            }
                            else
                            {
                                _autorotate = 0;
                                _ocrEngine.Autorotate = 0;
                            }
                        }
                        else if (subargValuePair[0] == "ocrsource")
                        {
                            _imageForOcr = subargValuePair[1];
                        }
                        else if (subargValuePair[0] == "mrcf")
                        {
                            if (subargValuePair[1] == "")
                            {
                                LogMessage("OcrProcess: Missing value for MRC Foreground Factor.");
                            }
                            else
                            {
                                _mrcForegroundFactor = Convert.ToInt32(subargValuePair[1], CultureInfo.InvariantCulture);
                            }
                        }
                        else if (subargValuePair[0] == "mrcb")
                        {
                            if (subargValuePair[1] == "")
                            {
                                LogMessage("OcrProcess: Missing value for MRC Background Factor.");
                            }
                            else
                            {
                                _mrcBackgroundFactor = Convert.ToInt32(subargValuePair[1], CultureInfo.InvariantCulture);
                            }
                        }
                        else if (subargValuePair[0] == "mrcq")
                        {
                            if (subargValuePair[1] == "")
                            {
                                LogMessage("OcrProcess: Missing value for MRC Quality.");
                            }
                            else
                            {
                                _mrcQuality = Convert.ToInt32(subargValuePair[1], CultureInfo.InvariantCulture);
                            }
                        }
                    }
                    _setID = GetSetIdFromFileName(_imageForOcr);
                    _ocrFile = true;
                }
            }
            else if (argValuePair[0] == "/optimiseocr")
            {
                _optimiseOcr = true;
            }
        }

        /// <summary>
        /// Returns the integer before the first '_' in the file name, for example 12 from
        /// "12_0003.bmp". A name without '_' makes Substring throw, and a non-numeric prefix makes
        /// Convert.ToInt32 throw.
        /// </summary>
        private static int GetSetIdFromFileName(string filePath)
        {
            int returnInt = 0;
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            fileName = fileName.Substring(0, fileName.IndexOf('_'));
            returnInt = Convert.ToInt32(fileName, CultureInfo.InvariantCulture);
            return returnInt;
        }

        /// <summary>
        /// Rejoins everything after the option name with '=' so values containing '=' survive the
        /// split. For example ["/tempfolder", "C:\a", "b"] gives "C:\a=b", a single element gives
        /// "", and two elements give the second unchanged.
        /// </summary>
        private static string GetArgString(string[] argValuePair)
        {
            string argString = "";
            if (argValuePair.Length == 1)
            {
                argString = "";
            }
            else if (argValuePair.Length == 2)
            {
                argString = argValuePair[1];
            }
            else
            {
                for (int i = 1; i < argValuePair.Length; i++)
                {
                    argString += argValuePair[i];
                    if (i < argValuePair.Length - 1)
                    {
                        argString += "=";
                    }
                }
            }
            return argString;
        }
        /// <summary>
        /// Builds a one-line message such as "Supported languages: A B C." from the engine's
        /// language list; an empty list gives "Supported languages:.".
        /// </summary>
        private static string GetSupportedLanguages(List<LanguageStruct> langs)
        {
            StringBuilder supportedLanguages = new StringBuilder();
            supportedLanguages.Append("Supported languages:");
            foreach (LanguageStruct language in langs)
            {
                supportedLanguages.AppendFormat(" {0}", language.Name);
            }
            supportedLanguages.Append(".");
            return supportedLanguages.ToString();
        }
        /// <summary>
        /// Timer callback, run on a thread-pool thread. The first call only arms _timeoutStarted;
        /// any later call logs the timeout, kills a running child process started by the launch
        /// helpers, and ends the process with -1.
        /// </summary>
        private static void OcrTimeout(Object state)
        {

            if (_timeoutStarted)
            {
                LogMessage("OcrProcess: OCR Timeout");
                // _process is non-null only while LaunchProcess or LaunchProcessToFile is running
                // a child, so only that child is killed.
                if (_process != null && !_process.HasExited)
                {
                    LogMessage("OcrProcess: Killing jbig2enc");
                    _process.Kill();
                }
                Environment.Exit(-1);     // terminate immediately
            }
            else
            {
                _timeoutStarted = true;
            }
        }
        /// <summary>
        /// Reports a preprocessing timeout for the current image over the pipe and leaves the
        /// process running.
        /// </summary>
        private static void PreProcessingTimeout(Object state)
        {
            SendMessage("/preprocessingtimeout=" + _imageForOcr);
        }
    }
}
