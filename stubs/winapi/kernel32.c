/*
 * Stand-in for kernel32.dll on Linux: the calls the project makes, each doing the real work on
 * this machine.
 */
#include "common.h"

/* The process's real command line from /proc, arguments with blanks in quotes. */
EXPORT WCHAR *GetCommandLineW(void)
{
    static WCHAR *line;
    if (line)
        return line;
    size_t len;
    unsigned char *raw = read_file("/proc/self/cmdline", &len);
    char *text = calloc(len * 3 + 3, 1);
    size_t o = 0;
    for (size_t i = 0; raw && i < len;) {
        const char *arg = (const char *)raw + i;
        size_t n = strlen(arg);
        int quote = n == 0 || strpbrk(arg, " \t") != NULL;
        if (o)
            text[o++] = ' ';
        if (quote)
            text[o++] = '"';
        memcpy(text + o, arg, n);
        o += n;
        if (quote)
            text[o++] = '"';
        i += n + 1;
    }
    line = u2w(text);
    free(text);
    free(raw);
    return line;
}

#include <time.h>
#include <unistd.h>

/* Milliseconds since an arbitrary start, wrapping like the Windows tick count. */
EXPORT DWORD GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (DWORD)((uint64_t)ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}

EXPORT void Sleep(DWORD dwMilliseconds)
{
    usleep((useconds_t)dwMilliseconds * 1000);
}
