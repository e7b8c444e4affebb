/*
 * Stand-in for the Windows API on Linux: shared helpers of the stand-in DLLs.
 * The state lives in files under the folder that LORVARA_WINAPI_DIR names.
 */
#ifndef LORVARA_WINAPI_COMMON_H
#define LORVARA_WINAPI_COMMON_H

#include <stddef.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <limits.h>

#define EXPORT __attribute__((visibility("default")))

typedef uint16_t WCHAR;
typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;

#define TRUE 1
#define FALSE 0
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234

/* The state folder, or NULL when no setting names it. */
const char *state_dir(void);

/* UTF-16 to UTF-8 into out (size bytes); a NULL input gives "". */
void w2u(const WCHAR *w, char *out, size_t size);
/* UTF-8 to a malloc'd UTF-16 string. */
WCHAR *u2w(const char *s);
size_t wlen(const WCHAR *w);

/* Whole file into a malloc'd buffer; NULL when missing. */
unsigned char *read_file(const char *path, size_t *len);
int write_file(const char *path, const void *data, size_t len);
int mkdirs(const char *path);
int remove_tree(const char *path);

/* The value of key in a "key=value" file, or def. */
void conf_get(const char *file, const char *key, const char *def, char *out, size_t size);
long conf_long(const char *file, const char *key, long def);
/* A decimal number kept alone in a file, or def when the file is missing. */
DWORD file_number(const char *path, DWORD def);
int file_set_number(const char *path, DWORD value);
/* Rewrites the "key=value" file with key set to value. */
void conf_set(const char *file, const char *key, const char *value);

#endif
