/* Stand-in for the commercial pdf2image library whose oak* calls Welsavex.PdfToImageOD makes
 * (oakBegin, oakSetup, oakGetPageTotal, oakExport, oakEnd); built into libpdf2image.so and mapped
 * by the dllmap entry in Welsavex.PdfToImageOD.dll.config. Pages are rendered by Debian's
 * pdftoppm and counted by pdfinfo (poppler-utils), with the output folder, prefix, bit count, dpi
 * and compression oakSetup received; a null string value is no value. A page is written as the
 * TIFF <folder>/<prefix><page as 6 digits>.tiff, the only image type asked for; no text is written
 * beside it. pdftoppm has no CCITT coder, so the CCITT and RLE compressions are written
 * uncompressed. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/wait.h>

#define RTN_OK 1
#define ERR_UNKNOWN -99
#define ERR_OVER_MAXTHREADS -1
#define ERR_FILE_UNEXIST -2
#define ERR_FILE_DAMAGED -3
#define ERR_INVALID_PAGE -5
#define ERR_CONVERT_FAILURE -8
#define ERR_INVALID_HANDLE -10
#define MAX_HANDLES 16

typedef struct
{
    int used;
    char *file, *ownerPw, *userPw, *outDir, *prefix;
    int imageType, bitCount, xDpi, yDpi, compression;
} Doc;

static Doc docs[MAX_HANDLES];

static char *copy(const char *s)
{
    return s ? strdup(s) : NULL;
}

static Doc *doc(int handle)
{
    return handle >= 1 && handle <= MAX_HANDLES && docs[handle - 1].used ? &docs[handle - 1] : NULL;
}

/* Runs argv; with out set, its standard output is read into out (size bytes). Answers the exit code. */
static int run(char *const argv[], char *out, size_t size)
{
    int fd[2], status;
    char sink[256];
    size_t got = 0;
    ssize_t n;
    pid_t pid;
    if (pipe(fd) != 0)
        return -1;
    pid = fork();
    if (pid == 0)
    {
        dup2(fd[1], 1);
        close(fd[0]);
        close(fd[1]);
        execvp(argv[0], argv);
        _exit(127);
    }
    close(fd[1]);
    while (pid > 0 && (n = out ? read(fd[0], out + got, size - 1 - got) : read(fd[0], sink, sizeof sink)) > 0)
        if (out)
            got += n;
    if (out)
        out[got] = 0;
    close(fd[0]);
    if (pid < 0 || waitpid(pid, &status, 0) < 0)
        return -1;
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

/* Adds the password options of the document to argv from index i; answers the next index. */
static int passwords(Doc *d, char **argv, int i)
{
    if (d->ownerPw && *d->ownerPw)
    {
        argv[i++] = "-opw";
        argv[i++] = d->ownerPw;
    }
    if (d->userPw && *d->userPw)
    {
        argv[i++] = "-upw";
        argv[i++] = d->userPw;
    }
    return i;
}

static int pageTotal(Doc *d)
{
    char out[8192], *pages, *argv[8] = { "pdfinfo" };
    int i = passwords(d, argv, 1);
    argv[i++] = d->file;
    argv[i] = NULL;
    if (run(argv, out, sizeof out) != 0 || (pages = strstr(out, "\nPages:")) == NULL)
        return ERR_FILE_DAMAGED;
    return atoi(pages + 7);
}

int oakBegin(const char *lpFileName, const char *lpOwnerPw, const char *lpUserPw)
{
    int h;
    if (lpFileName == NULL || access(lpFileName, R_OK) != 0)
        return ERR_FILE_UNEXIST;
    for (h = 0; h < MAX_HANDLES && docs[h].used; h++)
        ;
    if (h == MAX_HANDLES)
        return ERR_OVER_MAXTHREADS;
    memset(&docs[h], 0, sizeof(Doc));
    docs[h].used = 1;
    docs[h].file = copy(lpFileName);
    docs[h].ownerPw = copy(lpOwnerPw);
    docs[h].userPw = copy(lpUserPw);
    docs[h].outDir = copy(".");
    docs[h].prefix = copy("");
    docs[h].imageType = 7;
    docs[h].bitCount = 24;
    docs[h].xDpi = docs[h].yDpi = 150;
    return h + 1;
}

int oakSetup(int nHandle, int nIndex, const char *lpValue, int nValue, int nOther)
{
    Doc *d = doc(nHandle);
    char **text = NULL;
    if (d == NULL)
        return ERR_INVALID_HANDLE;
    switch (nIndex)
    {
    case 1: text = &d->outDir; break;
    case 2: text = &d->prefix; break;
    case 5: d->imageType = nValue; break;
    case 6: d->bitCount = nValue; break;
    case 7: d->xDpi = nValue; break;
    case 8: d->yDpi = nValue; break;
    case 10: d->compression = nValue; break;
    case 16: break;
    default: return ERR_UNKNOWN;
    }
    if (text && lpValue)
    {
        free(*text);
        *text = strdup(lpValue);
    }
    return RTN_OK;
}

int oakGetPageTotal(int nHandle, int *nValue)
{
    Doc *d = doc(nHandle);
    int total;
    if (d == NULL)
        return ERR_INVALID_HANDLE;
    total = pageTotal(d);
    if (total < 0)
        return total;
    *nValue = total;
    return RTN_OK;
}

int oakExport(int nHandle, int nPageNo)
{
    static const char *compressions[] = { "none", "lzw", "jpeg", "packbits", "none", "none", "none" };
    Doc *d = doc(nHandle);
    char page[16], xDpi[16], yDpi[16], root[4096], from[4200], to[4200], *argv[24] = { "pdftoppm" };
    int i = 1, total;
    if (d == NULL)
        return ERR_INVALID_HANDLE;
    total = pageTotal(d);
    if (total < 0)
        return total;
    if (nPageNo < 1 || nPageNo > total)
        return ERR_INVALID_PAGE;
    snprintf(page, sizeof page, "%d", nPageNo);
    snprintf(xDpi, sizeof xDpi, "%d", d->xDpi);
    snprintf(yDpi, sizeof yDpi, "%d", d->yDpi);
    snprintf(root, sizeof root, "%s/%s%06d", d->outDir, d->prefix, nPageNo);
    if (d->imageType != 7)
        return ERR_CONVERT_FAILURE;
    argv[i++] = "-tiff";
    argv[i++] = "-tiffcompression";
    argv[i++] = (char *)compressions[d->compression >= 0 && d->compression <= 6 ? d->compression : 0];
    if (d->bitCount == 1)
        argv[i++] = "-mono";
    else if (d->bitCount <= 8)
        argv[i++] = "-gray";
    argv[i++] = "-f"; argv[i++] = page;
    argv[i++] = "-l"; argv[i++] = page;
    argv[i++] = "-rx"; argv[i++] = xDpi;
    argv[i++] = "-ry"; argv[i++] = yDpi;
    argv[i++] = "-singlefile";
    i = passwords(d, argv, i);
    argv[i++] = d->file;
    argv[i++] = root;
    argv[i] = NULL;
    if (run(argv, NULL, 0) != 0)
        return ERR_CONVERT_FAILURE;
    snprintf(from, sizeof from, "%s.tif", root);
    snprintf(to, sizeof to, "%s.tiff", root);
    if (rename(from, to) != 0)
        return ERR_CONVERT_FAILURE;
    return RTN_OK;
}

int oakEnd(int nHandle)
{
    Doc *d = doc(nHandle);
    if (d == NULL)
        return ERR_INVALID_HANDLE;
    free(d->file);
    free(d->ownerPw);
    free(d->userPw);
    free(d->outDir);
    free(d->prefix);
    d->used = 0;
    return RTN_OK;
}
