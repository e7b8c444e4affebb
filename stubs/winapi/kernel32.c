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

int hid_open(const char *path);
void hid_remember(int fd, const char *path);

/* Opens a device path of the card reader stand-in; other names fail. */
EXPORT intptr_t CreateFileW(const WCHAR *lpFileName, DWORD dwDesiredAccess, DWORD dwShareMode, void *lpSecurityAttributes,
                            DWORD dwCreationDisposition, DWORD dwFlagsAndAttributes, void *hTemplateFile)
{
    (void)dwDesiredAccess;
    (void)dwShareMode;
    (void)lpSecurityAttributes;
    (void)dwCreationDisposition;
    (void)dwFlagsAndAttributes;
    (void)hTemplateFile;
    char path[512];
    w2u(lpFileName, path, sizeof path);
    int fd = hid_open(path);
    if (fd >= 0)
        hid_remember(fd, path);
    return fd;
}

EXPORT void RtlZeroMemory(void *destination, size_t length)
{
    memset(destination, 0, length);
}

#include <sys/syscall.h>

EXPORT DWORD GetCurrentProcessId(void)
{
    return (DWORD)getpid();
}

EXPORT DWORD GetCurrentThreadId(void)
{
    return (DWORD)syscall(SYS_gettid);
}
