/*
 * Stand-in for the Service Control Manager calls of advapi32.dll on Linux. Services are folders
 * under $LORVARA_WINAPI_DIR/services/<name>/ with a key=value "config" (display, type, start,
 * error, binpath, group, deps as a;b, user) and a "state". Starting a service runs nothing: it
 * starts the services it depends on and becomes running. Errors are reported through errno,
 * which .NET and Mono hand on as the last Win32 error.
 */
#include "common.h"
#include <dirent.h>
#include <errno.h>
#include <sys/stat.h>

#define SERVICE_STOPPED 1
#define SERVICE_RUNNING 4
#define SERVICE_CONTROL_STOP 1
#define SERVICE_ACCEPT_STOP 1
#define SERVICE_ACTIVE 1
#define SERVICE_INACTIVE 2
#define SERVICE_DISABLED 4
#define SERVICE_NO_CHANGE 0xFFFFFFFF
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_DEPENDENT_SERVICES_RUNNING 1051
#define ERROR_SERVICE_ALREADY_RUNNING 1056
#define ERROR_SERVICE_DISABLED 1058
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_NOT_ACTIVE 1062
#define ERROR_SERVICE_EXISTS 1073

typedef struct { int scm; char name[256]; } SC_HANDLE_T;

typedef struct {
    DWORD dwServiceType, dwCurrentState, dwControlsAccepted, dwWin32ExitCode, dwServiceSpecificExitCode, dwCheckPoint, dwWaitHint;
} SERVICE_STATUS;

typedef struct {
    DWORD dwServiceType, dwStartType, dwErrorControl;
    WCHAR *lpBinaryPathName, *lpLoadOrderGroup;
    DWORD dwTagId;
    WCHAR *lpDependencies, *lpServiceStartName, *lpDisplayName;
} QUERY_SERVICE_CONFIGW;

typedef struct { WCHAR *lpServiceName, *lpDisplayName; SERVICE_STATUS ServiceStatus; } ENUM_SERVICE_STATUSW;

static void service_dir(const char *name, char *out, size_t size)
{
    snprintf(out, size, "%s/services/%s", state_dir(), name);
}

static void service_file(const char *name, const char *file, char *out, size_t size)
{
    snprintf(out, size, "%s/services/%s/%s", state_dir(), name, file);
}

static int exists(const char *name)
{
    char dir[PATH_MAX];
    struct stat st;
    service_dir(name, dir, sizeof dir);
    return *name && !strchr(name, '/') && stat(dir, &st) == 0;
}

static void conf(const char *name, const char *key, char *out, size_t size)
{
    char file[PATH_MAX];
    service_file(name, "config", file, sizeof file);
    conf_get(file, key, "", out, size);
}

static DWORD state_of(const char *name)
{
    char file[PATH_MAX];
    service_file(name, "state", file, sizeof file);
    return file_number(file, SERVICE_STOPPED);
}

static void set_state(const char *name, DWORD state)
{
    char file[PATH_MAX];
    service_file(name, "state", file, sizeof file);
    file_set_number(file, state);
}

static void set_conf(const char *name, const char *key, const char *value)
{
    char file[PATH_MAX];
    service_file(name, "config", file, sizeof file);
    conf_set(file, key, value);
}

/* A list of strings ending with an empty one, as "a;b". */
static void multi_to_list(const WCHAR *multi, char *out, size_t size)
{
    size_t o = 0;
    out[0] = 0;
    for (const WCHAR *p = multi; p && *p; p += wlen(p) + 1) {
        char item[256];
        w2u(p, item, sizeof item);
        o += snprintf(out + o, size - o, "%s%s", o ? ";" : "", item);
    }
}

static int depends_on(const char *service, const char *dependency)
{
    char deps[4096];
    conf(service, "deps", deps, sizeof deps);
    for (char *t = strtok(deps, ";"); t; t = strtok(NULL, ";"))
        if (!strcmp(t, dependency))
            return 1;
    return 0;
}

static HANDLE handle(int scm, const char *name)
{
    SC_HANDLE_T *h = calloc(1, sizeof *h);
    h->scm = scm;
    snprintf(h->name, sizeof h->name, "%s", name);
    return h;
}

EXPORT HANDLE OpenSCManagerW(const WCHAR *lpMachineName, const WCHAR *lpDatabaseName, DWORD dwDesiredAccess)
{
    (void)lpMachineName;
    (void)lpDatabaseName;
    (void)dwDesiredAccess;
    if (!state_dir())
        return NULL;
    char dir[PATH_MAX];
    snprintf(dir, sizeof dir, "%s/services", state_dir());
    mkdirs(dir);
    return handle(1, "");
}

EXPORT HANDLE OpenServiceW(HANDLE hSCManager, const WCHAR *lpServiceName, DWORD dwDesiredAccess)
{
    (void)dwDesiredAccess;
    char name[256];
    w2u(lpServiceName, name, sizeof name);
    if (!hSCManager || !exists(name)) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return NULL;
    }
    return handle(0, name);
}

EXPORT BOOL CloseServiceHandle(HANDLE h)
{
    free(h);
    return h != NULL;
}

EXPORT HANDLE CreateServiceW(HANDLE hSCManager, const WCHAR *lpServiceName, const WCHAR *lpDisplayName, DWORD dwDesiredAccess, DWORD dwServiceType,
                             DWORD dwStartType, DWORD dwErrorControl, const WCHAR *lpBinaryPathName, const WCHAR *lpLoadOrderGroup, DWORD *lpdwTagId,
                             const WCHAR *lpDependencies, const WCHAR *lpServiceStartName, const WCHAR *lpPassword)
{
    (void)dwDesiredAccess;
    (void)lpdwTagId;
    (void)lpPassword;
    char name[256], dir[PATH_MAX], text[4096], file[PATH_MAX];
    w2u(lpServiceName, name, sizeof name);
    if (!hSCManager || !*name || strchr(name, '/')) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return NULL;
    }
    if (exists(name)) {
        errno = ERROR_SERVICE_EXISTS;
        return NULL;
    }
    service_dir(name, dir, sizeof dir);
    mkdirs(dir);
    service_file(name, "config", file, sizeof file);
    write_file(file, "", 0);
    w2u(lpDisplayName ? lpDisplayName : lpServiceName, text, sizeof text);
    set_conf(name, "display", text);
    snprintf(text, sizeof text, "%u", dwServiceType);
    set_conf(name, "type", text);
    snprintf(text, sizeof text, "%u", dwStartType);
    set_conf(name, "start", text);
    snprintf(text, sizeof text, "%u", dwErrorControl);
    set_conf(name, "error", text);
    w2u(lpBinaryPathName, text, sizeof text);
    set_conf(name, "binpath", text);
    w2u(lpLoadOrderGroup, text, sizeof text);
    set_conf(name, "group", text);
    multi_to_list(lpDependencies, text, sizeof text);
    set_conf(name, "deps", text);
    w2u(lpServiceStartName ? lpServiceStartName : (const WCHAR *)u"LocalSystem", text, sizeof text);
    set_conf(name, "user", text);
    set_state(name, SERVICE_STOPPED);
    return handle(0, name);
}

EXPORT BOOL DeleteService(HANDLE h)
{
    SC_HANDLE_T *s = h;
    if (!s || !exists(s->name)) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return FALSE;
    }
    char dir[PATH_MAX];
    service_dir(s->name, dir, sizeof dir);
    return remove_tree(dir) == 0;
}

static void fill_status(const char *name, SERVICE_STATUS *st)
{
    memset(st, 0, sizeof *st);
    char v[32];
    conf(name, "type", v, sizeof v);
    st->dwServiceType = (DWORD)strtoul(v, NULL, 0);
    st->dwCurrentState = state_of(name);
    st->dwControlsAccepted = st->dwCurrentState == SERVICE_RUNNING ? SERVICE_ACCEPT_STOP : 0;
}

EXPORT BOOL QueryServiceStatus(HANDLE h, SERVICE_STATUS *lpServiceStatus)
{
    SC_HANDLE_T *s = h;
    if (!s || !exists(s->name)) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return FALSE;
    }
    fill_status(s->name, lpServiceStatus);
    return TRUE;
}

/* Starts the services it depends on first, as the Service Control Manager does. */
static BOOL start(const char *name, int depth)
{
    if (!exists(name) || depth > 32) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return FALSE;
    }
    char v[4096];
    conf(name, "start", v, sizeof v);
    if (strtoul(v, NULL, 0) == SERVICE_DISABLED) {
        errno = ERROR_SERVICE_DISABLED;
        return FALSE;
    }
    conf(name, "deps", v, sizeof v);
    char *save;
    for (char *t = strtok_r(v, ";", &save); t; t = strtok_r(NULL, ";", &save))
        if (state_of(t) != SERVICE_RUNNING && !start(t, depth + 1))
            return FALSE;
    set_state(name, SERVICE_RUNNING);
    return TRUE;
}

EXPORT BOOL StartServiceW(HANDLE h, DWORD dwNumServiceArgs, const WCHAR **lpServiceArgVectors)
{
    (void)dwNumServiceArgs;
    (void)lpServiceArgVectors;
    SC_HANDLE_T *s = h;
    if (!s)
        return FALSE;
    if (state_of(s->name) == SERVICE_RUNNING) {
        errno = ERROR_SERVICE_ALREADY_RUNNING;
        return FALSE;
    }
    return start(s->name, 0);
}

static int list_services(char names[][256], int max)
{
    char dir[PATH_MAX];
    snprintf(dir, sizeof dir, "%s/services", state_dir());
    DIR *d = opendir(dir);
    if (!d)
        return 0;
    int n = 0;
    struct dirent *e;
    while ((e = readdir(d)) && n < max)
        if (e->d_name[0] != '.')
            snprintf(names[n++], 256, "%s", e->d_name);
    closedir(d);
    return n;
}

EXPORT BOOL ControlService(HANDLE h, DWORD dwControl, SERVICE_STATUS *lpServiceStatus)
{
    SC_HANDLE_T *s = h;
    if (!s || !exists(s->name)) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return FALSE;
    }
    if (dwControl == SERVICE_CONTROL_STOP) {
        if (state_of(s->name) != SERVICE_RUNNING) {
            errno = ERROR_SERVICE_NOT_ACTIVE;
            fill_status(s->name, lpServiceStatus);
            return FALSE;
        }
        static char names[256][256];
        int n = list_services(names, 256);
        for (int i = 0; i < n; i++)
            if (state_of(names[i]) != SERVICE_STOPPED && depends_on(names[i], s->name)) {
                errno = ERROR_DEPENDENT_SERVICES_RUNNING;
                fill_status(s->name, lpServiceStatus);
                return FALSE;
            }
        set_state(s->name, SERVICE_STOPPED);
    }
    fill_status(s->name, lpServiceStatus);
    return TRUE;
}

/* Appends a string behind the fixed part; pointers are offsets until they are made absolute. */
static size_t append(unsigned char **buf, size_t *len, const void *data, size_t n)
{
    *buf = realloc(*buf, *len + n + 8);
    size_t at = *len;
    memcpy(*buf + at, data, n);
    *len += n;
    return at;
}

static size_t append_str(unsigned char **buf, size_t *len, const char *s)
{
    WCHAR *w = u2w(s);
    size_t at = append(buf, len, w, (wlen(w) + 1) * sizeof(WCHAR));
    free(w);
    return at;
}

EXPORT BOOL QueryServiceConfigW(HANDLE h, QUERY_SERVICE_CONFIGW *lpServiceConfig, DWORD cbBufSize, DWORD *pcbBytesNeeded)
{
    SC_HANDLE_T *s = h;
    if (!s || !exists(s->name)) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return FALSE;
    }
    QUERY_SERVICE_CONFIGW c;
    memset(&c, 0, sizeof c);
    unsigned char *buf = NULL;
    size_t len = 0;
    append(&buf, &len, &c, sizeof c);
    char v[4096];
    conf(s->name, "type", v, sizeof v);
    c.dwServiceType = (DWORD)strtoul(v, NULL, 0);
    conf(s->name, "start", v, sizeof v);
    c.dwStartType = (DWORD)strtoul(v, NULL, 0);
    conf(s->name, "error", v, sizeof v);
    c.dwErrorControl = (DWORD)strtoul(v, NULL, 0);
    size_t offs[5];
    const char *keys[5] = { "binpath", "group", "deps", "user", "display" };
    for (int i = 0; i < 5; i++) {
        conf(s->name, keys[i], v, sizeof v);
        if (i == 2) {
            /* The dependencies as a list of strings ending with an empty one. */
            offs[i] = len;
            char *save;
            for (char *t = strtok_r(v, ";", &save); t; t = strtok_r(NULL, ";", &save))
                append_str(&buf, &len, t);
            WCHAR end = 0;
            append(&buf, &len, &end, sizeof end);
        } else
            offs[i] = append_str(&buf, &len, v);
    }
    *pcbBytesNeeded = (DWORD)len;
    if (!lpServiceConfig || cbBufSize < len) {
        free(buf);
        errno = ERROR_INSUFFICIENT_BUFFER;
        return FALSE;
    }
    memcpy(lpServiceConfig, buf, len);
    unsigned char *base = (unsigned char *)lpServiceConfig;
    *lpServiceConfig = c;
    lpServiceConfig->lpBinaryPathName = (WCHAR *)(base + offs[0]);
    lpServiceConfig->lpLoadOrderGroup = (WCHAR *)(base + offs[1]);
    lpServiceConfig->lpDependencies = (WCHAR *)(base + offs[2]);
    lpServiceConfig->lpServiceStartName = (WCHAR *)(base + offs[3]);
    lpServiceConfig->lpDisplayName = (WCHAR *)(base + offs[4]);
    free(buf);
    return TRUE;
}

EXPORT BOOL ChangeServiceConfigW(HANDLE h, DWORD dwServiceType, DWORD dwStartType, DWORD dwErrorControl, const WCHAR *lpBinaryPathName,
                                 const WCHAR *lpLoadOrderGroup, DWORD *lpdwTagId, const WCHAR *lpDependencies, const WCHAR *lpServiceStartName,
                                 const WCHAR *lpPassword, const WCHAR *lpDisplayName)
{
    (void)lpdwTagId;
    (void)lpPassword;
    SC_HANDLE_T *s = h;
    if (!s || !exists(s->name)) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return FALSE;
    }
    char text[4096];
    DWORD numbers[3] = { dwServiceType, dwStartType, dwErrorControl };
    const char *keys[3] = { "type", "start", "error" };
    for (int i = 0; i < 3; i++)
        if (numbers[i] != SERVICE_NO_CHANGE) {
            snprintf(text, sizeof text, "%u", numbers[i]);
            set_conf(s->name, keys[i], text);
        }
    const WCHAR *strings[4] = { lpBinaryPathName, lpLoadOrderGroup, lpServiceStartName, lpDisplayName };
    const char *skeys[4] = { "binpath", "group", "user", "display" };
    for (int i = 0; i < 4; i++)
        if (strings[i]) {
            w2u(strings[i], text, sizeof text);
            set_conf(s->name, skeys[i], text);
        }
    if (lpDependencies) {
        multi_to_list(lpDependencies, text, sizeof text);
        set_conf(s->name, "deps", text);
    }
    return TRUE;
}

EXPORT BOOL EnumDependentServicesW(HANDLE h, DWORD dwServiceState, ENUM_SERVICE_STATUSW *lpServices, DWORD cbBufSize, DWORD *pcbBytesNeeded, DWORD *lpServicesReturned)
{
    SC_HANDLE_T *s = h;
    *pcbBytesNeeded = 0;
    *lpServicesReturned = 0;
    if (!s || !exists(s->name)) {
        errno = ERROR_SERVICE_DOES_NOT_EXIST;
        return FALSE;
    }
    static char names[256][256];
    int n = list_services(names, 256), count = 0;
    int picked[256];
    for (int i = 0; i < n; i++) {
        DWORD st = state_of(names[i]);
        int active = st != SERVICE_STOPPED;
        if (depends_on(names[i], s->name) && (((dwServiceState & SERVICE_ACTIVE) && active) || ((dwServiceState & SERVICE_INACTIVE) && !active)))
            picked[count++] = i;
    }
    unsigned char *buf = NULL;
    size_t len = 0;
    ENUM_SERVICE_STATUSW e;
    memset(&e, 0, sizeof e);
    for (int i = 0; i < count; i++)
        append(&buf, &len, &e, sizeof e);
    size_t offs[512];
    for (int i = 0; i < count; i++) {
        char display[512];
        conf(names[picked[i]], "display", display, sizeof display);
        offs[i * 2] = append_str(&buf, &len, names[picked[i]]);
        offs[i * 2 + 1] = append_str(&buf, &len, display);
    }
    *pcbBytesNeeded = (DWORD)len;
    if (count && (!lpServices || cbBufSize < len)) {
        free(buf);
        errno = ERROR_MORE_DATA;
        return FALSE;
    }
    if (count)
        memcpy(lpServices, buf, len);
    for (int i = 0; i < count; i++) {
        lpServices[i].lpServiceName = (WCHAR *)((unsigned char *)lpServices + offs[i * 2]);
        lpServices[i].lpDisplayName = (WCHAR *)((unsigned char *)lpServices + offs[i * 2 + 1]);
        fill_status(names[picked[i]], &lpServices[i].ServiceStatus);
    }
    free(buf);
    *lpServicesReturned = (DWORD)count;
    return TRUE;
}
