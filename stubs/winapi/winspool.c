/*
 * Stand-in for winspool.drv (the print spooler) on Linux. Printers are folders under
 * $LORVARA_WINAPI_DIR/printers/<name>/ holding:
 *   printer.conf   key=value lines: port (several separated by commas), portmonitor,
 *                  portdescription, driver, driverdate (YYYY-MM-DD), comment, location,
 *                  attributes, color, duplex, collate, staple, copies, bins (a;b),
 *                  papers (code:name:width:height;..., tenths of a millimetre)
 *   status         the printer status (decimal)
 *   devmode.global, devmode.user   the DEVMODEs of levels 8 and 9
 *   data/<key>/<value>             printer data: 4 bytes type, then the value
 *   jobs/<id>/                     a job: info (key=value), data (its bytes), props/<name>
 * $LORVARA_WINAPI_DIR/default names the default printer.
 */
#include "common.h"
#include <dirent.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define PRINTER_ATTRIBUTE_NETWORK 0x10
#define PRINTER_ATTRIBUTE_LOCAL 0x40
#define PRINTER_ENUM_LOCAL 0x02
#define PRINTER_ENUM_CONNECTIONS 0x04
#define PRINTER_CONTROL_PAUSE 1
#define PRINTER_CONTROL_RESUME 2
#define PRINTER_CONTROL_PURGE 3
#define PRINTER_CONTROL_SET_STATUS 4
#define PRINTER_STATUS_PAUSED 1
#define DM_OUT_BUFFER 2
#define DM_IN_BUFFER 8
#define DEVMODE_SIZE 220
#define DEFAULT_KEY "PrinterDriverData"

typedef struct {
    char dir[PATH_MAX];
    char name[512];
    DWORD job;
    DWORD pages;
} PRINTER;

typedef struct {
    WCHAR dmDeviceName[32];
    uint16_t dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    DWORD dmFields;
    int16_t dmOrientation, dmPaperSize, dmPaperLength, dmPaperWidth, dmScale, dmCopies, dmDefaultSource, dmPrintQuality;
    int16_t dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    WCHAR dmFormName[32];
    uint16_t dmLogPixels;
    DWORD rest[13];
} DEVMODEW;

typedef struct { WCHAR *pDatatype; DEVMODEW *pDevMode; DWORD DesiredAccess; } PRINTER_DEFAULTSW;
typedef struct { WCHAR *pDocName, *pOutputFile, *pDatatype; } DOC_INFO_1W;
typedef struct { uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds; } SYSTEMTIME;

typedef struct {
    WCHAR *pServerName, *pPrinterName, *pShareName, *pPortName, *pDriverName, *pComment, *pLocation;
    DEVMODEW *pDevMode;
    WCHAR *pSepFile, *pPrintProcessor, *pDatatype, *pParameters;
    void *pSecurityDescriptor;
    DWORD Attributes, Priority, DefaultPriority, StartTime, UntilTime, Status, cJobs, AveragePPM;
} PRINTER_INFO_2W;
typedef struct { WCHAR *pPrinterName, *pServerName; DWORD Attributes; } PRINTER_INFO_4W;
typedef struct { DEVMODEW *pDevMode; } PRINTER_INFO_8W;
typedef struct {
    DWORD JobId;
    WCHAR *pPrinterName, *pMachineName, *pUserName, *pDocument, *pDatatype, *pStatus;
    DWORD Status, Priority, Position, TotalPages, PagesPrinted;
    SYSTEMTIME Submitted;
} JOB_INFO_1W;
typedef struct { WCHAR *pPortName, *pMonitorName, *pDescription; DWORD fPortType, Reserved; } PORT_INFO_2W;
typedef struct { DWORD dwLowDateTime, dwHighDateTime; } FILETIME;
typedef struct {
    DWORD cVersion;
    WCHAR *pName, *pEnvironment, *pDriverPath, *pDataFile, *pConfigFile, *pHelpFile, *pDependentFiles, *pMonitorName, *pDefaultDataType, *pszzPreviousNames;
    FILETIME ftDriverDate;
    uint64_t dwlDriverVersion;
    WCHAR *pszMfgName, *pszOEMUrl, *pszHardwareID, *pszProvider;
} DRIVER_INFO_6W;

typedef enum { kString = 1, kInt32, kInt64, kByte, kTime, kDevMode, kSD, kNotificationReply, kNotificationOptions, kBuffer } EPrintPropertyType;
typedef struct {
    EPrintPropertyType ePropertyType;
    union {
        uint8_t propertyByte;
        WCHAR *propertyString;
        int32_t propertyInt32;
        int64_t propertyInt64;
        struct { DWORD cbBuf; void *pBuf; } propertyBlob;
    } value;
} PrintPropertyValue;
typedef struct { WCHAR *propertyName; PrintPropertyValue propertyValue; } PrintNamedProperty;

/* ---- helpers ---- */

static int printer_path(const char *name, char *out, size_t size)
{
    const char *root = state_dir();
    if (!root || !*name || strchr(name, '/'))
        return -1;
    snprintf(out, size, "%s/printers/%s", root, name);
    struct stat st;
    return stat(out, &st) == 0 && S_ISDIR(st.st_mode) ? 0 : -1;
}

static void sub(const PRINTER *p, const char *rel, char *out, size_t size)
{
    snprintf(out, size, "%s/%s", p->dir, rel);
}

static void conf_of(const PRINTER *p, const char *key, const char *def, char *out, size_t size)
{
    char file[PATH_MAX];
    sub(p, "printer.conf", file, sizeof file);
    conf_get(file, key, def, out, size);
}

static long conf_long_of(const PRINTER *p, const char *key, long def)
{
    char file[PATH_MAX];
    sub(p, "printer.conf", file, sizeof file);
    return conf_long(file, key, def);
}

/* Builds a result: fixed part first, strings and blobs behind it. */
typedef struct { unsigned char *buf; size_t len, cap; } BUILDER;

static size_t put(BUILDER *b, const void *data, size_t len)
{
    size_t at = (b->len + 7) & ~(size_t)7;
    if (at + len > b->cap) {
        b->cap = (at + len) * 2 + 256;
        b->buf = realloc(b->buf, b->cap);
    }
    memset(b->buf + b->len, 0, at - b->len);
    if (data)
        memcpy(b->buf + at, data, len);
    else
        memset(b->buf + at, 0, len);
    b->len = at + len;
    return at;
}

static size_t put_str(BUILDER *b, const char *s)
{
    WCHAR *w = u2w(s ? s : "");
    size_t at = put(b, w, (wlen(w) + 1) * sizeof(WCHAR));
    free(w);
    return at;
}

/* Pointer fields are stored as offsets while building and made absolute on copy-out. */
#define OFF(v) ((void *)(uintptr_t)(v))

static BOOL copy_out(BUILDER *b, size_t *fixups, size_t nfix, unsigned char *dst, DWORD cb, DWORD *needed)
{
    if (needed)
        *needed = (DWORD)b->len;
    if (!dst || cb < b->len) {
        free(b->buf);
        return FALSE;
    }
    memcpy(dst, b->buf, b->len);
    for (size_t i = 0; i < nfix; i++) {
        uintptr_t *slot = (uintptr_t *)(dst + fixups[i]);
        if (*slot != (uintptr_t)-1)
            *slot = (uintptr_t)(dst + *slot);
        else
            *slot = 0;
    }
    free(b->buf);
    return TRUE;
}

static void default_devmode(const PRINTER *p, DEVMODEW *dm)
{
    memset(dm, 0, sizeof *dm);
    WCHAR *w = u2w(p->name);
    for (int i = 0; i < 31 && w[i]; i++)
        dm->dmDeviceName[i] = w[i];
    free(w);
    dm->dmSpecVersion = 0x0401;
    dm->dmSize = DEVMODE_SIZE;
    dm->dmFields = 0x1 | 0x2 | 0x100 | 0x800 | 0x1000 | 0x8000;
    dm->dmOrientation = 1;
    dm->dmPaperSize = 9;
    char papers[4096];
    conf_of(p, "papers", "", papers, sizeof papers);
    if (*papers)
        dm->dmPaperSize = (int16_t)atoi(papers);
    dm->dmCopies = 1;
    dm->dmColor = conf_long_of(p, "color", 0) ? 2 : 1;
    dm->dmDuplex = 1;
}

/* The stored DEVMODE of a level (8 global, 9 user), malloc'd; NULL when none is stored. */
static unsigned char *stored_devmode(const PRINTER *p, DWORD level, size_t *len)
{
    char file[PATH_MAX];
    sub(p, level == 9 ? "devmode.user" : "devmode.global", file, sizeof file);
    return read_file(file, len);
}

/* ---- open, close, delete ---- */

EXPORT BOOL OpenPrinterW(const WCHAR *pPrinterName, HANDLE *phPrinter, PRINTER_DEFAULTSW *pDefault)
{
    (void)pDefault;
    if (phPrinter)
        *phPrinter = NULL;
    char name[512], dir[PATH_MAX];
    w2u(pPrinterName, name, sizeof name);
    if (!pPrinterName || printer_path(name, dir, sizeof dir) != 0)
        return FALSE;
    PRINTER *p = calloc(1, sizeof *p);
    snprintf(p->dir, sizeof p->dir, "%s", dir);
    snprintf(p->name, sizeof p->name, "%s", name);
    *phPrinter = p;
    return TRUE;
}

EXPORT BOOL ClosePrinter(HANDLE h)
{
    free(h);
    return h != NULL;
}

EXPORT BOOL DeletePrinter(HANDLE h)
{
    PRINTER *p = h;
    return p && remove_tree(p->dir) == 0;
}

/* ---- printer info ---- */

static DWORD job_count(const PRINTER *p);

static void write_status(const PRINTER *p, DWORD status)
{
    char file[PATH_MAX];
    sub(p, "status", file, sizeof file);
    file_set_number(file, status);
}

static DWORD read_status(const PRINTER *p)
{
    char file[PATH_MAX];
    sub(p, "status", file, sizeof file);
    return file_number(file, 0);
}

EXPORT BOOL GetPrinterW(HANDLE h, DWORD Level, unsigned char *pPrinter, DWORD cbBuf, DWORD *pcbNeeded)
{
    PRINTER *p = h;
    if (!p)
        return FALSE;
    BUILDER b = {0};
    if (Level == 2) {
        PRINTER_INFO_2W info;
        memset(&info, 0, sizeof info);
        size_t at = put(&b, NULL, sizeof info);
        char v[4096];
        size_t fix[12];
        size_t nfix = 0;
#define FIELD(f, s) do { info.f = OFF(put_str(&b, s)); fix[nfix++] = at + offsetof(PRINTER_INFO_2W, f); } while (0)
        FIELD(pPrinterName, p->name);
        FIELD(pShareName, "");
        conf_of(p, "port", "", v, sizeof v);
        FIELD(pPortName, v);
        conf_of(p, "driver", "", v, sizeof v);
        FIELD(pDriverName, v);
        conf_of(p, "comment", "", v, sizeof v);
        FIELD(pComment, v);
        conf_of(p, "location", "", v, sizeof v);
        FIELD(pLocation, v);
        FIELD(pPrintProcessor, "winprint");
        FIELD(pDatatype, "RAW");
#undef FIELD
        info.pServerName = OFF(-1);
        fix[nfix++] = at + offsetof(PRINTER_INFO_2W, pServerName);
        size_t dlen;
        unsigned char *dm = stored_devmode(p, 8, &dlen);
        info.pDevMode = dm ? OFF(put(&b, dm, dlen)) : OFF(-1);
        free(dm);
        fix[nfix++] = at + offsetof(PRINTER_INFO_2W, pDevMode);
        info.Attributes = (DWORD)conf_long_of(p, "attributes", PRINTER_ATTRIBUTE_LOCAL);
        info.Priority = info.DefaultPriority = 1;
        info.Status = read_status(p);
        info.cJobs = job_count(p);
        memcpy(b.buf + at, &info, sizeof info);
        return copy_out(&b, fix, nfix, pPrinter, cbBuf, pcbNeeded);
    }
    if (Level == 8 || Level == 9) {
        size_t at = put(&b, NULL, sizeof(PRINTER_INFO_8W));
        size_t dlen;
        unsigned char *dm = stored_devmode(p, Level, &dlen);
        PRINTER_INFO_8W info = { dm ? OFF(put(&b, dm, dlen)) : OFF(-1) };
        free(dm);
        memcpy(b.buf + at, &info, sizeof info);
        size_t fix[] = { at };
        return copy_out(&b, fix, 1, pPrinter, cbBuf, pcbNeeded);
    }
    return FALSE;
}

EXPORT BOOL SetPrinterW(HANDLE h, DWORD Level, unsigned char *pPrinter, DWORD Command)
{
    PRINTER *p = h;
    if (!p)
        return FALSE;
    if (Level == 0) {
        char jobs[PATH_MAX];
        switch (Command) {
        case PRINTER_CONTROL_PAUSE: write_status(p, read_status(p) | PRINTER_STATUS_PAUSED); return TRUE;
        case PRINTER_CONTROL_RESUME: write_status(p, read_status(p) & ~PRINTER_STATUS_PAUSED); return TRUE;
        case PRINTER_CONTROL_PURGE: sub(p, "jobs", jobs, sizeof jobs); remove_tree(jobs); return TRUE;
        case PRINTER_CONTROL_SET_STATUS: write_status(p, (DWORD)(uintptr_t)pPrinter); return TRUE;
        default: return FALSE;
        }
    }
    if (Level == 8 || Level == 9) {
        char file[PATH_MAX];
        sub(p, Level == 9 ? "devmode.user" : "devmode.global", file, sizeof file);
        DEVMODEW *dm = ((PRINTER_INFO_8W *)pPrinter)->pDevMode;
        if (!dm)
            return unlink(file) == 0;
        return write_file(file, dm, dm->dmSize + dm->dmDriverExtra) == 0;
    }
    return FALSE;
}

EXPORT int DocumentPropertiesW(void *hWnd, HANDLE h, const WCHAR *pDeviceName, DEVMODEW *pOut, DEVMODEW *pIn, DWORD fMode)
{
    (void)hWnd;
    (void)pDeviceName;
    PRINTER *p = h;
    if (!p)
        return -1;
    size_t len;
    unsigned char *dm = stored_devmode(p, 8, &len);
    if (!dm) {
        DEVMODEW d;
        default_devmode(p, &d);
        dm = malloc(sizeof d);
        memcpy(dm, &d, sizeof d);
        len = sizeof d;
    }
    if (fMode == 0) {
        free(dm);
        return (int)len;
    }
    if ((fMode & DM_IN_BUFFER) && pIn) {
        /* The fields the input marks replace the printer's. */
        DEVMODEW *cur = (DEVMODEW *)dm;
        DWORD f = pIn->dmFields;
        if (f & 0x1) cur->dmOrientation = pIn->dmOrientation;
        if (f & 0x2) cur->dmPaperSize = pIn->dmPaperSize;
        if (f & 0x100) cur->dmCopies = pIn->dmCopies;
        if (f & 0x800) cur->dmColor = pIn->dmColor;
        if (f & 0x1000) cur->dmDuplex = pIn->dmDuplex;
        if (f & 0x8000) cur->dmCollate = pIn->dmCollate;
        cur->dmFields |= f;
    }
    if ((fMode & DM_OUT_BUFFER) && pOut)
        memcpy(pOut, dm, len);
    free(dm);
    return 1;
}

/* ---- printer data ---- */

static void data_path(const PRINTER *p, const WCHAR *key, const WCHAR *value, char *out, size_t size)
{
    char k[512], v[512];
    w2u(key, k, sizeof k);
    w2u(value, v, sizeof v);
    for (char *c = k; *c; c++)
        if (*c == '\\')
            *c = '/';
    for (char *c = v; *c; c++)
        if (*c == '/' || *c == '\\')
            *c = '_';
    snprintf(out, size, "%s/data/%s%s%s", p->dir, k, *v ? "/" : "", v);
}

EXPORT DWORD GetPrinterDataExW(HANDLE h, const WCHAR *pKeyName, const WCHAR *pValueName, DWORD *pType, unsigned char *pData, DWORD nSize, DWORD *pcbNeeded)
{
    PRINTER *p = h;
    if (!p)
        return ERROR_INVALID_HANDLE;
    char file[PATH_MAX];
    data_path(p, pKeyName, pValueName, file, sizeof file);
    size_t len;
    unsigned char *raw = read_file(file, &len);
    if (!raw || len < 4) {
        free(raw);
        return ERROR_FILE_NOT_FOUND;
    }
    if (pType)
        memcpy(pType, raw, 4);
    if (pcbNeeded)
        *pcbNeeded = (DWORD)(len - 4);
    DWORD r = ERROR_MORE_DATA;
    if (nSize >= len - 4) {
        if (len > 4)
            memcpy(pData, raw + 4, len - 4);
        r = ERROR_SUCCESS;
    }
    free(raw);
    return r;
}

EXPORT DWORD GetPrinterDataW(HANDLE h, const WCHAR *pValueName, DWORD *pType, unsigned char *pData, DWORD nSize, DWORD *pcbNeeded)
{
    WCHAR *key = u2w(DEFAULT_KEY);
    DWORD r = GetPrinterDataExW(h, key, pValueName, pType, pData, nSize, pcbNeeded);
    free(key);
    return r;
}

EXPORT DWORD SetPrinterDataExW(HANDLE h, const WCHAR *pKeyName, const WCHAR *pValueName, DWORD Type, const unsigned char *pData, DWORD cbData)
{
    PRINTER *p = h;
    if (!p)
        return ERROR_INVALID_HANDLE;
    char file[PATH_MAX];
    data_path(p, pKeyName, pValueName, file, sizeof file);
    char dir[PATH_MAX];
    snprintf(dir, sizeof dir, "%s", file);
    *strrchr(dir, '/') = 0;
    mkdirs(dir);
    unsigned char *raw = malloc(cbData + 4);
    memcpy(raw, &Type, 4);
    if (cbData)
        memcpy(raw + 4, pData, cbData);
    int r = write_file(file, raw, cbData + 4);
    free(raw);
    return r == 0 ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
}

EXPORT DWORD SetPrinterDataW(HANDLE h, const WCHAR *pValueName, DWORD Type, const unsigned char *pData, DWORD cbData)
{
    WCHAR *key = u2w(DEFAULT_KEY);
    DWORD r = SetPrinterDataExW(h, key, pValueName, Type, pData, cbData);
    free(key);
    return r;
}

EXPORT DWORD DeletePrinterDataExW(HANDLE h, const WCHAR *pKeyName, const WCHAR *pValueName)
{
    PRINTER *p = h;
    if (!p)
        return ERROR_INVALID_HANDLE;
    char file[PATH_MAX];
    data_path(p, pKeyName, pValueName, file, sizeof file);
    return unlink(file) == 0 ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
}

EXPORT DWORD DeletePrinterDataW(HANDLE h, const WCHAR *pValueName)
{
    WCHAR *key = u2w(DEFAULT_KEY);
    DWORD r = DeletePrinterDataExW(h, key, pValueName);
    free(key);
    return r;
}

/* The subkeys of a key as a list of strings ending with an empty one. */
EXPORT DWORD EnumPrinterKeyW(HANDLE h, const WCHAR *pKeyName, WCHAR *pSubkey, DWORD cbSubkey, DWORD *pcbSubkey)
{
    PRINTER *p = h;
    if (!p)
        return ERROR_INVALID_HANDLE;
    WCHAR empty = 0;
    char dir[PATH_MAX];
    data_path(p, pKeyName, &empty, dir, sizeof dir);
    DIR *d = opendir(dir);
    if (!d)
        return ERROR_FILE_NOT_FOUND;
    BUILDER b = {0};
    struct dirent *e;
    while ((e = readdir(d))) {
        char path[PATH_MAX];
        struct stat st;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        if (e->d_name[0] == '.' || stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
            continue;
        WCHAR *w = u2w(e->d_name);
        size_t n = (wlen(w) + 1) * sizeof(WCHAR);
        if (b.len + n > b.cap) {
            b.cap = (b.len + n) * 2 + 64;
            b.buf = realloc(b.buf, b.cap);
        }
        memcpy(b.buf + b.len, w, n);
        b.len += n;
        free(w);
    }
    closedir(d);
    size_t total = b.len + sizeof(WCHAR);
    *pcbSubkey = (DWORD)total;
    if (!pSubkey || cbSubkey < total) {
        free(b.buf);
        return ERROR_MORE_DATA;
    }
    if (b.len)
        memcpy(pSubkey, b.buf, b.len);
    pSubkey[b.len / sizeof(WCHAR)] = 0;
    free(b.buf);
    return ERROR_SUCCESS;
}

/* ---- printers, default, driver, capabilities, ports ---- */

static int list_printers(char names[][512], int max)
{
    const char *root = state_dir();
    if (!root)
        return 0;
    char dir[PATH_MAX];
    snprintf(dir, sizeof dir, "%s/printers", root);
    DIR *d = opendir(dir);
    if (!d)
        return 0;
    int n = 0;
    struct dirent *e;
    while ((e = readdir(d)) && n < max)
        if (e->d_name[0] != '.')
            snprintf(names[n++], 512, "%s", e->d_name);
    closedir(d);
    qsort(names, n, 512, (int (*)(const void *, const void *))strcmp);
    return n;
}

EXPORT BOOL EnumPrintersW(DWORD Flags, const WCHAR *Name, DWORD Level, unsigned char *pPrinterEnum, DWORD cbBuf, DWORD *pcbNeeded, DWORD *pcReturned)
{
    (void)Name;
    if (Level != 4)
        return FALSE;
    static char names[256][512];
    int n = list_printers(names, 256);
    PRINTER_INFO_4W infos[256];
    int count = 0;
    for (int i = 0; i < n; i++) {
        PRINTER p = {0};
        printer_path(names[i], p.dir, sizeof p.dir);
        snprintf(p.name, sizeof p.name, "%s", names[i]);
        DWORD attr = (DWORD)conf_long_of(&p, "attributes", PRINTER_ATTRIBUTE_LOCAL);
        if (((Flags & PRINTER_ENUM_LOCAL) && (attr & PRINTER_ATTRIBUTE_LOCAL)) || ((Flags & PRINTER_ENUM_CONNECTIONS) && (attr & PRINTER_ATTRIBUTE_NETWORK))) {
            infos[count].Attributes = attr;
            infos[count].pServerName = OFF(-1);
            infos[count].pPrinterName = OFF(i);
            count++;
        }
    }
    BUILDER b = {0};
    size_t at = put(&b, NULL, sizeof(PRINTER_INFO_4W) * count);
    size_t fix[512];
    for (int i = 0; i < count; i++) {
        infos[i].pPrinterName = OFF(put_str(&b, names[(uintptr_t)infos[i].pPrinterName]));
        fix[i * 2] = at + i * sizeof(PRINTER_INFO_4W) + offsetof(PRINTER_INFO_4W, pPrinterName);
        fix[i * 2 + 1] = at + i * sizeof(PRINTER_INFO_4W) + offsetof(PRINTER_INFO_4W, pServerName);
    }
    if (count)
        memcpy(b.buf + at, infos, sizeof(PRINTER_INFO_4W) * count);
    *pcReturned = 0;
    if (!copy_out(&b, fix, count * 2, pPrinterEnum, cbBuf, pcbNeeded))
        return count == 0 && pcbNeeded && *pcbNeeded == 0;
    *pcReturned = (DWORD)count;
    return TRUE;
}

EXPORT BOOL GetDefaultPrinterW(WCHAR *pszBuffer, DWORD *pcchBuffer)
{
    const char *root = state_dir();
    char file[PATH_MAX];
    snprintf(file, sizeof file, "%s/default", root ? root : "");
    unsigned char *name = root ? read_file(file, NULL) : NULL;
    if (!name) {
        *pcchBuffer = 0;
        return FALSE;
    }
    name[strcspn((char *)name, "\r\n")] = 0;
    WCHAR *w = u2w((char *)name);
    free(name);
    DWORD need = (DWORD)wlen(w) + 1;
    BOOL ok = pszBuffer && *pcchBuffer >= need;
    if (ok)
        memcpy(pszBuffer, w, need * sizeof(WCHAR));
    *pcchBuffer = need;
    free(w);
    return ok;
}

EXPORT BOOL GetPrinterDriverW(HANDLE h, const WCHAR *pEnvironment, DWORD Level, unsigned char *pDriverInfo, DWORD cbBuf, DWORD *pcbNeeded)
{
    (void)pEnvironment;
    PRINTER *p = h;
    if (!p || Level != 6)
        return FALSE;
    BUILDER b = {0};
    DRIVER_INFO_6W info;
    memset(&info, 0, sizeof info);
    size_t at = put(&b, NULL, sizeof info);
    char v[512];
    conf_of(p, "driver", "", v, sizeof v);
    info.cVersion = 3;
    info.pName = OFF(put_str(&b, v));
    info.pEnvironment = OFF(put_str(&b, "Windows x64"));
    size_t fix[14] = { at + offsetof(DRIVER_INFO_6W, pName), at + offsetof(DRIVER_INFO_6W, pEnvironment) };
    size_t nfix = 2;
    WCHAR **nulls[] = { &info.pDriverPath, &info.pDataFile, &info.pConfigFile, &info.pHelpFile, &info.pDependentFiles, &info.pMonitorName,
                        &info.pDefaultDataType, &info.pszzPreviousNames, &info.pszMfgName, &info.pszOEMUrl, &info.pszHardwareID, &info.pszProvider };
    for (size_t i = 0; i < sizeof nulls / sizeof *nulls; i++) {
        *nulls[i] = OFF(-1);
        fix[nfix++] = at + ((unsigned char *)nulls[i] - (unsigned char *)&info);
    }
    conf_of(p, "driverdate", "", v, sizeof v);
    int y = 0, m = 0, d = 0;
    if (sscanf(v, "%d-%d-%d", &y, &m, &d) == 3) {
        struct tm tm = { .tm_year = y - 1900, .tm_mon = m - 1, .tm_mday = d };
        uint64_t ft = ((uint64_t)timegm(&tm) + 11644473600ULL) * 10000000ULL;
        info.ftDriverDate.dwLowDateTime = (DWORD)ft;
        info.ftDriverDate.dwHighDateTime = (DWORD)(ft >> 32);
    }
    memcpy(b.buf + at, &info, sizeof info);
    return copy_out(&b, fix, nfix, pDriverInfo, cbBuf, pcbNeeded);
}

/* Splits a ';' list into items; returns the count. */
static int split(char *list, char **items, int max)
{
    int n = 0;
    for (char *t = strtok(list, ";"); t && n < max; t = strtok(NULL, ";"))
        items[n++] = t;
    return n;
}

EXPORT int DeviceCapabilitiesW(const WCHAR *pDevice, const WCHAR *pPort, uint16_t fwCapability, void *pOutput, const DEVMODEW *pDevMode)
{
    (void)pPort;
    (void)pDevMode;
    PRINTER p = {0};
    w2u(pDevice, p.name, sizeof p.name);
    if (printer_path(p.name, p.dir, sizeof p.dir) != 0)
        return -1;
    char list[4096];
    char *items[256];
    int n;
    switch (fwCapability) {
    case 7: return (int)conf_long_of(&p, "duplex", 0);      /* DC_DUPLEX */
    case 18: return (int)conf_long_of(&p, "copies", 1);     /* DC_COPIES */
    case 22: return (int)conf_long_of(&p, "collate", 0);    /* DC_COLLATE */
    case 30: return (int)conf_long_of(&p, "staple", 0);     /* DC_STAPLE */
    case 32: return (int)conf_long_of(&p, "color", 0);      /* DC_COLORDEVICE */
    case 12:                                               /* DC_BINNAMES */
        conf_of(&p, "bins", "", list, sizeof list);
        n = split(list, items, 256);
        for (int i = 0; pOutput && i < n; i++) {
            WCHAR *w = (WCHAR *)pOutput + i * 24, *s = u2w(items[i]);
            memset(w, 0, 24 * sizeof(WCHAR));
            memcpy(w, s, (wlen(s) < 23 ? wlen(s) : 23) * sizeof(WCHAR));
            free(s);
        }
        return n;
    case 2: case 3: case 16:                               /* DC_PAPERS, DC_PAPERSIZE, DC_PAPERNAMES */
        conf_of(&p, "papers", "", list, sizeof list);
        n = split(list, items, 256);
        for (int i = 0; pOutput && i < n; i++) {
            char name[128] = "";
            int code = 0, w = 0, hgt = 0;
            sscanf(items[i], "%d:%127[^:]:%d:%d", &code, name, &w, &hgt);
            if (fwCapability == 2)
                ((uint16_t *)pOutput)[i] = (uint16_t)code;
            else if (fwCapability == 3) {
                ((int32_t *)pOutput)[i * 2] = w;
                ((int32_t *)pOutput)[i * 2 + 1] = hgt;
            } else {
                WCHAR *o = (WCHAR *)pOutput + i * 64, *s = u2w(name);
                memset(o, 0, 64 * sizeof(WCHAR));
                memcpy(o, s, (wlen(s) < 63 ? wlen(s) : 63) * sizeof(WCHAR));
                free(s);
            }
        }
        return n;
    default:
        return -1;
    }
}

EXPORT BOOL EnumPortsW(const WCHAR *pName, DWORD Level, unsigned char *pPorts, DWORD cbBuf, DWORD *pcbNeeded, DWORD *pcReturned)
{
    (void)pName;
    if (Level != 2)
        return FALSE;
    static char names[256][512];
    static char ports[256][512], monitors[256][512], descriptions[256][512];
    int n = list_printers(names, 256), count = 0;
    for (int i = 0; i < n; i++) {
        PRINTER p = {0};
        printer_path(names[i], p.dir, sizeof p.dir);
        char port[512], *save = NULL;
        conf_of(&p, "port", "", port, sizeof port);
        /* A printer's ports are separated by commas; each is listed once. */
        for (char *one = strtok_r(port, ",", &save); one && count < 256; one = strtok_r(NULL, ",", &save)) {
            while (*one == ' ')
                one++;
            int seen = !*one;
            for (int j = 0; j < count && !seen; j++)
                seen = !strcmp(ports[j], one);
            if (seen)
                continue;
            snprintf(ports[count], 512, "%s", one);
            conf_of(&p, "portmonitor", "Local Port", monitors[count], 512);
            conf_of(&p, "portdescription", "Local Port", descriptions[count], 512);
            count++;
        }
    }
    BUILDER b = {0};
    size_t at = put(&b, NULL, sizeof(PORT_INFO_2W) * count);
    PORT_INFO_2W infos[256];
    size_t fix[768];
    for (int i = 0; i < count; i++) {
        infos[i].pPortName = OFF(put_str(&b, ports[i]));
        infos[i].pMonitorName = OFF(put_str(&b, monitors[i]));
        infos[i].pDescription = OFF(put_str(&b, descriptions[i]));
        infos[i].fPortType = 3;
        infos[i].Reserved = 0;
        size_t base = at + i * sizeof(PORT_INFO_2W);
        fix[i * 3] = base + offsetof(PORT_INFO_2W, pPortName);
        fix[i * 3 + 1] = base + offsetof(PORT_INFO_2W, pMonitorName);
        fix[i * 3 + 2] = base + offsetof(PORT_INFO_2W, pDescription);
    }
    if (count)
        memcpy(b.buf + at, infos, sizeof(PORT_INFO_2W) * count);
    *pcReturned = 0;
    if (!copy_out(&b, fix, count * 3, pPorts, cbBuf, pcbNeeded))
        return count == 0 && *pcbNeeded == 0;
    *pcReturned = (DWORD)count;
    return TRUE;
}

/* ---- jobs ---- */

static void job_dir(const PRINTER *p, DWORD id, char *out, size_t size)
{
    snprintf(out, size, "%s/jobs/%u", p->dir, id);
}

static int list_jobs(const PRINTER *p, DWORD *ids, int max)
{
    char dir[PATH_MAX];
    sub(p, "jobs", dir, sizeof dir);
    DIR *d = opendir(dir);
    if (!d)
        return 0;
    int n = 0;
    struct dirent *e;
    while ((e = readdir(d)) && n < max)
        if (e->d_name[0] != '.')
            ids[n++] = (DWORD)strtoul(e->d_name, NULL, 10);
    closedir(d);
    for (int i = 1; i < n; i++)
        for (int j = i; j > 0 && ids[j - 1] > ids[j]; j--) {
            DWORD t = ids[j];
            ids[j] = ids[j - 1];
            ids[j - 1] = t;
        }
    return n;
}

static DWORD job_count(const PRINTER *p)
{
    DWORD ids[1024];
    return (DWORD)list_jobs(p, ids, 1024);
}

static void job_info_put(const PRINTER *p, const char *key, const char *value)
{
    char file[PATH_MAX], dir[PATH_MAX];
    job_dir(p, p->job, dir, sizeof dir);
    snprintf(file, sizeof file, "%s/info", dir);
    FILE *f = fopen(file, "a");
    if (f) {
        fprintf(f, "%s=%s\n", key, value);
        fclose(f);
    }
}

static void put_prop(const PRINTER *p, const char *name, EPrintPropertyType type, const void *data, size_t len)
{
    char dir[PATH_MAX], file[PATH_MAX];
    job_dir(p, p->job, dir, sizeof dir);
    snprintf(file, sizeof file, "%s/props", dir);
    mkdirs(file);
    snprintf(file, sizeof file, "%s/props/%s", dir, name);
    unsigned char *raw = malloc(len + 4);
    uint32_t t = type;
    memcpy(raw, &t, 4);
    memcpy(raw + 4, data, len);
    write_file(file, raw, len + 4);
    free(raw);
}

EXPORT DWORD StartDocPrinterW(HANDLE h, DWORD Level, DOC_INFO_1W *pDocInfo)
{
    PRINTER *p = h;
    if (!p || Level != 1 || p->job)
        return 0;
    const char *root = state_dir();
    char counter[PATH_MAX];
    snprintf(counter, sizeof counter, "%s/nextjob", root);
    DWORD id = file_number(counter, 0) + 1;
    file_set_number(counter, id);
    p->job = id;
    p->pages = 0;
    char dir[PATH_MAX], v[1024];
    job_dir(p, id, dir, sizeof dir);
    mkdirs(dir);
    w2u(pDocInfo->pDocName, v, sizeof v);
    job_info_put(p, "document", v);
    w2u(pDocInfo->pDatatype ? pDocInfo->pDatatype : (const WCHAR *)u"RAW", v, sizeof v);
    job_info_put(p, "datatype", v);
    job_info_put(p, "user", getenv("USER") ? getenv("USER") : "");
    gethostname(v, sizeof v);
    job_info_put(p, "machine", v);
    snprintf(v, sizeof v, "%ld", (long)time(NULL));
    job_info_put(p, "submitted", v);
    char data[PATH_MAX];
    snprintf(data, sizeof data, "%s/data", dir);
    write_file(data, "", 0);
    return id;
}

EXPORT BOOL StartPagePrinter(HANDLE h)
{
    PRINTER *p = h;
    if (!p || !p->job)
        return FALSE;
    p->pages++;
    return TRUE;
}

EXPORT BOOL EndPagePrinter(HANDLE h)
{
    PRINTER *p = h;
    return p && p->job;
}

EXPORT BOOL WritePrinter(HANDLE h, const void *pBuf, DWORD cbBuf, DWORD *pcWritten)
{
    PRINTER *p = h;
    if (pcWritten)
        *pcWritten = 0;
    if (!p || !p->job)
        return FALSE;
    char dir[PATH_MAX], file[PATH_MAX];
    job_dir(p, p->job, dir, sizeof dir);
    snprintf(file, sizeof file, "%s/data", dir);
    FILE *f = fopen(file, "ab");
    if (!f)
        return FALSE;
    size_t w = fwrite(pBuf, 1, cbBuf, f);
    fclose(f);
    if (pcWritten)
        *pcWritten = (DWORD)w;
    return w == cbBuf;
}

/* Finishes the job: its facts become its named properties, and it stays queued. */
EXPORT BOOL EndDocPrinter(HANDLE h)
{
    PRINTER *p = h;
    if (!p || !p->job)
        return FALSE;
    char dir[PATH_MAX], file[PATH_MAX], v[1024];
    job_dir(p, p->job, dir, sizeof dir);
    snprintf(v, sizeof v, "%u", p->pages);
    job_info_put(p, "pages", v);
    snprintf(file, sizeof file, "%s/info", dir);
    conf_get(file, "document", "", v, sizeof v);
    WCHAR *w = u2w(v);
    put_prop(p, "Document", kString, w, (wlen(w) + 1) * sizeof(WCHAR));
    free(w);
    int32_t pages = (int32_t)p->pages;
    put_prop(p, "Pages", kInt32, &pages, 4);
    snprintf(file, sizeof file, "%s/data", dir);
    size_t len;
    unsigned char *data = read_file(file, &len);
    int64_t size = (int64_t)len;
    put_prop(p, "Size", kInt64, &size, 8);
    put_prop(p, "Header", kBuffer, data, len < 16 ? len : 16);
    uint8_t first = len ? data[0] : 0;
    put_prop(p, "FirstByte", kByte, &first, 1);
    free(data);
    p->job = 0;
    return TRUE;
}

EXPORT BOOL AbortPrinter(HANDLE h)
{
    PRINTER *p = h;
    if (!p || !p->job)
        return FALSE;
    char dir[PATH_MAX];
    job_dir(p, p->job, dir, sizeof dir);
    remove_tree(dir);
    p->job = 0;
    return TRUE;
}

EXPORT BOOL EnumJobsW(HANDLE h, DWORD FirstJob, DWORD NoJobs, DWORD Level, unsigned char *pJob, DWORD cbBuf, DWORD *pcbNeeded, DWORD *pcReturned)
{
    PRINTER *p = h;
    if (!p || Level != 1)
        return FALSE;
    DWORD ids[1024];
    int all = list_jobs(p, ids, 1024);
    int from = (int)FirstJob < all ? (int)FirstJob : all;
    int n = all - from < (long)NoJobs ? all - from : (int)NoJobs;
    BUILDER b = {0};
    size_t at = put(&b, NULL, sizeof(JOB_INFO_1W) * n);
    JOB_INFO_1W *infos = calloc(n ? n : 1, sizeof(JOB_INFO_1W));
    size_t *fix = calloc(n * 7 + 1, sizeof(size_t));
    for (int i = 0; i < n; i++) {
        char dir[PATH_MAX], file[PATH_MAX], v[1024];
        job_dir(p, ids[from + i], dir, sizeof dir);
        snprintf(file, sizeof file, "%s/info", dir);
        JOB_INFO_1W *j = &infos[i];
        j->JobId = ids[from + i];
        j->pPrinterName = OFF(put_str(&b, p->name));
        conf_get(file, "machine", "", v, sizeof v);
        j->pMachineName = OFF(put_str(&b, v));
        conf_get(file, "user", "", v, sizeof v);
        j->pUserName = OFF(put_str(&b, v));
        conf_get(file, "document", "", v, sizeof v);
        j->pDocument = OFF(put_str(&b, v));
        conf_get(file, "datatype", "", v, sizeof v);
        j->pDatatype = OFF(put_str(&b, v));
        j->pStatus = OFF(-1);
        j->Priority = 1;
        j->Position = (DWORD)(from + i + 1);
        j->TotalPages = (DWORD)conf_long(file, "pages", 0);
        j->Status = conf_long(file, "pages", -1) < 0 ? 0x8 : 0;
        time_t t = (time_t)conf_long(file, "submitted", 0);
        struct tm tm;
        gmtime_r(&t, &tm);
        j->Submitted = (SYSTEMTIME){ (uint16_t)(tm.tm_year + 1900), (uint16_t)(tm.tm_mon + 1), (uint16_t)tm.tm_wday, (uint16_t)tm.tm_mday,
                                     (uint16_t)tm.tm_hour, (uint16_t)tm.tm_min, (uint16_t)tm.tm_sec, 0 };
        size_t base = at + i * sizeof(JOB_INFO_1W);
        size_t offs[] = { offsetof(JOB_INFO_1W, pPrinterName), offsetof(JOB_INFO_1W, pMachineName), offsetof(JOB_INFO_1W, pUserName),
                          offsetof(JOB_INFO_1W, pDocument), offsetof(JOB_INFO_1W, pDatatype), offsetof(JOB_INFO_1W, pStatus) };
        for (int k = 0; k < 6; k++)
            fix[i * 6 + k] = base + offs[k];
    }
    if (n)
        memcpy(b.buf + at, infos, sizeof(JOB_INFO_1W) * n);
    free(infos);
    *pcReturned = 0;
    BOOL ok = copy_out(&b, fix, n * 6, pJob, cbBuf, pcbNeeded);
    free(fix);
    if (!ok)
        return n == 0 && *pcbNeeded == 0;
    *pcReturned = (DWORD)n;
    return TRUE;
}

/* ---- named job properties ---- */

static int load_prop(const char *file, PrintPropertyValue *v)
{
    size_t len;
    unsigned char *raw = read_file(file, &len);
    if (!raw || len < 4) {
        free(raw);
        return -1;
    }
    uint32_t t;
    memcpy(&t, raw, 4);
    memset(v, 0, sizeof *v);
    v->ePropertyType = (EPrintPropertyType)t;
    size_t n = len - 4;
    switch (t) {
    case kString:
        v->value.propertyString = malloc(n + 2);
        memcpy(v->value.propertyString, raw + 4, n);
        ((unsigned char *)v->value.propertyString)[n] = ((unsigned char *)v->value.propertyString)[n + 1] = 0;
        break;
    case kInt32: memcpy(&v->value.propertyInt32, raw + 4, 4); break;
    case kInt64: memcpy(&v->value.propertyInt64, raw + 4, 8); break;
    case kByte: v->value.propertyByte = raw[4]; break;
    default:
        v->value.propertyBlob.cbBuf = (DWORD)n;
        v->value.propertyBlob.pBuf = malloc(n ? n : 1);
        memcpy(v->value.propertyBlob.pBuf, raw + 4, n);
        break;
    }
    free(raw);
    return 0;
}

EXPORT void FreePrintPropertyValue(PrintPropertyValue *v)
{
    if (!v)
        return;
    if (v->ePropertyType == kString)
        free(v->value.propertyString);
    else if (v->ePropertyType == kBuffer)
        free(v->value.propertyBlob.pBuf);
    memset(&v->value, 0, sizeof v->value);
}

EXPORT DWORD GetJobNamedPropertyValue(HANDLE h, DWORD JobId, const WCHAR *pszName, PrintPropertyValue *pValue)
{
    PRINTER *p = h;
    if (!p)
        return ERROR_INVALID_HANDLE;
    char dir[PATH_MAX], name[256], file[PATH_MAX];
    job_dir(p, JobId, dir, sizeof dir);
    w2u(pszName, name, sizeof name);
    snprintf(file, sizeof file, "%s/props/%s", dir, name);
    return strchr(name, '/') || load_prop(file, pValue) != 0 ? ERROR_FILE_NOT_FOUND : ERROR_SUCCESS;
}

EXPORT DWORD EnumJobNamedProperties(HANDLE h, DWORD JobId, DWORD *pcProperties, PrintNamedProperty **ppProperties)
{
    PRINTER *p = h;
    *pcProperties = 0;
    *ppProperties = NULL;
    if (!p)
        return ERROR_INVALID_HANDLE;
    char dir[PATH_MAX];
    job_dir(p, JobId, dir, sizeof dir);
    strncat(dir, "/props", sizeof dir - strlen(dir) - 1);
    DIR *d = opendir(dir);
    if (!d) {
        char jd[PATH_MAX];
        struct stat st;
        job_dir(p, JobId, jd, sizeof jd);
        return stat(jd, &st) == 0 ? ERROR_SUCCESS : ERROR_FILE_NOT_FOUND;
    }
    PrintNamedProperty *list = NULL;
    DWORD n = 0;
    struct dirent *e;
    while ((e = readdir(d))) {
        if (e->d_name[0] == '.')
            continue;
        char file[PATH_MAX];
        snprintf(file, sizeof file, "%s/%s", dir, e->d_name);
        PrintPropertyValue v;
        if (load_prop(file, &v) != 0)
            continue;
        list = realloc(list, (n + 1) * sizeof *list);
        list[n].propertyName = u2w(e->d_name);
        list[n].propertyValue = v;
        n++;
    }
    closedir(d);
    *pcProperties = n;
    *ppProperties = list;
    return ERROR_SUCCESS;
}

EXPORT void FreePrintNamedPropertyArray(DWORD cProperties, PrintNamedProperty **ppProperties)
{
    if (!ppProperties || !*ppProperties)
        return;
    for (DWORD i = 0; i < cProperties; i++) {
        free((*ppProperties)[i].propertyName);
        FreePrintPropertyValue(&(*ppProperties)[i].propertyValue);
    }
    free(*ppProperties);
    *ppProperties = NULL;
}
