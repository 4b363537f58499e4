/* Stand-in for jbig2enc.exe, the JBIG2 encoder the worker Welsavex.OCR.Processor runs on the MRC
 * text layer (no JBIG2 encoder is served here). It writes no JBIG2 stream to standard output:
 * it names the input it was given and fails, so the worker drops the empty output (ConvertToJBIG2
 * answers false). */
#include <stdio.h>

int main(int argc, char **argv)
{
    fprintf(stderr, "jbig2enc: no JBIG2 encoder here, %s not encoded\n", argc > 1 ? argv[argc - 1] : "nothing");
    return 1;
}
