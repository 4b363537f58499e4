/*
 * Holds one set of pre-processing values as public fields, with no logic or validation; any field
 * left unassigned keeps its C# default of 0, 0f, false or null.
 */
using System;

namespace Welsavex.Shared.Settings
{
    /// <summary>
    /// One set of pre-processing settings, as Parser reads it from Properties.xml.
    /// </summary>
    public class PreProcessing
    {
        public int ID;
        public int Binarize;
        public float BlackPixelLimit;
        public int BoxSize;
        /// <summary>
        /// Morph and RemoveLines stay as raw strings; nothing in this class parses them.
        /// </summary>
        public string Morph;
        public string RemoveLines;
        public bool SavePredespeckle;
        public float MinDeskewConfidence;
        public float MaxDeskew;
        public int PdfToImage;
        public int PdfToImageMinRes;
        public int PdfToImageMaxRes;
        public bool PdfToImageIncludeText;
        public int TextLayerMaxBoxes;
        public int TextLayerFilterWidth;
        public int TextLayerFilterHeight;
        public float TextLayerFilterRatio;
        public float TextLayerFilterPercentage;
        public int TextLayerFilterWidthInverted;
        public int TextLayerFilterHeightInverted;
        public float TextLayerFilterRatioInverted;
        public float TextLayerFilterPercentageInverted;
        public int MrcForegroundFactor;
        public int MrcBackgroundFactor;
        public int MrcQuality;
        public int GrayscaleQuality;
        public int Language;
        /// <summary>
        /// Jbig2EncFlags is likewise kept as an unparsed string.
        /// </summary>
        public string Jbig2EncFlags;
        public bool Tables;
        public bool NoPictures;
        public bool OneColumn;
        public bool DotMatrix;
    }
}
