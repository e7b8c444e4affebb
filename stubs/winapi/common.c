/* Stand-in for the Windows API on Linux: shared helpers (see common.h). */
#include "common.h"
#include <sys/stat.h>
#include <dirent.h>
#include <unistd.h>
#include <errno.h>

const char *state_dir(void)
{
    const char *d = getenv("LORVARA_WINAPI_DIR");
    return d && *d ? d : NULL;
}

size_t wlen(const WCHAR *w)
{
    size_t n = 0;
    while (w && w[n])
        n++;
    return n;
}

void w2u(const WCHAR *w, char *out, size_t size)
{
    size_t o = 0;
    for (; w && *w && o + 4 < size; w++) {
        uint32_t c = *w;
        if (c >= 0xD800 && c < 0xDC00 && w[1] >= 0xDC00 && w[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (w[1] - 0xDC00);
            w++;
        }
        if (c < 0x80)
            out[o++] = (char)c;
        else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | (c >> 18));
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
}

WCHAR *u2w(const char *s)
{
    size_t n = strlen(s);
    WCHAR *w = calloc(n * 2 + 1, sizeof(WCHAR));
    size_t o = 0;
    const unsigned char *p = (const unsigned char *)s;
    while (*p) {
        uint32_t c;
        if (*p < 0x80)
            c = *p++;
        else if ((*p & 0xE0) == 0xC0) {
            c = ((p[0] & 0x1F) << 6) | (p[1] & 0x3F);
            p += 2;
        } else if ((*p & 0xF0) == 0xE0) {
            c = ((p[0] & 0x0F) << 12) | ((p[1] & 0x3F) << 6) | (p[2] & 0x3F);
            p += 3;
        } else {
            c = ((p[0] & 0x07) << 18) | ((p[1] & 0x3F) << 12) | ((p[2] & 0x3F) << 6) | (p[3] & 0x3F);
            p += 4;
        }
        if (c >= 0x10000) {
            c -= 0x10000;
            w[o++] = (WCHAR)(0xD800 + (c >> 10));
            w[o++] = (WCHAR)(0xDC00 + (c & 0x3FF));
        } else
            w[o++] = (WCHAR)c;
    }
    w[o] = 0;
    return w;
}

unsigned char *read_file(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    if (!f)
        return NULL;
    /* Read to the end, since files under /proc report no size. */
    size_t cap = 4096, n = 0, r;
    unsigned char *buf = malloc(cap + 2);
    while ((r = fread(buf + n, 1, cap - n, f)) > 0) {
        n += r;
        if (n == cap) {
            cap *= 2;
            buf = realloc(buf, cap + 2);
        }
    }
    fclose(f);
    buf[n] = buf[n + 1] = 0;
    if (len)
        *len = n;
    return buf;
}

/* Writes through a temporary file and a rename, so a reader never sees half a file. */
int write_file(const char *path, const void *data, size_t len)
{
    char tmp[PATH_MAX + 16];
    snprintf(tmp, sizeof tmp, "%s.%d.tmp", path, (int)getpid());
    FILE *f = fopen(tmp, "wb");
    if (!f)
        return -1;
    size_t w = len ? fwrite(data, 1, len, f) : 0;
    if (fclose(f) != 0 || w != len || rename(tmp, path) != 0) {
        unlink(tmp);
        return -1;
    }
    return 0;
}

int mkdirs(const char *path)
{
    char tmp[PATH_MAX];
    snprintf(tmp, sizeof tmp, "%s", path);
    for (char *p = tmp + 1; *p; p++)
        if (*p == '/') {
            *p = 0;
            mkdir(tmp, 0777);
            *p = '/';
        }
    return mkdir(tmp, 0777) == 0 || errno == EEXIST ? 0 : -1;
}

int remove_tree(const char *path)
{
    DIR *d = opendir(path);
    if (!d)
        return unlink(path);
    struct dirent *e;
    while ((e = readdir(d))) {
        if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, ".."))
            continue;
        char sub[PATH_MAX];
        snprintf(sub, sizeof sub, "%s/%s", path, e->d_name);
        remove_tree(sub);
    }
    closedir(d);
    return rmdir(path);
}

void conf_get(const char *file, const char *key, const char *def, char *out, size_t size)
{
    snprintf(out, size, "%s", def);
    FILE *f = fopen(file, "r");
    if (!f)
        return;
    char line[4096];
    size_t klen = strlen(key);
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!strncmp(line, key, klen) && line[klen] == '=') {
            snprintf(out, size, "%s", line + klen + 1);
            break;
        }
    }
    fclose(f);
}

long conf_long(const char *file, const char *key, long def)
{
    char v[64];
    conf_get(file, key, "", v, sizeof v);
    return *v ? strtol(v, NULL, 0) : def;
}

void conf_set(const char *file, const char *key, const char *value)
{
    size_t len = 0;
    unsigned char *old = read_file(file, &len);
    size_t klen = strlen(key);
    char *out = malloc(len + strlen(value) + klen + 4);
    size_t o = 0;
    for (char *line = old ? strtok((char *)old, "\n") : NULL; line; line = strtok(NULL, "\n"))
        if (strncmp(line, key, klen) || line[klen] != '=')
            o += sprintf(out + o, "%s\n", line);
    o += sprintf(out + o, "%s=%s\n", key, value);
    write_file(file, out, o);
    free(out);
    free(old);
}

DWORD file_number(const char *path, DWORD def)
{
    unsigned char *s = read_file(path, NULL);
    DWORD v = s ? (DWORD)strtoul((char *)s, NULL, 10) : def;
    free(s);
    return v;
}

int file_set_number(const char *path, DWORD value)
{
    char text[16];
    snprintf(text, sizeof text, "%u", value);
    return write_file(path, text, strlen(text));
}
