/* Stand-in for welsavexImage.exe, the maker's pre-processing program that the worker
 * Welsavex.OCR.Processor launches (built as a native program named welsavexImage.exe in the
 * resource folder), on Debian's leptonica.
 *   14 SOURCE.tif PAGE OCR.bmp DESKEW DESPECKLE BOXSIZE OUT FORMAT TRIAL BINARIZE MORPH
 *      SAVEPREDESPECKLE MAXDESKEW REMOVELINES (8 text layer filters) MAXBOXES DEBUG
 *      BLACKPIXELLIMIT MINDESKEWCONFIDENCE GRAYSCALEQUALITY TYPEOUT
 *      pre-processes page PAGE (from 0) with welsavexPreProcess of the welsaveximage stand-in
 *      (the text layer filters, MAXBOXES, SAVEPREDESPECKLE and TYPEOUT are taken, not used).
 *   25 IN.jpg TEXT.tif FG.jpg BG.jpg FGFACTOR BGFACTOR QUALITY FILTERWIDTH FILTERHEIGHT ...
 *      splits a page into a text mask (Group 4: the dark components within the filter width
 *      and height), a foreground and a background (JPEG, reduced by the factors).
 * Exit code 0 when done, else the error code. */
#include <stdio.h>
#include <stdlib.h>
#include <leptonica/allheaders.h>

extern const char *wxRemoveLines;
extern float wxBlackPixelLimit, wxMinDeskewConfidence;
extern int wxJpegQuality;
int welsavexPreProcess(const char *t, int p, const char *b, int desk, int despeckle, int boxsize, const char *o, const char *typeout, int isTrial, int binarize, const char *morph, int savepredespeckle, double maxDeskew, int debug);

static int mrc(char **a)
{
    int fgFactor = atoi(a[4]), bgFactor = atoi(a[5]), r;
    PIX *pix = pixRead(a[0]), *page, *mask, *text, *fg, *bg;
    if (!pix || fgFactor < 1 || bgFactor < 1)
        return 1;
    page = pixConvertTo32(pix);
    mask = pixConvertTo1(pix, 128);
    /* text: the dark components no bigger than the text layer filter */
    text = pixSelectBySize(mask, atoi(a[7]), atoi(a[8]), 8, L_SELECT_IF_BOTH, L_SELECT_IF_LTE, NULL);
    fg = pixScale(page, 1.0f / fgFactor, 1.0f / fgFactor);
    pixSetMasked(page, text, 0xffffff00);
    bg = pixScale(page, 1.0f / bgFactor, 1.0f / bgFactor);
    wxJpegQuality = atoi(a[6]);
    r = pixWrite(a[1], text, IFF_TIFF_G4) || pixWriteJpeg(a[2], fg, wxJpegQuality, 0) || pixWriteJpeg(a[3], bg, wxJpegQuality, 0) ? 3 : 0;
    pixDestroy(&pix);
    pixDestroy(&page);
    pixDestroy(&mask);
    pixDestroy(&text);
    pixDestroy(&fg);
    pixDestroy(&bg);
    return r;
}

int main(int argc, char **argv)
{
    char **a = argv + 2;
    setMsgSeverity(L_SEVERITY_WARNING);
    if (argc >= 30 && atoi(argv[1]) == 14)
    {
        wxRemoveLines = a[13];
        wxBlackPixelLimit = (float)atof(a[24]);
        wxMinDeskewConfidence = (float)atof(a[25]);
        if (atoi(a[26]) > 0)
            wxJpegQuality = atoi(a[26]);
        return welsavexPreProcess(a[0], atoi(a[1]), a[2], atoi(a[3]), atoi(a[4]), atoi(a[5]), a[6], a[7], atoi(a[8]), atoi(a[9]), a[10], atoi(a[11]), atof(a[12]), atoi(a[23]));
    }
    if (argc >= 18 && atoi(argv[1]) == 25)
        return mrc(a);
    fprintf(stderr, "usage: welsavexImage.exe 14 (28 pre-processing arguments) | 25 (16 MRC arguments)\n");
    return 1;
}
