/*
 * Picks the best OCR result among a file's page results: the one with the most dictionary-matched
 * good words, with ties going to fewer bad words. Every losing entry gets its Status set to
 * Discarded, which changes the list's objects in place, while the winner's Status is left as it
 * was.
 */
using System.Collections.Generic;
using Welsavex.OCR.Definitions;

namespace Welsavex.OCR.OcrResultChecker
{
    public static class ResultPicker
    {
        public static FileOcrStatus GetBestResult(List<FileOcrStatus> pageResults)
        {
            FileOcrStatus fileOcrStatus = null;
            if (pageResults == null || pageResults.Count <= 0)
            {
                return fileOcrStatus;
            }

            // Returns null when every entry is Unknown, every entry is Ok, or every entry is Fail.
            if (!pageResults.Exists(b => b.Status != OcrStatusEnum.Unknown)
                || !pageResults.Exists(b => b.Status != OcrStatusEnum.Ok)
                || !pageResults.Exists(b => b.Status != OcrStatusEnum.Fail))
            {
                return fileOcrStatus;
            }

            fileOcrStatus = pageResults[0];
            // The first pass compares the seed with itself, so nothing is discarded. Example:
            // A(good 5, bad 2) then B(good 5, bad 1) makes B the winner and discards A.
            foreach (FileOcrStatus current in pageResults)
            {
                if (current.DictionaryLookupGoodWords > fileOcrStatus.DictionaryLookupGoodWords)
                {
                    fileOcrStatus.Status = OcrStatusEnum.Discarded;
                    fileOcrStatus = current;
                }
                else if (current.DictionaryLookupGoodWords != fileOcrStatus.DictionaryLookupGoodWords
                         || current.DictionaryLookupBadWords >= fileOcrStatus.DictionaryLookupBadWords)
                {
                    // Stops the current winner from being discarded when the loop reaches it.
                    if (!ReferenceEquals(current, fileOcrStatus))
                    {
                        current.Status = OcrStatusEnum.Discarded;
                    }
                }
                else
                {
                    fileOcrStatus.Status = OcrStatusEnum.Discarded;
                    fileOcrStatus = current;
                }
            }

            return fileOcrStatus;
        }
    }
}
