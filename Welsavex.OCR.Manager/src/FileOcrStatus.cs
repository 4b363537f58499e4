using System;

namespace Welsavex.OCR.Manager
{
  internal class FileOcrStatus
  {
    #region Members

    private OcrStatusEnum status;
    private string fileName;
    private int suffix;
    private string suffixNotExists;

    #endregion Members

    #region Constructor

    public FileOcrStatus(string filePath)
    {
      fileName = filePath;
      // New files start on the first attempt, not Unprocessed.
      status = OcrStatusEnum.OcrFirstAttempt;
      // The suffix is read once here, so SetFileName does not change it.
      ParseNumberSuffix();
    }

    #endregion Constructor

    /// <summary>
    /// Gets the file path.
    /// </summary>
    /// <returns>The file path.</returns>
    public string GetFileName()
    {
      return fileName;
    }

    /// <summary>
    /// Sets the file path.
    /// </summary>
    /// <param name="filePath">The local file path.</param>
    public void SetFileName(string filePath)
    {
      fileName = filePath;
    }

    /// <summary>
    /// Gets or sets the file status.
    /// </summary>
    public OcrStatusEnum Status
    {
      get
      {
        return status;
      }
      set
      {
        status = value;
      }
    }

    public int GetNumberSuffix()
    {
      return suffix;
    }

    private void ParseNumberSuffix()
    {
      // TryParse runs on the whole path, so any path with a directory, extension or other
      // non-digit text fails and falls back to 1; only a name of just digits, like "12", gives 12.
      if(Int32.TryParse(fileName, out suffix) == false)
      {
        suffix = 1;
      }
    }
  }
}
