using Welsavex.OCR.Definitions.Enums;
using Welsavex.OCR.Definitions.Structs;
using System.Collections.Generic;

namespace Welsavex.OCR.Definitions.Interfaces
{
  public interface IOcrEngine
  {
    /// <summary>
    /// Lists the languages and formats the engine offers for LanguageCode and Outputformat.
    /// </summary>
    List<LanguageStruct> SupportedLanguages { get; }
    List<FormatStruct> OutputFormats { get; }

    // Language selected by user.
    // User can select a mix of flags as per help file.
    LanguageEnum LanguageCode { get; set; }

    // Output format selected by user. Can be String, Tiff, Pdf, Xml or Word
    OutputFormatEnum Outputformat { get; set; }

    // Output file path
    string Outfilename { get; set; }

    // Input image file path
    string ImageFilePath { get; set; }

    // Input image format selected by user - Tiff, Pdf, Binary, Jpg etc.
    string ImageFormat { get; set; }

    /// <summary>
    /// Integer flag for picture handling, set like the other option flags.
    /// </summary>
    int Pictures { get; set; }

    // Find tables: Select this option to handle documents with columns and rows.
    // One big cell surround by columns and rows is seen as a picture.
    // Use this for row and columns.
    int Tables { get; set; }

    // Set this flag to -1 to activate auto_rotate feature of OCR engine.
    int Autorotate { get; set; }

    // Auto rotation. Select which one of the rotation flags to use. 
    int BestRotation { get; }

    // Set to 1 to inform Puma that input file is a dotmatrix typed image
    int Dotmatrix { get; set; }

    // Set to Single Column.
    // Careful about one column option when there are page graphics, tables, columns in a document.
    // It registers its own graphics hence do not select this option when doing above 'image' processes.
    int OneColumn { get; set; }

    // Debug output
    int DebugOutput { set; }

    // Ocr input image file selected with OcrEngine setter
    void OcrImageFile();

    // Ocr input image file supplied by user
    void OcrImageFile(string sourceFilePath);

    /// <summary>
    /// Writes the last recognition result to the outputs registered through
    /// AddOutputFileFormatAndName.
    /// </summary>
    void SaveOcrTextToFiles();

    /// <summary>
    /// Frees the engine; it should not be used afterwards without Initialize.
    /// </summary>
    void ReleaseOcrEngine();

    // Add output file format and output file name.
    void AddOutputFileFormatAndName(OutputFormatEnum outputFormat, string filePath);

    void Initialize();

    bool RotateImages();

    /// <summary>
    /// Sc1 to Sc5 are engine scores copied into FileOcrStatus HeuristicsSC1 to HeuristicsSC5.
    /// </summary>
    int Sc1 { get; }

    int Sc2 { get; }

    int Sc3 { get; }

    int Sc4 { get; }

    int Sc5 { get; }

    string TempFolder { get; set; }

    bool UseMrcImages { get; set; }

    /// <summary>
    /// Dictionary word counts for the last recognition, stored as good and bad lookup counts.
    /// </summary>
    int MatchedWords { get; }

    int MismatchedWords { get; }

    // Dictionary lookup
    int DictionaryLookup { set; }

    // Heuristics
    int Heuristics { set; }

    // Detect Flipped Image
    int FlipDetect { set; }
  }
}
