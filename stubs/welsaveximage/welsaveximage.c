/* Stand-in for welsaveximage.dll, the maker's imaging library (P/Invoked by the worker
 * Welsavex.OCR.Processor and by AutoRotate / RotationPipeline of Welsavex.Ocr.OcrEngine).
 * Exports the called entry points and does their work with Debian's leptonica.
 * Return codes: 0 done, -1 input not read, -2 output not written; isLicensed() always answers
 * false (no licence check passes here). */
#include <stdio.h>
#include <string.h>
#include <math.h>
#include <leptonica/allheaders.h>

/* Settings of mode 14 that welsavexPreProcess has no parameter for; welsavexImage sets them. */
const char *wxRemoveLines = "";
float wxBlackPixelLimit = 0, wxMinDeskewConfidence = 0;
int wxJpegQuality = 75;

static PIX *readPage(const char *f, int page)
{
    PIX *pix = page < 0 ? pixRead(f) : pixReadTiff(f, page), *pixd;
    if (!pix)
        return NULL;
    pixd = pixRemoveColormap(pix, REMOVE_CMAP_BASED_ON_SRC);
    pixDestroy(&pix);
    return pixd;
}

/* Writes pix as BMP, Group 4 TIFF (1 bpp) or JPEG (8 or 32 bpp), converting the depth. */
static int writeAs(const char *f, PIX *pix, int format)
{
    PIX *pixd;
    int r, d = pixGetDepth(pix);
    if (format == IFF_TIFF_G4)
        pixd = pixConvertTo1(pix, 128);
    else if (format == IFF_JFIF_JPEG && d != 8 && d != 32)
        pixd = pixConvertTo8(pix, 0);
    else
        pixd = pixClone(pix);
    r = format == IFF_JFIF_JPEG ? pixWriteJpeg(f, pixd, wxJpegQuality, 0) : pixWrite(f, pixd, format);
    pixDestroy(&pixd);
    return r ? -2 : 0;
}

static int convert(const char *in, int page, const char *out, int rotation, int format)
{
    int r;
    PIX *pix = readPage(in, page), *pixr;
    if (!pix)
        return -1;
    pixr = pixRotateOrth(pix, ((rotation / 90) % 4 + 4) % 4);
    r = pixr ? writeAs(out, pixr, format) : -2;
    pixDestroy(&pix);
    pixDestroy(&pixr);
    return r;
}

int isLicensed(void) { return 0; }

int TIFFPageBPP(const char *f, int page)
{
    PIX *pix = pixReadTiff(f, page);
    int d = pix ? (int)pixGetDepth(pix) : -1;
    pixDestroy(&pix);
    return d;
}

/* Black (ON) pixels of the page once binarized. */
int leptonicaCountPixelsOn(const char *f1)
{
    int n = -1;
    PIX *pix = readPage(f1, -1), *bin;
    if (!pix)
        return -1;
    bin = pixConvertTo1(pix, 128);
    if (!bin || pixCountPixels(bin, &n, NULL))
        n = -1;
    pixDestroy(&pix);
    pixDestroy(&bin);
    return n;
}

int leptonicaSaveTIFFPageAsBMP(const char *source, const char *destination, int page) { return convert(source, page, destination, 0, IFF_BMP); }
int leptonicaRotateGroup4(const char *f1, const char *f2, int r) { return convert(f1, -1, f2, r, IFF_TIFF_G4); }
int leptonicaRotateBMP(const char *f1, const char *f2, int r) { return convert(f1, -1, f2, r, IFF_BMP); }
int leptonicaRotateJPEG(const char *f1, const char *f2, int r) { return convert(f1, -1, f2, r, IFF_JFIF_JPEG); }
int leptonicaSaveBMPAsGroup4TIFF(const char *f1, const char *f2) { return convert(f1, -1, f2, 0, IFF_TIFF_G4); }
int leptonicaSaveBMPAsJPEG(const char *f1, const char *f2) { return convert(f1, -1, f2, 0, IFF_JFIF_JPEG); }

/* 1 when the page's text reads upside down, 0 when not (or too little text to tell), -1 when
 * the file is not read. */
int flipDetect(const char *file)
{
    float conf = 0;
    PIX *pix = readPage(file, -1), *bin;
    if (!pix)
        return -1;
    bin = pixConvertTo1(pix, 128);
    if (pixUpDownDetect(bin, &conf, 0, 0, 0))
        conf = 0;
    pixDestroy(&pix);
    pixDestroy(&bin);
    return conf < -3.0f ? 1 : 0;
}

/* Stamps the page so that a trial run shows on the page image. */
static void stampTrial(PIX *pix)
{
    int d = pixGetDepth(pix);
    L_BMF *bmf = bmfCreate(NULL, 20);
    pixSetTextline(pix, bmf, "Welsavex OCR TRIAL", d == 1 ? 1 : (d == 32 ? 0xff000000 : 0), 20, 100, NULL, NULL);
    bmfDestroy(&bmf);
}

/* Page p of TIFF t: a mostly black page is inverted, deskewed (when asked, within maxDeskew and
 * with enough confidence), written to o as typeout ("JPEG" or "GROUP4", stamped on a trial), then
 * binarized at threshold binarize, cleared of specks up to despeckle pixels and of components
 * boxsize pixels or more both ways, of the lines the wxRemoveLines morph sequence finds, put
 * through the morph sequence, and written to b as the BMP for OCR.
 * savepredespeckle is not used. Returns 0, 1 (page not read), 2 (morph sequence refused) or 3
 * (a file not written). */
int welsavexPreProcess(const char *t, int p, const char *b, int desk, int despeckle, int boxsize, const char *o, const char *typeout, int isTrial, int binarize, const char *morph, int savepredespeckle, double maxDeskew, int debug)
{
    float angle = 0, conf = 0;
    int n = 0, w, h, r = 0;
    PIX *pix = readPage(t, p), *bin, *tmp, *out;
    if (!pix)
        return 1;
    if (pixGetDepth(pix) > 1 && pixGetDepth(pix) < 8)
    {
        tmp = pixConvertTo8(pix, 0);
        pixDestroy(&pix);
        pix = tmp;
    }
    pixGetDimensions(pix, &w, &h, NULL);
    bin = pixConvertTo1(pix, binarize);
    pixCountPixels(bin, &n, NULL);
    if (wxBlackPixelLimit > 0 && n > wxBlackPixelLimit * w * h)
        pixInvert(pix, pix);
    if (desk && pixFindSkew(bin, &angle, &conf) == 0 && conf >= wxMinDeskewConfidence && fabs(angle) <= maxDeskew)
    {
        tmp = pixRotate(pix, angle * (float)M_PI / 180.0f, L_ROTATE_AREA_MAP, L_BRING_IN_WHITE, 0, 0);
        pixDestroy(&pix);
        pix = tmp;
    }
    if (debug)
        fprintf(stderr, "welsavexPreProcess: page %d, %d black pixels, skew %.2f (confidence %.2f)\n", p, n, angle, conf);
    pixDestroy(&bin);
    out = strcmp(typeout, "GROUP4") == 0 ? pixConvertTo1(pix, binarize) : pixCopy(NULL, pix);
    if (isTrial)
        stampTrial(out);
    if (writeAs(o, out, strcmp(typeout, "GROUP4") == 0 ? IFF_TIFF_G4 : IFF_JFIF_JPEG))
        r = 3;
    pixDestroy(&out);
    bin = pixConvertTo1(pix, binarize);
    if (despeckle > 0)
    {
        tmp = pixSelectBySize(bin, despeckle, despeckle, 8, L_SELECT_IF_EITHER, L_SELECT_IF_GT, NULL);
        pixDestroy(&bin);
        bin = tmp;
    }
    if (boxsize > 0)
    {
        tmp = pixSelectBySize(bin, boxsize, boxsize, 8, L_SELECT_IF_EITHER, L_SELECT_IF_LT, NULL);
        pixDestroy(&bin);
        bin = tmp;
    }
    if (wxRemoveLines && wxRemoveLines[0] && (tmp = pixMorphSequence(bin, wxRemoveLines, 0)) != NULL)
    {
        pixSubtract(bin, bin, tmp);
        pixDestroy(&tmp);
    }
    if (morph && morph[0])
    {
        tmp = pixMorphSequence(bin, morph, 0);
        pixDestroy(&bin);
        bin = tmp;
    }
    if (!bin)
        r = 2;
    else if (r == 0 && pixWrite(b, bin, IFF_BMP))
        r = 3;
    pixDestroy(&bin);
    pixDestroy(&pix);
    return r;
}
