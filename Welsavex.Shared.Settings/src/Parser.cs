/*
 * Loads an XML settings file once, at construction, and turns it into typed global values plus a
 * list of pre-processing sets. The constructor reads the document. ParseDefaults then fills every
 * global field from the direct children of a Settings element. Only after that does
 * PopulateResults build set 0 from those globals, plus one set per PreProcessingSet element, where
 * a field present in the set overrides its global. Every read goes through GetBool, GetInt,
 * GetFloat or GetString; each looks up one path under //Settings/ and returns null for an absent
 * element. The MRC factors, the qualities and the four layout flags are static, so all instances
 * share them.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;

namespace Welsavex.Shared.Settings
{
    /// <summary>
    /// Only some parsed globals are exposed as read-only properties. The per-page values reach
    /// callers only through the PreProcessing sets returned by GetSettings.
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Kept for the Parser's lifetime so that PopulateResults and the public Get methods can
        /// query it after the file has been loaded.
        /// </summary>
        XmlDocument doc;
        /// <summary>
        /// ParseDefaults replaces every one of these initial values during construction. A missing
        /// or empty non-string setting throws instead of keeping its initial value, and a missing
        /// string setting becomes null, so these literals never reach a caller.
        /// </summary>
        int binarizeMethod = 200;
        float blackPixelLimit = 0.65F;
        int boxSize = 100;
        string morph = "Welsavex.Shared.Settings.Parser.DefaultMorph";
        string removeLines = "Welsavex.Shared.Settings.Parser.DefaultRemoveLines";
        bool savePredespeckle = true;
        float minDeskewConfidence = 3F;
        float maxDeskew = 10F;
        int pdfToImage = 0;
        int pdfToImageMinRes = 200;
        int pdfToImageMaxRes = 300;
        bool pdfToImageIncludeText = false;
        int textLayerMaxBoxes = 0;
        int textLayerFilterWidth = 130;
        float textLayerFilterRatio = 1;
        int textLayerFilterHeight = 130;
        float textLayerFilterPercentage = 0.6F;
        int textLayerFilterWidthInverted = 40;
        int textLayerFilterHeightInverted = 40;
        float textLayerFilterRatioInverted = 0.95F;
        float textLayerFilterPercentageInverted = 0.5f;
        string jbig2EncFlags = "Welsavex.Shared.Settings.Parser.DefaultJbig2EncFlags";
        int language = 0;
        string imageToPdfSupportedTypes = "Welsavex.Shared.Settings.Parser.DefaultImageToPdfSupportedTypes";
        bool createProces = false;
        int mrcTimeout = 120000;
        int ocrTimeout = 35000;
        int ocrProcessSetupTimeout = 5000;
        int pipeClientConnectionTimeout = 60000;
        bool useWelsavexImagingFontSizing = false;
        int restartEngineEvery = 10;
        int errorMode = 0;
        float wordMatchThreshold = 50F;
        int heuristics = 1;
        int flipDetect = 1;
        int dictionaryLookup = 1;
        /// <summary>
        /// Holds set 0, built from the globals, first, then one entry per PreProcessingSet element
        /// in document order. PopulateResults creates it, so it is non-null once the constructor
        /// returns.
        /// </summary>
        System.Collections.Generic.List<PreProcessing> preProcessing;

        /// <summary>
        /// Static, so one value is shared by every Parser. Each constructor overwrites it before
        /// its own sets copy it, and sets built by earlier instances keep the values they already
        /// copied.
        /// </summary>
        static int mrcForegroundFactor = 3;
        static int mrcBackgroundFactor = 3;
        static int mrcQuality = 75;
        static int grayscaleQuality = 50;

        /// <summary>
        /// Layout flags, static like the MRC values above. They are read by ParseDefaults and
        /// copied into each set as the fallback.
        /// </summary>
        static bool tables = false;
        static bool noPictures = false;
        static bool oneColumn = false;
        static bool dotMatrix = false;

        /// <summary>
        /// Get whether to create separate processes per file
        /// </summary>
        public bool CreateProces
        {
            get { return createProces; }
        }

        /// <summary>
        /// Get timeout value for MRC process in milliseconds
        /// </summary>
        public int MrcTimeout
        {
            get { return mrcTimeout; }
        }

        /// <summary>
        /// Get timeout value for OCR process in milliseconds
        /// </summary>
        public int OcrTimeout
        {
            get { return ocrTimeout; }
        }

        /// <summary>
        /// Get timeout value for OCR process setup in milliseconds
        /// </summary>
        public int OcrProcessSetupTimeout
        {
            get { return ocrProcessSetupTimeout; }
        }

        /// <summary>
        /// Get timeout value for pipe inter-process communication in milliseconds
        /// </summary>
        public int PipeClientConnectionTimeout
        {
            get { return pipeClientConnectionTimeout; }
        }

        /// <summary>
        /// Get whether to use the imaging library's font sizing
        /// </summary>
        public bool UseWelsavexImagingFontSizing
        {
            get { return useWelsavexImagingFontSizing; }
        }

        /// <summary>
        /// Get number of files to process before restarting the engine
        /// </summary>
        public int RestartEngineEvery
        {
            get { return restartEngineEvery; }
        }

        /// <summary>
        /// Get what action to take in case of an imaging API error
        /// </summary>
        public int ErrorMode
        {
            get { return errorMode; }
        }

        /// <summary>
        /// Get the matching threshold
        /// </summary>
        public float WordMatchThreshold
        {
            get { return wordMatchThreshold; }
        }

        /// <summary>
        /// Get what Heuristics to use
        /// </summary>
        public int Heuristics
        {
            get { return heuristics; }
        }

        /// <summary>
        /// Get what Flip Detect rotation to use
        /// </summary>
        public int FlipDetect
        {
            get { return flipDetect; }
        }

        /// <summary>
        /// Get what Dictionary Lookup to use
        /// </summary>
        public int DictionaryLookup
        {
            get { return dictionaryLookup; }
        }

        /// <summary>
        /// Get what image formats are supported for image to PDF conversion
        /// </summary>
        public string ImageToPdfSupportedTypes
        {
            get { return imageToPdfSupportedTypes; }
        }

        /// <summary>
        /// Gets the number of all specified pre-processors sets.
        /// </summary>
        public int NumberPreProcessorSets
        {
            // Includes set 0, so a file with two PreProcessingSet elements gives 3.
            get { return preProcessing.Count; }
        }

        /// <summary>
        /// Get a particular PreProcessor settings.
        /// </summary>
        public PreProcessing GetSettings(int setID)
        {
            // Find returns the first set in list order whose ID matches, and the type's default
            // when none does. Because set 0 is added first, an XML set with ID 0 is never returned
            // here, and with duplicate IDs only the earlier entry is reachable.
            return preProcessing.Find(x => x.ID == setID);
        }

        /// <summary>
        /// Initalise parser with the path to the config XML file.
        /// </summary>
        public Parser(string filePath)
        {
            doc = new XmlDocument();
            // With a null resolver, external DTDs or entities referenced by the file are not
            // fetched while loading.
            doc.XmlResolver = null;
            // Load throws on a missing file or malformed XML, and in that case no Parser is
            // created.
            doc.Load(filePath);
            // Must run before PopulateResults, because set 0 and every per-set fallback read the
            // fields it assigns.
            ParseDefaults();
            PopulateResults();
        }

        /// <summary>
        /// Reads each global setting from a direct child of a Settings element. The casts from
        /// int?, float? and bool? throw InvalidOperationException when a getter returns null, so
        /// each non-string setting must be present with non-empty text. Unparsable text throws
        /// inside the getter, and the first exception aborts the constructor.
        /// </summary>
        private void ParseDefaults()
        {
            int? settingInt;
            float? settingFloat;
            bool? settingBool;

            // //Settings/BinarizeMethod matches only a direct child of Settings, so a
            // BinarizeMethod nested in a PreProcessingSet is never taken as the global value.
            settingInt = GetInt("BinarizeMethod");
            binarizeMethod = (int)settingInt;

            settingFloat = GetFloat("BlackPixelLimit");
            blackPixelLimit = (float)settingFloat;

            settingInt = GetInt("BoxSize");
            boxSize = (int)settingInt;

            // Strings are not cast. An absent Morph leaves null, which set 0 and every set without
            // its own Morph then inherit. An empty Morph gives GetString's marker string instead.
            this.morph = GetString("Morph");

            this.removeLines = GetString("RemoveLines");

            settingBool = GetBool("SavePreDeskewImage");
            savePredespeckle = (bool)settingBool;

            settingFloat = GetFloat("MinDeskewConfidence");
            minDeskewConfidence = (float)settingFloat;

            settingFloat = GetFloat("MaxDeskew");
            maxDeskew = (float)settingFloat;

            settingInt = GetInt("PdfToImage");
            pdfToImage = (int)settingInt;

            settingInt = GetInt("PdfToImageMinRes");
            pdfToImageMinRes = (int)settingInt;

            settingInt = GetInt("PdfToImageMaxRes");
            pdfToImageMaxRes = (int)settingInt;

            settingBool = GetBool("PdfToImageIncludeText");
            pdfToImageIncludeText = (bool)settingBool;

            settingInt = GetInt("TextLayerMaxBoxes");
            this.textLayerMaxBoxes = (int)settingInt;

            settingInt = GetInt("TextLayerFilterWidth");
            textLayerFilterWidth = (int)settingInt;

            settingInt = GetInt("TextLayerFilterHeight");
            textLayerFilterHeight = (int)settingInt;

            settingFloat = GetFloat("TextLayerFilterRatio");
            textLayerFilterRatio = (float)settingFloat;

            settingFloat = GetFloat("TextLayerFilterPercentage");
            textLayerFilterPercentage = (float)settingFloat;

            settingInt = GetInt("TextLayerFilterWidthInverted");
            textLayerFilterWidthInverted = (int)settingInt;

            settingInt = GetInt("TextLayerFilterHeightInverted");
            textLayerFilterHeightInverted = (int)settingInt;

            settingFloat = GetFloat("TextLayerFilterRatioInverted");
            textLayerFilterRatioInverted = (float)settingFloat;

            settingFloat = GetFloat("TextLayerFilterPercentageInverted");
            textLayerFilterPercentageInverted = (float)settingFloat;

            // These targets are static: the value is stored class-wide, and this instance's
            // PopulateResults reads it back straight away as the fallback.
            settingInt = GetInt("MrcForegroundFactor");
            mrcForegroundFactor = (int)settingInt;

            settingInt = GetInt("MrcBackgroundFactor");
            mrcBackgroundFactor = (int)settingInt;

            settingInt = GetInt("GrayscaleQuality");
            grayscaleQuality = (int)settingInt;

            settingInt = GetInt("MrcQuality");
            mrcQuality = (int)settingInt;

            settingInt = GetInt("Language");
            language = (int)settingInt;

            string settingString;
            // Global only: kept for the ImageToPdfSupportedTypes property and never copied into a
            // PreProcessing set.
            settingString = GetString("ImageToPdfSupportedTypes");
            imageToPdfSupportedTypes = settingString;

            settingString = GetString("Jbig2EncFlags");
            jbig2EncFlags = settingString;

            settingBool = GetBool("Tables");
            tables = (bool)settingBool;

            settingBool = GetBool("NoPictures");
            noPictures = (bool)settingBool;

            settingBool = GetBool("OneColumn");
            oneColumn = (bool)settingBool;

            settingBool = GetBool("DotMatrix");
            dotMatrix = (bool)settingBool;

            // From here on the values are global only. They are exposed through the properties
            // above and not copied into any set.
            settingBool = GetBool("CreateProces");
            createProces = (bool)settingBool;

            settingInt = GetInt("MrcTimeout");
            mrcTimeout = (int)settingInt;

            settingInt = GetInt("OcrTimeout");
            ocrTimeout = (int)settingInt;

            settingInt = GetInt("OcrProcessSetupTimeout");
            ocrProcessSetupTimeout = (int)settingInt;

            settingInt = GetInt("PipeClientConnectionTimeout");
            pipeClientConnectionTimeout = (int)settingInt;

            settingBool = GetBool("UseWelsavexImagingFontSizing");
            useWelsavexImagingFontSizing = (bool)settingBool;

            settingInt = GetInt("RestartEngineEvery");
            restartEngineEvery = (int)settingInt;

            settingInt = GetInt("ErrorMode");
            errorMode = (int)settingInt;

            settingFloat = GetFloat("WordMatchThreshold");
            wordMatchThreshold = (float)settingFloat;

            settingInt = GetInt("Heuristics");
            heuristics = (int)settingInt;

            settingInt = GetInt("FlipDetect");
            flipDetect = (int)settingInt;

            settingInt = GetInt("DictionaryLookup");
            dictionaryLookup = (int)settingInt;
        }

        /// <summary>
        /// Builds the set list after the globals are known. It adds set 0 first, then for each
        /// PreProcessingSet element it reads every field through the ID-filtered path and falls
        /// back to the matching global when the getter returns null.
        /// </summary>
        private void PopulateResults()
        {
            int? settingInt;
            float? settingFloat;
            bool? settingBool;
            string settingString;

            // Recreated here, so set 0 always sits at index 0 and GetSettings finds it before any
            // XML set.
            this.preProcessing = new System.Collections.Generic.List<PreProcessing>();
            DefaultPreprocessors();

            // //PreProcessingSet matches at any depth, while the field reads below look only under
            // //Settings/. A set placed elsewhere is still added, but takes every field from the
            // globals unless a set with the same ID sits under Settings.
            XmlNodeList nodes = doc.SelectNodes("//PreProcessingSet");
            if (nodes != null)
            {
                // The query selects elements only, so casting each node to XmlElement holds.
                foreach (XmlElement node in nodes)
                {
                    PreProcessing p = new PreProcessing();

                    // GetAttribute gives an empty string when ID is absent, and int.Parse then
                    // throws FormatException. Text such as 2.0 throws as well.
                    p.ID = int.Parse(node.GetAttribute("ID"), CultureInfo.InvariantCulture);

                    // The lookup path selects the set by its ID attribute, so an element ID="2"
                    // is read through //Settings/PreProcessingSet[@ID=2]/...; its children must
                    // sit under it inside Settings for overrides to apply. For each field an
                    // absent or empty child falls back to the global default.
                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/BinarizeMethod");
                    // A present child must parse, because GetInt throws on bad text instead of
                    // returning null. For example, <BinarizeMethod>abc</BinarizeMethod> in any set
                    // aborts the constructor.
                    if (settingInt != null)
                        p.Binarize = (int)settingInt;
                    else
                        p.Binarize = binarizeMethod;

                    settingFloat = GetFloat("PreProcessingSet[@ID=" + p.ID + "]/BlackPixelLimit");
                    if (settingFloat != null)
                        p.BlackPixelLimit = (float)settingFloat;
                    else
                        p.BlackPixelLimit = blackPixelLimit;

                    // With duplicate IDs, SelectSingleNode takes the first matching set in
                    // document order, so two sets with ID 3 both receive the first one's children.
                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/BoxSize");
                    if (settingInt != null)
                        p.BoxSize = (int)settingInt;
                    else
                        p.BoxSize = boxSize;

                    // For string fields only an absent child falls back. An empty child yields
                    // GetString's marker string, which is not null and so is stored as the
                    // override.
                    settingString = GetString("PreProcessingSet[@ID=" + p.ID + "]/Morph");
                    if (settingString != null)
                        p.Morph = settingString;
                    else
                        p.Morph = this.morph;

                    settingString = GetString("PreProcessingSet[@ID=" + p.ID + "]/RemoveLines");
                    if (settingString != null)
                        p.RemoveLines = settingString;
                    else
                        p.RemoveLines = this.removeLines;

                    settingBool = GetBool("PreProcessingSet[@ID=" + p.ID + "]/SavePreDeskewImage");
                    if (settingBool != null)
                        p.SavePredespeckle = (bool)settingBool;
                    else
                        p.SavePredespeckle = savePredespeckle;

                    settingFloat = GetFloat("PreProcessingSet[@ID=" + p.ID + "]/MinDeskewConfidence");
                    if (settingFloat != null)
                        p.MinDeskewConfidence = (float)settingFloat;
                    else
                        p.MinDeskewConfidence = minDeskewConfidence;

                    // Example: if the global MaxDeskew is 10 and set 2 has no MaxDeskew child,
                    // p.MaxDeskew becomes 10; with <MaxDeskew>5.5</MaxDeskew> it becomes 5.5.
                    settingFloat = GetFloat("PreProcessingSet[@ID=" + p.ID + "]/MaxDeskew");
                    if (settingFloat != null)
                        p.MaxDeskew = (float)settingFloat;
                    else
                        p.MaxDeskew = maxDeskew;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/PdfToImage");
                    if (settingInt != null)
                        p.PdfToImage = (int)settingInt;
                    else
                        p.PdfToImage = pdfToImage;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/PdfToImageMinRes");
                    if (settingInt != null)
                        p.PdfToImageMinRes = (int)settingInt;
                    else
                        p.PdfToImageMinRes = pdfToImageMinRes;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/PdfToImageMaxRes");
                    if (settingInt != null)
                        p.PdfToImageMaxRes = (int)settingInt;
                    else
                        p.PdfToImageMaxRes = pdfToImageMaxRes;

                    settingBool = GetBool("PreProcessingSet[@ID=" + p.ID + "]/PdfToImageIncludeText");
                    if (settingBool != null)
                        p.PdfToImageIncludeText = (bool)settingBool;
                    else
                        p.PdfToImageIncludeText = pdfToImageIncludeText;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/TextLayerMaxBoxes");
                    if (settingInt != null)
                        p.TextLayerMaxBoxes = (int)settingInt;
                    else
                        p.TextLayerMaxBoxes = this.textLayerMaxBoxes;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/TextLayerFilterWidth");
                    if (settingInt != null)
                        p.TextLayerFilterWidth = (int)settingInt;
                    else
                        p.TextLayerFilterWidth = textLayerFilterWidth;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/TextLayerFilterHeight");
                    if (settingInt != null)
                        p.TextLayerFilterHeight = (int)settingInt;
                    else
                        p.TextLayerFilterHeight = textLayerFilterHeight;

                    settingFloat = GetFloat("PreProcessingSet[@ID=" + p.ID + "]/TextLayerFilterRatio");
                    if (settingFloat != null)
                        p.TextLayerFilterRatio = (float)settingFloat;
                    else
                        p.TextLayerFilterRatio = textLayerFilterRatio;

                    settingFloat = GetFloat("PreProcessingSet[@ID=" + p.ID + "]/TextLayerFilterPercentage");
                    if (settingFloat != null)
                        p.TextLayerFilterPercentage = (float)settingFloat;
                    else
                        p.TextLayerFilterPercentage = textLayerFilterPercentage;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/TextLayerFilterWidthInverted");
                    if (settingInt != null)
                        p.TextLayerFilterWidthInverted = (int)settingInt;
                    else
                        p.TextLayerFilterWidthInverted = textLayerFilterWidthInverted;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/TextLayerFilterHeightInverted");
                    if (settingInt != null)
                        p.TextLayerFilterHeightInverted = (int)settingInt;
                    else
                        p.TextLayerFilterHeightInverted = textLayerFilterHeightInverted;

                    settingFloat = GetFloat("PreProcessingSet[@ID=" + p.ID + "]/TextLayerFilterRatioInverted");
                    if (settingFloat != null)
                        p.TextLayerFilterRatioInverted = (float)settingFloat;
                    else
                        p.TextLayerFilterRatioInverted = textLayerFilterRatioInverted;

                    settingFloat = GetFloat("PreProcessingSet[@ID=" + p.ID + "]/TextLayerFilterPercentageInverted");
                    if (settingFloat != null)
                        p.TextLayerFilterPercentageInverted = (float)settingFloat;
                    else
                        p.TextLayerFilterPercentageInverted = textLayerFilterPercentageInverted;

                    // Falls back to the static value written by this constructor's ParseDefaults a
                    // moment earlier.
                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/MrcForegroundFactor");
                    if (settingInt != null)
                        p.MrcForegroundFactor = (int)settingInt;
                    else
                        p.MrcForegroundFactor = mrcForegroundFactor;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/MrcBackgroundFactor");
                    if (settingInt != null)
                        p.MrcBackgroundFactor = (int)settingInt;
                    else
                        p.MrcBackgroundFactor = mrcBackgroundFactor;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/GrayscaleQuality");
                    if (settingInt != null)
                        p.GrayscaleQuality = (int)settingInt;
                    else
                        p.GrayscaleQuality = grayscaleQuality;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/MrcQuality");
                    if (settingInt != null)
                        p.MrcQuality = (int)settingInt;
                    else
                        p.MrcQuality = mrcQuality;

                    settingInt = GetInt("PreProcessingSet[@ID=" + p.ID + "]/Language");
                    if (settingInt != null)
                        p.Language = (int)settingInt;
                    else
                        p.Language = language;

                    // Same string rule as Morph: an absent child inherits the global, and an empty
                    // child stores the marker string.
                    settingString = GetString("PreProcessingSet[@ID=" + p.ID + "]/Jbig2EncFlags");
                    if (settingString != null)
                        p.Jbig2EncFlags = settingString;
                    else
                        p.Jbig2EncFlags = jbig2EncFlags;

                    settingBool = GetBool("PreProcessingSet[@ID=" + p.ID + "]/Tables");
                    if (settingBool != null)
                        p.Tables = (bool)settingBool;
                    else
                        p.Tables = tables;

                    settingBool = GetBool("PreProcessingSet[@ID=" + p.ID + "]/NoPictures");
                    if (settingBool != null)
                        p.NoPictures = (bool)settingBool;
                    else
                        p.NoPictures = noPictures;

                    settingBool = GetBool("PreProcessingSet[@ID=" + p.ID + "]/OneColumn");
                    if (settingBool != null)
                        p.OneColumn = (bool)settingBool;
                    else
                        p.OneColumn = oneColumn;

                    settingBool = GetBool("PreProcessingSet[@ID=" + p.ID + "]/DotMatrix");
                    if (settingBool != null)
                        p.DotMatrix = (bool)settingBool;
                    else
                        p.DotMatrix = dotMatrix;

                    // Appended after set 0 and any earlier XML sets, in document order.
                    preProcessing.Add(p);
                }
            }
        }

        /// <summary>
        /// Builds set 0 purely from the globals just parsed, so GetSettings(0) returns the
        /// file-wide values. It reads the fields, so it must run after ParseDefaults;
        /// PopulateResults calls it straight after creating the list.
        /// </summary>
        private void DefaultPreprocessors()
        {
            PreProcessing p = new PreProcessing();
            p.ID = 0;
            p.Binarize = binarizeMethod;
            p.BlackPixelLimit = blackPixelLimit;
            p.BoxSize = boxSize;
            p.Morph = morph;
            p.RemoveLines = removeLines;
            p.SavePredespeckle = savePredespeckle;
            p.MinDeskewConfidence = minDeskewConfidence;
            p.MaxDeskew = maxDeskew;
            p.PdfToImage = pdfToImage;
            p.PdfToImageMinRes = pdfToImageMinRes;
            p.PdfToImageMaxRes = pdfToImageMaxRes;
            p.PdfToImageIncludeText = pdfToImageIncludeText;
            p.TextLayerMaxBoxes = textLayerMaxBoxes;
            p.TextLayerFilterWidth = textLayerFilterWidth;
            p.TextLayerFilterHeight = textLayerFilterHeight;
            p.TextLayerFilterRatio = textLayerFilterRatio;
            p.TextLayerFilterPercentage = textLayerFilterPercentage;
            p.TextLayerFilterWidthInverted = textLayerFilterWidthInverted;
            p.TextLayerFilterHeightInverted = textLayerFilterHeightInverted;
            p.TextLayerFilterRatioInverted = textLayerFilterRatioInverted;
            p.TextLayerFilterPercentageInverted = textLayerFilterPercentageInverted;
            p.Jbig2EncFlags = jbig2EncFlags;
            p.Tables = tables;
            p.NoPictures = noPictures;
            p.OneColumn = oneColumn;
            p.DotMatrix = dotMatrix;
            p.MrcForegroundFactor = mrcForegroundFactor;
            p.MrcBackgroundFactor = mrcBackgroundFactor;
            p.MrcQuality = mrcQuality;
            p.GrayscaleQuality = grayscaleQuality;
            p.Language = language;
            this.preProcessing.Add(p);
        }

        /// <summary>
        /// Returns null when no //Settings/ element matches the path or its text is empty, and
        /// otherwise parses the text. Callers use null to mean "use the fallback".
        /// </summary>
        public bool? GetBool(string propertyId)
        {
            bool? result = null;

            // SelectSingleNode returns the first match in document order, so with several Settings
            // elements the earliest one holding the child wins.
            XmlNode element = doc.SelectSingleNode("//Settings/" + propertyId);

            if (element == null)
                return result;

            // Empty text is treated like an absent element, so <Tables></Tables> makes a set fall
            // back to the global.
            if (element.InnerText.Length == 0)
                return null;

            // Convert.ToBoolean accepts true or false in any letter case. Other text, such as 1 or
            // yes, throws FormatException.
            result = Convert.ToBoolean(element.InnerText, CultureInfo.InvariantCulture);

            return result;
        }

        /// <summary>
        /// Same lookup and null rules as GetBool, for integer settings.
        /// </summary>
        public int? GetInt(string propertyId)
        {
            int? result = null;

            XmlNode element = doc.SelectSingleNode("//Settings/" + propertyId);

            if (element == null)
                return result;

            if (element.InnerText.Length == 0)
                return null;

            // Parsed as a signed integer with the invariant culture. +5 gives 5, while 1.5 or
            // 1,000 throw FormatException, and text beyond the Int32 range throws
            // OverflowException.
            result = Convert.ToInt32(element.InnerText, CultureInfo.InvariantCulture);

            return result;
        }

        /// <summary>
        /// Same lookup and null rules as GetBool, for decimal settings.
        /// </summary>
        public float? GetFloat(string propertyId)
        {
            float? result = null;

            XmlNode element = doc.SelectSingleNode("//Settings/" + propertyId);

            if (element == null)
                return result;

            if (element.InnerText.Length == 0)
                return null;

            // Parsed as a double with the invariant culture, where the decimal point is a period.
            // A comma is accepted as a group separator, so 0,65 yields 65 rather than 0.65. The
            // cast to float then rounds, so 0.65 is stored as about 0.64999998.
            result = (float)Convert.ToDouble(element.InnerText, CultureInfo.InvariantCulture);

            return result;
        }

        /// <summary>
        /// Unlike the typed getters, this one does not map empty text to null. An absent element
        /// returns null, and an empty one returns the marker string, so a null check treats an
        /// empty element as set.
        /// </summary>
        public string GetString(string propertyId)
        {
            string result = null;

            XmlNode element = doc.SelectSingleNode("//Settings/" + propertyId);

            if (element == null)
                return result;

            // Callers can compare against this literal to tell an empty element apart from a real
            // value.
            if (element.InnerText.Length == 0)
                return "Welsavex.Shared.Settings.Parser.EmptySetting";

            // Returned without trimming or parsing. If the element has child elements, InnerText
            // joins all their text.
            result = element.InnerText;

            return result;
        }
    }
}
