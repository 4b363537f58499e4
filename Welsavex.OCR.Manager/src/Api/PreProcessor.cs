namespace Welsavex.OCR.Api
{
    /// <summary>
    /// Pre-processing options applied to each page before recognition.
    /// </summary>
    public class PreProcessor
    {
        public bool Autorotate { get; set; }
        public bool Deskew { get; set; }
        public int Despeckle { get; set; }
        public bool NoPictures { get; set; }
        public bool Tables { get; set; }
        public int? Binarize { get; set; }
        public int BoxSize { get; set; }
    }
}
