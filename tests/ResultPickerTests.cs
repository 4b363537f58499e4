/*
 * Checks how ResultPicker ranks OCR attempts by dictionary word counts, and what it does when
 * every attempt has failed.
 */
using System.Collections.Generic;
using Welsavex.OCR.Definitions;
using Welsavex.OCR.OcrResultChecker;
using Xunit;

namespace Welsavex.Tests
{
  public class ResultPickerTests
  {
    static FileOcrStatus Result(int set, int good, int bad)
    {
      return new FileOcrStatus(set + "_1.tif") { DictionaryLookupGoodWords = good, DictionaryLookupBadWords = bad };
    }

    [Fact]
    public void MostGoodWordsThenFewestBadWordsWinsAndTheRestAreDiscarded()
    {
      var a = Result(0, 5, 1);
      var b = Result(1, 8, 3);
      var c = Result(2, 8, 2);
      // b and c tie on 8 good words, and c wins with 2 bad words against 3. a has the fewest bad
      // words but loses on 5 good words.
      Assert.Same(c, ResultPicker.GetBestResult(new List<FileOcrStatus> { a, b, c }));
      Assert.Equal(OcrStatusEnum.Discarded, a.Status);
      Assert.Equal(OcrStatusEnum.Discarded, b.Status);
      Assert.Equal(OcrStatusEnum.OcrFirstAttempt, c.Status);
    }

    [Fact]
    public void NoPickWhenEveryResultFailed()
    {
      var a = Result(0, 5, 1);
      var b = Result(1, 8, 3);
      // Both results are marked Fail, so there is no pick even though each has word counts.
      a.Status = b.Status = OcrStatusEnum.Fail;
      Assert.Null(ResultPicker.GetBestResult(new List<FileOcrStatus> { a, b }));
    }
  }
}
