/*
 * Stand-in for the Windows HTTP Server API (httpapi.dll), which only Windows has. It holds the
 * four functions that PrefixRegistration imports and keeps the URL reservation store: one prefix
 * and its SDDL a line, in the file named by HTTPAPI_URLACL, else urlacl.txt in the working folder.
 * Built to libhttpapi.so by src/Privobex.csproj; Mono loads it for "httpapi.dll".
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define NO_ERROR 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define HTTP_INITIALIZE_CONFIG 2
#define HTTP_SERVICE_CONFIG_URLACL_INFO 2

typedef struct { uint16_t major, minor; } HTTPAPI_VERSION;
typedef struct { const uint16_t *prefix; const uint16_t *sddl; } URLACL_SET;

static const char *store_path(void)
{
    const char *path = getenv("HTTPAPI_URLACL");
    return path && *path ? path : "urlacl.txt";
}

/* The UTF-16 string s as UTF-8, in a buffer the caller frees. */
static char *narrow(const uint16_t *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(3 * n + 1), *p = out;
    for (; *s; s++) {
        if (*s < 0x80) *p++ = (char)*s;
        else if (*s < 0x800) { *p++ = (char)(0xC0 | *s >> 6); *p++ = (char)(0x80 | (*s & 0x3F)); }
        else { *p++ = (char)(0xE0 | *s >> 12); *p++ = (char)(0x80 | (*s >> 6 & 0x3F)); *p++ = (char)(0x80 | (*s & 0x3F)); }
    }
    *p = 0;
    return out;
}

/* Checks the call as the API does and gives the prefix, or NULL for an invalid parameter. */
static char *prefix_of(int configId, const URLACL_SET *set, int length)
{
    if (configId != HTTP_SERVICE_CONFIG_URLACL_INFO || !set || length < (int)sizeof(URLACL_SET) || !set->prefix)
        return NULL;
    char *prefix = narrow(set->prefix);
    size_t n = strlen(prefix);
    if ((strncasecmp(prefix, "http://", 7) && strncasecmp(prefix, "https://", 8)) || prefix[n - 1] != '/') {
        free(prefix);
        return NULL;
    }
    return prefix;
}

/* Copies the store to out (when given) without the line of prefix; tells whether it was there. */
static int copy_without(const char *prefix, FILE *out)
{
    FILE *in = fopen(store_path(), "r");
    char line[4096];
    size_t n = strlen(prefix);
    int found = 0;
    while (in && fgets(line, sizeof line, in)) {
        if (!strncasecmp(line, prefix, n) && line[n] == ' ')
            found = 1;
        else if (out)
            fputs(line, out);
    }
    if (in) fclose(in);
    return found;
}

uint32_t HttpInitialize(HTTPAPI_VERSION version, uint32_t flags, void *reserved)
{
    return flags & HTTP_INITIALIZE_CONFIG ? NO_ERROR : ERROR_INVALID_PARAMETER;
}

uint32_t HttpTerminate(uint32_t flags, void *reserved)
{
    return NO_ERROR;
}

uint32_t HttpSetServiceConfiguration(void *handle, int configId, const URLACL_SET *set, int length, void *overlapped)
{
    char *prefix = prefix_of(configId, set, length);
    if (!prefix || !set->sddl) {
        free(prefix);
        return ERROR_INVALID_PARAMETER;
    }
    uint32_t result = ERROR_ALREADY_EXISTS;
    if (!copy_without(prefix, NULL)) {
        char *sddl = narrow(set->sddl);
        FILE *store = fopen(store_path(), "a");
        result = store && fprintf(store, "%s %s\n", prefix, sddl) > 0 ? NO_ERROR : ERROR_ACCESS_DENIED;
        if (store) fclose(store);
        free(sddl);
    }
    free(prefix);
    return result;
}

uint32_t HttpDeleteServiceConfiguration(void *handle, int configId, const URLACL_SET *set, int length, void *overlapped)
{
    char *prefix = prefix_of(configId, set, length);
    if (!prefix)
        return ERROR_INVALID_PARAMETER;
    uint32_t result = ERROR_FILE_NOT_FOUND;
    if (copy_without(prefix, NULL)) {
        result = ERROR_ACCESS_DENIED;
        /* The rest of the store goes to a file beside it, which then takes its place. */
        char temp[4096];
        snprintf(temp, sizeof temp, "%s.new", store_path());
        FILE *out = fopen(temp, "w");
        if (out) {
            copy_without(prefix, out);
            fclose(out);
            if (!rename(temp, store_path()))
                result = NO_ERROR;
        }
    }
    free(prefix);
    return result;
}
