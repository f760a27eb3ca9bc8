/*
 * Stand-in for the configuration part of httpapi.dll (HTTP.sys) on a machine that is not
 * Windows: HttpInitialize, HttpSetServiceConfiguration, HttpDeleteServiceConfiguration and
 * HttpTerminate for SSL bindings (HttpServiceConfigSSLCertInfo) and URL reservations
 * (HttpServiceConfigUrlAclInfo). It keeps what it is given in a text file, one entry a line,
 * as HTTP.sys keeps it for the whole machine: the file named by HTTPAPI_STUB_STORE, by default
 * /tmp/httpapi-store.txt.
 *   ssl <ip>:<port> <certificate hash in hex> <store name>
 *   urlacl <url> <security descriptor>
 * A second set of the same key answers ERROR_ALREADY_EXISTS, a delete of a missing key
 * ERROR_FILE_NOT_FOUND, as HTTP.sys does.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>

#define NO_ERROR 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define HTTP_INITIALIZE_CONFIG 2
#define CONFIG_SSL 1
#define CONFIG_URLACL 2

typedef struct {
    uint16_t Major;
    uint16_t Minor;
} HTTPAPI_VERSION;

typedef struct {
    unsigned char *pIpPort;
    uint32_t SslHashLength;
    unsigned char *pSslHash;
    unsigned char AppId[16];
    uint16_t *pSslCertStoreName;
} SSL_SET_HEAD;

typedef struct {
    uint16_t *pUrlPrefix;
    uint16_t *pStringSecurityDescriptor;
} URLACL_SET;

static const char *store_path(void)
{
    const char *path = getenv("HTTPAPI_STUB_STORE");
    return path && *path ? path : "/tmp/httpapi-store.txt";
}

static void narrow(const uint16_t *wide, char *text, size_t size)
{
    size_t i = 0;
    for (; wide && wide[i] && i + 1 < size; i++)
        text[i] = wide[i] < 128 && wide[i] > ' ' ? (char)wide[i] : '?';
    text[i] = 0;
}

/* The entry's key ("ssl 127.0.0.1:22001" or "urlacl <url>") and the rest of its line. */
static uint32_t describe(int id, const void *info, uint32_t length, char *key, char *value)
{
    if (id == CONFIG_SSL && info && length >= sizeof(SSL_SET_HEAD)) {
        const SSL_SET_HEAD *ssl = info;
        const unsigned char *address = ssl->pIpPort;
        if (!address)
            return ERROR_INVALID_PARAMETER;
        /* SOCKADDR_IN: family, port (network order), IPv4 address. */
        sprintf(key, "ssl %u.%u.%u.%u:%u", address[4], address[5], address[6], address[7], (address[2] << 8) | address[3]);
        char store[64];
        narrow(ssl->pSslCertStoreName, store, sizeof store);
        int n = 0;
        for (uint32_t i = 0; ssl->pSslHash && i < ssl->SslHashLength && i < 64; i++)
            n += sprintf(value + n, "%02X", ssl->pSslHash[i]);
        sprintf(value + n, " %s", *store ? store : "-");
        return NO_ERROR;
    }
    if (id == CONFIG_URLACL && info && length >= sizeof(URLACL_SET)) {
        const URLACL_SET *acl = info;
        char url[512], descriptor[512];
        narrow(acl->pUrlPrefix, url, sizeof url);
        narrow(acl->pStringSecurityDescriptor, descriptor, sizeof descriptor);
        if (!*url)
            return ERROR_INVALID_PARAMETER;
        sprintf(key, "urlacl %s", url);
        strcpy(value, *descriptor ? descriptor : "-");
        return NO_ERROR;
    }
    return ERROR_INVALID_PARAMETER;
}

/* Adds (value given) or removes (value NULL) the entry under an exclusive lock of the file. */
static uint32_t change(const char *key, const char *value)
{
    FILE *file = fopen(store_path(), "a+");
    if (!file)
        return ERROR_INVALID_PARAMETER;
    flock(fileno(file), LOCK_EX);
    rewind(file);
    char *kept = calloc(1, 1);
    size_t kept_length = 0;
    int found = 0;
    char line[1200];
    size_t key_length = strlen(key);
    while (fgets(line, sizeof line, file)) {
        if (strncmp(line, key, key_length) == 0 && line[key_length] == ' ') {
            found = 1;
            continue;
        }
        kept = realloc(kept, kept_length + strlen(line) + 1);
        strcpy(kept + kept_length, line);
        kept_length += strlen(line);
    }
    uint32_t result = NO_ERROR;
    if (value && found)
        result = ERROR_ALREADY_EXISTS;
    else if (!value && !found)
        result = ERROR_FILE_NOT_FOUND;
    else {
        FILE *out = fopen(store_path(), "w");
        if (!out)
            result = ERROR_INVALID_PARAMETER;
        else {
            fputs(kept, out);
            if (value)
                fprintf(out, "%s %s\n", key, value);
            fclose(out);
        }
    }
    free(kept);
    flock(fileno(file), LOCK_UN);
    fclose(file);
    return result;
}

uint32_t HttpInitialize(HTTPAPI_VERSION version, uint32_t flags, void *reserved)
{
    (void)reserved;
    if (version.Major < 1 || version.Major > 2 || version.Minor != 0 || !(flags & HTTP_INITIALIZE_CONFIG))
        return ERROR_INVALID_PARAMETER;
    return NO_ERROR;
}

uint32_t HttpTerminate(uint32_t flags, void *reserved)
{
    (void)reserved;
    return flags & HTTP_INITIALIZE_CONFIG ? NO_ERROR : ERROR_INVALID_PARAMETER;
}

uint32_t HttpSetServiceConfiguration(void *service, int32_t id, void *info, uint32_t length, void *overlapped)
{
    (void)service; (void)overlapped;
    char key[600], value[600];
    uint32_t result = describe(id, info, length, key, value);
    return result == NO_ERROR ? change(key, value) : result;
}

uint32_t HttpDeleteServiceConfiguration(void *service, int32_t id, void *info, uint32_t length, void *overlapped)
{
    (void)service; (void)overlapped;
    char key[600], value[600];
    uint32_t result = describe(id, info, length, key, value);
    return result == NO_ERROR ? change(key, NULL) : result;
}
