/*
 * Releases completed pages for output strictly in page order. PageComplete marks a page, and
 * NextPageToAdd returns the page after the last one returned once that page is marked, otherwise
 * -1.
 */
using System.Collections.Generic;

namespace Welsavex.OCR.Manager
{
    internal class PageTracker
    {
        private int lastPageOutput;
        
        //Page number, bool if OCR complete.
        private Dictionary<int, bool> pagesReadyForOutput = new Dictionary<int, bool>();

        internal PageTracker(int startPage, int endPage)
        {
            lastPageOutput = startPage - 1;
            for (int pageNo = startPage; pageNo <= endPage; pageNo++)
            {
                pagesReadyForOutput.Add(pageNo, false);
            }
        }

        internal int NextPageToAdd()
        {
            int pageToAdd = -1;
            try
            {
                // Reading past the range throws KeyNotFoundException, which is caught and gives
                // -1. Example with start 3: the last page output is 2, and if only page 4 is
                // marked, key 3 is false, giving -1.
                if (pagesReadyForOutput[lastPageOutput + 1])
                {
                    lastPageOutput++;
                    pageToAdd = lastPageOutput;
                }
            }
            catch (System.Exception)
            { }

            return pageToAdd;
        }

        internal void PageComplete(int pageNumber)
        {
            pagesReadyForOutput[pageNumber] = true;
        }
    }
}
