/* Stand-in for the Windows calls of kernel32.dll (SetErrorMode, GetVersionEx, GetShortPathName),
 * Wer.dll (WerAddExcludedApplication) and faultrep.dll (AddERExcludedApplication) that the worker
 * Welsavex.OCR.Processor makes; part of libwinapi.so, mapped by dllmap entries.
 * Plain: Linux has no error-mode dialogs, short (8.3) names or error reporting to exclude from. */
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <sys/utsname.h>

static unsigned int errorMode;

typedef struct
{
    int dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
    char szCSDVersion[128];
} OSVERSIONINFO;

/* Sets the process error mode, answering the one before. */
unsigned int SetErrorMode(unsigned int uMode)
{
    unsigned int previous = errorMode;
    errorMode = uMode;
    return previous;
}

/* The running kernel's version (major.minor.build from uname) on platform 2 (NT). */
short GetVersionEx(OSVERSIONINFO *o)
{
    struct utsname u;
    if (uname(&u) != 0)
        return 0;
    o->dwMajorVersion = o->dwMinorVersion = o->dwBuildNumber = 0;
    sscanf(u.release, "%d.%d.%d", &o->dwMajorVersion, &o->dwMinorVersion, &o->dwBuildNumber);
    o->dwPlatformId = 2;
    snprintf(o->szCSDVersion, sizeof o->szCSDVersion, "%s", u.version);
    return 1;
}

/* Linux has no short names: an existing path is its own short path. Answers the length copied,
 * the buffer size needed when it is too small, or 0 when the file is not found. */
int GetShortPathName(const char *path, char *shortPath, int shortPathLength)
{
    int n = (int)strlen(path);
    if (access(path, F_OK) != 0)
        return 0;
    if (n + 1 > shortPathLength)
        return n + 1;
    memcpy(shortPath, path, n + 1);
    return n;
}

/* No error reporting to exclude the program from: S_OK. */
int WerAddExcludedApplication(const unsigned short *name, int bAllUsers)
{
    return 0;
}

/* As above: TRUE. */
int AddERExcludedApplication(const unsigned short *name)
{
    return 1;
}
