/*
 * Stand-in for a USB HID card reader (vendor 1DA6) behind SetupAPI, hid.dll and CreateFileW
 * on Linux. A reader is a file $LORVARA_WINAPI_DIR/hid/<id>.conf with key=value lines: vid,
 * pid (0001 normal, 0000 bootloader), present (1), manufacturer, product, serial, card (the card
 * number it reads), configname, configcrc. CreateFileW gives one end of a packet socket pair;
 * a thread answers on the other end one 65-byte report at a time: the framed reader commands
 * (magic, length, command, data, CRC-16) in normal mode, the programming reports in bootloader
 * mode. Reading indexed strings 7 then 9 switches to the bootloader; RESET switches back with
 * the name and CRC-32 of the configuration programmed. Every command is logged to <id>.log.
 */
#include "common.h"
#include <dirent.h>
#include <pthread.h>
#include <sys/socket.h>
#include <unistd.h>
#include <ctype.h>

#define REPORT 65
#define DIGCF_PRESENT 0x02
#define HIDP_STATUS_SUCCESS 0x00110000
#define MAGIC 0xFFFFA55Au
#define BYTES_PER_PACKET 56

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
static const GUID HID_GUID = { 0x4d1e55b2, 0xf16f, 0x11cf, { 0x88, 0xcb, 0x00, 0x11, 0x11, 0x00, 0x00, 0x30 } };

typedef struct { DWORD cbSize; GUID InterfaceClassGuid; DWORD Flags; uintptr_t Reserved; } SP_DEVICE_INTERFACE_DATA;
typedef struct { char paths[64][256]; int count; } DEVINFO;
typedef struct {
    uint16_t Usage, UsagePage, InputReportByteLength, OutputReportByteLength, FeatureReportByteLength, Reserved[17];
    uint16_t NumberLinkCollectionNodes, NumberInputButtonCaps, NumberInputValueCaps, NumberInputDataIndices, NumberOutputButtonCaps,
        NumberOutputValueCaps, NumberOutputDataIndices, NumberFeatureButtonCaps, NumberFeatureValueCaps, NumberFeatureDataIndices;
} HIDP_CAPS;

/* ---- the reader's files ---- */

static void reader_file(const char *id, const char *ext, char *out, size_t size)
{
    snprintf(out, size, "%s/hid/%s.%s", state_dir(), id, ext);
}

static void reader_get(const char *id, const char *key, const char *def, char *out, size_t size)
{
    char file[PATH_MAX];
    reader_file(id, "conf", file, sizeof file);
    conf_get(file, key, def, out, size);
}

static void reader_set(const char *id, const char *key, const char *value)
{
    char file[PATH_MAX];
    reader_file(id, "conf", file, sizeof file);
    conf_set(file, key, value);
}

static void reader_log(const char *id, const char *line)
{
    char file[PATH_MAX];
    reader_file(id, "log", file, sizeof file);
    FILE *f = fopen(file, "a");
    if (f) {
        fprintf(f, "%s\n", line);
        fclose(f);
    }
}

static void device_path(const char *id, char *out, size_t size)
{
    char vid[16], pid[16];
    reader_get(id, "vid", "1DA6", vid, sizeof vid);
    reader_get(id, "pid", "0001", pid, sizeof pid);
    snprintf(out, size, "\\\\?\\hid#vid_%s&pid_%s#", vid, pid);
    for (char *c = out; *c; c++)
        *c = (char)tolower((unsigned char)*c);
    /* The reader id keeps its case: it names the reader's files. */
    size_t len = strlen(out);
    snprintf(out + len, size - len, "%s#{4d1e55b2-f16f-11cf-88cb-001111000030}", id);
}

/* The reader id of a device path that names it as it is now; -1 otherwise. */
static int path_id(const char *path, char *id, size_t size)
{
    const char *a = strchr(path, '#'), *b = a ? strchr(a + 1, '#') : NULL, *c = b ? strchr(b + 1, '#') : NULL;
    if (!c || (size_t)(c - b - 1) >= size)
        return -1;
    memcpy(id, b + 1, c - b - 1);
    id[c - b - 1] = 0;
    char now[512], present[8];
    reader_get(id, "present", "1", present, sizeof present);
    device_path(id, now, sizeof now);
    return strcasecmp(now, path) == 0 && atoi(present) ? 0 : -1;
}

/* ---- SetupAPI ---- */

EXPORT void HidD_GetHidGuid(GUID *guid)
{
    *guid = HID_GUID;
}

EXPORT void *SetupDiGetClassDevsW(const GUID *classGuid, const WCHAR *enumerator, void *hwndParent, DWORD flags)
{
    (void)classGuid;
    (void)hwndParent;
    DEVINFO *info = calloc(1, sizeof *info);
    char prefix[256] = "";
    w2u(enumerator, prefix, sizeof prefix);
    char dir[PATH_MAX];
    snprintf(dir, sizeof dir, "%s/hid", state_dir() ? state_dir() : "/nonexistent");
    DIR *d = opendir(dir);
    struct dirent *e;
    while (d && (e = readdir(d)) && info->count < 64) {
        char *dot = strrchr(e->d_name, '.');
        if (!dot || strcmp(dot, ".conf"))
            continue;
        char id[128], vid[16], pid[16], present[8], instance[512];
        snprintf(id, sizeof id, "%.*s", (int)(dot - e->d_name), e->d_name);
        reader_get(id, "vid", "1DA6", vid, sizeof vid);
        reader_get(id, "pid", "0001", pid, sizeof pid);
        reader_get(id, "present", "1", present, sizeof present);
        snprintf(instance, sizeof instance, "HID\\VID_%s&PID_%s\\%s", vid, pid, id);
        if (strncasecmp(instance, prefix, strlen(prefix)) || ((flags & DIGCF_PRESENT) && !atoi(present)))
            continue;
        device_path(id, info->paths[info->count++], 256);
    }
    if (d)
        closedir(d);
    return info;
}

EXPORT BOOL SetupDiEnumDeviceInterfaces(void *set, void *deviceInfoData, const GUID *guid, DWORD index, SP_DEVICE_INTERFACE_DATA *data)
{
    (void)deviceInfoData;
    DEVINFO *info = set;
    if (!info || index >= (DWORD)info->count)
        return FALSE;
    data->InterfaceClassGuid = *guid;
    data->Flags = 1;
    data->Reserved = index;
    return TRUE;
}

EXPORT BOOL SetupDiGetDeviceInterfaceDetailW(void *set, SP_DEVICE_INTERFACE_DATA *data, unsigned char *detail, DWORD size, DWORD *required, void *deviceInfoData)
{
    (void)deviceInfoData;
    DEVINFO *info = set;
    if (!info || data->Reserved >= (uintptr_t)info->count)
        return FALSE;
    WCHAR *w = u2w(info->paths[data->Reserved]);
    DWORD need = 4 + (DWORD)(wlen(w) + 1) * sizeof(WCHAR);
    if (required)
        *required = need;
    BOOL ok = detail && size >= need;
    if (ok)
        memcpy(detail + 4, w, need - 4);
    free(w);
    return ok;
}

EXPORT BOOL SetupDiDestroyDeviceInfoList(void *set)
{
    free(set);
    return TRUE;
}

/* ---- the device behind the handle ---- */

typedef struct { char id[128]; int fd; } SESSION;

static uint16_t crc16(const unsigned char *p, size_t n)
{
    uint16_t crc = 0xFFFF;
    for (size_t i = 0; i < n; i++) {
        crc ^= p[i];
        for (int b = 0; b < 8; b++)
            crc = (crc & 1) ? (uint16_t)((crc >> 1) ^ 0x8408) : (uint16_t)(crc >> 1);
    }
    return crc;
}

static uint32_t crc32(const unsigned char *p, size_t n)
{
    uint32_t crc = 0xFFFFFFFF;
    for (size_t i = 0; i < n; i++) {
        crc ^= p[i];
        for (int b = 0; b < 8; b++)
            crc = (crc & 1) ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
    }
    return ~crc;
}

static void send_frame(int fd, unsigned char cmd, const unsigned char *data, size_t len)
{
    unsigned char frame[512];
    size_t n = 0;
    frame[n++] = 0xFF; frame[n++] = 0xFF; frame[n++] = 0xA5; frame[n++] = 0x5A;
    frame[n++] = (unsigned char)(len + 1);
    frame[n++] = cmd;
    memcpy(frame + n, data, len);
    n += len;
    uint16_t crc = crc16(frame, n);
    frame[n++] = (unsigned char)(crc >> 8);
    frame[n++] = (unsigned char)crc;
    for (size_t i = 0; i < n;) {
        unsigned char report[REPORT] = {0};
        size_t chunk = n - i < REPORT - 3 ? n - i : REPORT - 3;
        report[1] = (unsigned char)chunk;
        report[2] = i + chunk >= n;
        memcpy(report + 3, frame + i, chunk);
        if (write(fd, report, REPORT) != REPORT)
            return;
        i += chunk;
    }
}

static void handle_frame(SESSION *s, const unsigned char *f, size_t n)
{
    char line[256];
    if (n < 8 || ((uint32_t)f[0] << 24 | f[1] << 16 | f[2] << 8 | f[3]) != MAGIC || (size_t)f[4] + 7 != n
        || crc16(f, n - 2) != (uint16_t)(f[n - 2] << 8 | f[n - 1])) {
        reader_log(s->id, "bad frame");
        return;
    }
    unsigned char cmd = f[5];
    const unsigned char *data = f + 6;
    size_t len = f[4] - 1;
    int o = snprintf(line, sizeof line, "cmd %02X", cmd);
    for (size_t i = 0; i < len && o < (int)sizeof line - 4; i++)
        o += snprintf(line + o, sizeof line - o, " %02X", data[i]);
    reader_log(s->id, line);
    if (cmd == 0x0A) {
        char card[256];
        reader_get(s->id, "card", "", card, sizeof card);
        send_frame(s->fd, cmd, (unsigned char *)card, strlen(card));
    } else if (cmd >= 0x01 && cmd <= 0x04)
        send_frame(s->fd, cmd, NULL, 0);
}

/* The configuration programmed in bootloader mode, in address order. */
typedef struct { uint32_t address; unsigned char data[REPORT]; int len; } RECORD;

static int by_address(const void *a, const void *b)
{
    uint32_t x = ((const RECORD *)a)->address, y = ((const RECORD *)b)->address;
    return x < y ? -1 : x > y;
}

static void *serve(void *arg)
{
    SESSION *s = arg;
    unsigned char report[REPORT], frame[4096];
    size_t flen = 0;
    RECORD *records = NULL;
    int nrec = 0;
    ssize_t r;
    while ((r = read(s->fd, report, REPORT)) > 0) {
        char pid[16];
        reader_get(s->id, "pid", "0001", pid, sizeof pid);
        if (strcmp(pid, "0000") != 0) {
            size_t len = report[1] <= REPORT - 3 ? report[1] : REPORT - 3;
            if (flen + len <= sizeof frame) {
                memcpy(frame + flen, report + 3, len);
                flen += len;
            }
            if (report[2]) {
                handle_frame(s, frame, flen);
                flen = 0;
            }
            continue;
        }
        switch (report[1]) {
        case 0x02: { /* QUERY_DEVICE */
            unsigned char q[REPORT] = { 0, 0x02, BYTES_PER_PACKET, 0x02, 1, 0, 0, 0, 0, 0, 0, 1, 0, 0xFF };
            reader_log(s->id, "boot query");
            if (write(s->fd, q, REPORT) != REPORT)
                goto done;
            break;
        }
        case 0x05: { /* PROGRAM_DEVICE: address, count, data at the end of the report */
            int count = report[6] <= REPORT - 7 ? report[6] : REPORT - 7;
            records = realloc(records, (nrec + 1) * sizeof(RECORD));
            records[nrec].address = (uint32_t)report[2] | report[3] << 8 | report[4] << 16 | (uint32_t)report[5] << 24;
            records[nrec].len = count;
            memcpy(records[nrec].data, report + REPORT - count, count);
            nrec++;
            break;
        }
        case 0x06: { /* PROGRAM_COMPLETE: the name is the first text, the CRC covers all data */
            qsort(records, nrec, sizeof(RECORD), by_address);
            size_t total = 0;
            for (int i = 0; i < nrec; i++)
                total += records[i].len;
            unsigned char *all = malloc(total + 1);
            size_t o = 0;
            for (int i = 0; i < nrec; i++) {
                memcpy(all + o, records[i].data, records[i].len);
                o += records[i].len;
            }
            char name[128] = "", crc[16];
            size_t k = 0;
            while (k < total && k < sizeof name - 1 && isprint(all[k])) {
                name[k] = (char)all[k];
                k++;
            }
            name[k] = 0;
            snprintf(crc, sizeof crc, "%08X", crc32(all, total));
            reader_set(s->id, "pendingname", name);
            reader_set(s->id, "pendingcrc", crc);
            reader_log(s->id, "boot complete");
            free(all);
            nrec = 0;
            break;
        }
        case 0x08: { /* RESET: back as a normal reader with what was programmed */
            char name[128], crc[16];
            reader_get(s->id, "pendingname", "", name, sizeof name);
            reader_get(s->id, "pendingcrc", "", crc, sizeof crc);
            if (*crc) {
                reader_set(s->id, "configname", name);
                reader_set(s->id, "configcrc", crc);
            }
            reader_set(s->id, "pid", "0001");
            reader_log(s->id, "boot reset");
            goto done;
        }
        }
    }
done:
    free(records);
    shutdown(s->fd, SHUT_RDWR);
    close(s->fd);
    free(s);
    return NULL;
}

/* CreateFileW of a reader's device path: one end of a socket pair that the device serves. */
int hid_open(const char *path)
{
    char id[128];
    if (!state_dir() || path_id(path, id, sizeof id) != 0)
        return -1;
    int fds[2];
    if (socketpair(AF_UNIX, SOCK_SEQPACKET, 0, fds) != 0)
        return -1;
    SESSION *s = calloc(1, sizeof *s);
    snprintf(s->id, sizeof s->id, "%s", id);
    s->fd = fds[1];
    pthread_t t;
    pthread_create(&t, NULL, serve, s);
    pthread_detach(t);
    return fds[0];
}

/* ---- hid.dll on an open handle ---- */

/* The reader id behind a handle, from the socket's peer credentials is not possible, so each
 * open handle is remembered with its reader. */
static struct { int fd; char id[128]; int last; } opened[64];

void hid_remember(int fd, const char *path)
{
    char id[128];
    if (path_id(path, id, sizeof id) != 0)
        return;
    for (int i = 0; i < 64; i++)
        if (opened[i].fd == 0 || opened[i].fd == fd) {
            opened[i].fd = fd;
            snprintf(opened[i].id, sizeof opened[i].id, "%s", id);
            opened[i].last = 0;
            return;
        }
}

static int slot(intptr_t handle)
{
    for (int i = 0; i < 64; i++)
        if (opened[i].fd == (int)handle && opened[i].fd)
            return i;
    return -1;
}

EXPORT BOOL HidD_GetPreparsedData(intptr_t handle, void **preparsed)
{
    if (slot(handle) < 0)
        return FALSE;
    HIDP_CAPS *caps = calloc(1, sizeof *caps);
    caps->UsagePage = 0xFF00;
    caps->Usage = 1;
    caps->InputReportByteLength = REPORT;
    caps->OutputReportByteLength = REPORT;
    *preparsed = caps;
    return TRUE;
}

EXPORT int HidP_GetCaps(void *preparsed, HIDP_CAPS *caps)
{
    if (!preparsed)
        return 0;
    *caps = *(HIDP_CAPS *)preparsed;
    return HIDP_STATUS_SUCCESS;
}

EXPORT BOOL HidD_FreePreparsedData(void *preparsed)
{
    free(preparsed);
    return TRUE;
}

static BOOL put_string(const char *value, WCHAR *buffer, DWORD length)
{
    WCHAR *w = u2w(value);
    size_t n = (wlen(w) + 1) * sizeof(WCHAR);
    BOOL ok = n <= length;
    if (ok)
        memcpy(buffer, w, n);
    free(w);
    return ok;
}

EXPORT BOOL HidD_GetManufacturerString(intptr_t handle, WCHAR *buffer, DWORD length)
{
    int i = slot(handle);
    char v[128];
    if (i < 0)
        return FALSE;
    reader_get(opened[i].id, "manufacturer", "Lorvara", v, sizeof v);
    return put_string(v, buffer, length);
}

EXPORT BOOL HidD_GetProductString(intptr_t handle, WCHAR *buffer, DWORD length)
{
    int i = slot(handle);
    char v[128], pid[16];
    if (i < 0)
        return FALSE;
    reader_get(opened[i].id, "pid", "0001", pid, sizeof pid);
    reader_get(opened[i].id, "product", strcmp(pid, "0000") ? "Card Reader" : "Card Reader Bootloader", v, sizeof v);
    return put_string(v, buffer, length);
}

/* Strings 4 serial, 6 configuration CRC, 7 configuration name; 9 right after 7 is the knock
 * that sends the reader to its bootloader. */
EXPORT BOOL HidD_GetIndexedString(intptr_t handle, DWORD index, WCHAR *buffer, DWORD length)
{
    int i = slot(handle);
    char v[128];
    if (i < 0)
        return FALSE;
    const char *id = opened[i].id;
    int knock = index == 9 && opened[i].last == 7;
    opened[i].last = (int)index;
    switch (index) {
    case 4: reader_get(id, "serial", "0000000001", v, sizeof v); break;
    case 6: reader_get(id, "configcrc", "", v, sizeof v); break;
    case 7: reader_get(id, "configname", "", v, sizeof v); break;
    case 9:
        if (!knock)
            return FALSE;
        snprintf(v, sizeof v, "BOOT");
        reader_set(id, "pid", "0000");
        reader_log(id, "bootloader");
        shutdown((int)handle, SHUT_RDWR);
        break;
    default:
        return FALSE;
    }
    return put_string(v, buffer, length);
}
