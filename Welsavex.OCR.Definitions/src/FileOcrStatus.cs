/*
 * Tracks one page image file through OCR: its status, the page number taken from its file name,
 * and the scores gathered for it. The constructor stores the path, sets the status to
 * OcrFirstAttempt and then derives the page number. PageNumber has no setter, so it keeps the
 * value taken from the original path even if FilePath is changed later. Scores builds a new array
 * from the current property values on every read.
 */
using System;

namespace Welsavex.OCR.Definitions
{
  public enum OcrStatusEnum
  {
    Unprocessed = 0,
    OcrFirstAttempt = 1,
    OcrSecondAttempt = 2,
    OcrPassed = 3,
    OcrFailed = 4,
    OutputToFinalFile = 5,
    OcrImageExtractionFailed = 6,
    BlankPageDetected = 7,
    NotUsed = 8,
    Unknown = 9,
    Ok = 10,
    Fail = 11,
    Discarded = 12,
  }

  public class FileOcrStatus
  {
    // Private members        
    private OcrStatusEnum _ocrStatus;
    private int _heuristics_1;
    private int _heuristics_2;
    private int _heuristics_3;
    private int _heuristics_4;
    private int _heuristics_5;
    private int _lookup_good;
    private int _lookup_bad;
    private int _imageSetId;
    private int _sourceRotateAngle;
    private int _flipDetect;
    private string _filePath;
    private int _pageNumber;

    public int SetID { get => _imageSetId; set => _imageSetId = value; }
    public int Rotation { get => _sourceRotateAngle; set => _sourceRotateAngle = value; }
    public int FlipDetect { get => _flipDetect; set => _flipDetect = value; }
    public int HeuristicsSC1 { get => _heuristics_1; set => _heuristics_1 = value; }
    public int HeuristicsSC2 { get => _heuristics_2; set => _heuristics_2 = value; }
    public int HeuristicsSC3 { get => _heuristics_3; set => _heuristics_3 = value; }
    public int HeuristicsSC4 { get => _heuristics_4; set => _heuristics_4 = value; }
    public int HeuristicsSC5 { get => _heuristics_5; set => _heuristics_5 = value; }
    public int DictionaryLookupGoodWords { get => _lookup_good; set => _lookup_good = value; }
    public int DictionaryLookupBadWords { get => _lookup_bad; set => _lookup_bad = value; }
    /// <summary>
    /// The order is fixed: index 0 is rotation, 1 to 5 are the heuristic scores, 6 is good words
    /// and 7 is bad words; SetID and FlipDetect are left out.
    /// </summary>
    public int[] Scores { get => new int[] { Rotation, HeuristicsSC1, HeuristicsSC2, HeuristicsSC3, HeuristicsSC4, HeuristicsSC5, DictionaryLookupGoodWords, DictionaryLookupBadWords }; }

    public FileOcrStatus(string filePath)
    {
      this.FilePath = filePath;
      this.Status = OcrStatusEnum.OcrFirstAttempt;
      this.InitPageNumber();                  // parse page number from input file name.
    }

    public string FilePath { get => _filePath; set => _filePath = value; }
    public OcrStatusEnum Status { get => _ocrStatus; set => _ocrStatus = value; }
    public int PageNumber { get => _pageNumber; }

    // Private methods
    private void InitPageNumber()
    {
      string fileName = System.IO.Path.GetFileNameWithoutExtension(_filePath);
      // Takes the text after the last underscore, so scan_12 gives "12"; with no underscore
      // LastIndexOf returns -1 and the whole name is used.
      string str = fileName.Substring(fileName.LastIndexOf('_') + 1);
      // Text that is not a number, such as the empty suffix of a name ending in an underscore,
      // falls back to page 1.
      if (!Int32.TryParse(str, out _pageNumber))
        _pageNumber = 1;
    }
  }
}
