/*
 * Stand-in for the kernel32/advapi32 calls that read the account running a process (OpenProcess,
 * OpenProcessToken, GetTokenInformation with TokenUser, ConvertSidToStringSidW, LocalFree,
 * CloseHandle) on a machine that is not Windows. The account is the process's real uid from
 * /proc/<pid>/status, as the "Unix user" SID S-1-22-1-<uid>, laid out as Windows lays out a SID
 * in TOKEN_USER.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define TOKEN_USER_CLASS 1
#define ERROR_INSUFFICIENT_BUFFER 122
#define HANDLE_TAG ((uintptr_t)1 << 40)

typedef struct {
    uint8_t Revision;
    uint8_t SubAuthorityCount;
    uint8_t IdentifierAuthority[6];
    uint32_t SubAuthority[2];
} UNIX_USER_SID;

typedef struct {
    void *Sid;
    uint32_t Attributes;
} TOKEN_USER;

static int uid_of(uintptr_t handle, unsigned int *uid)
{
    char path[64], line[256];
    snprintf(path, sizeof path, "/proc/%lu/status", (unsigned long)(handle & ~HANDLE_TAG));
    FILE *file = fopen(path, "r");
    int found = 0;
    while (file && !found && fgets(line, sizeof line, file))
        found = sscanf(line, "Uid: %u", uid) == 1;
    if (file)
        fclose(file);
    return found;
}

void *OpenProcess(uint32_t access, int32_t inherit, uint32_t pid)
{
    (void)access; (void)inherit;
    unsigned int uid;
    return pid && uid_of(pid, &uid) ? (void *)((uintptr_t)pid | HANDLE_TAG) : NULL;
}

int32_t CloseHandle(void *handle)
{
    return ((uintptr_t)handle & HANDLE_TAG) != 0;
}

void *LocalFree(void *memory)
{
    free(memory);
    return NULL;
}

int32_t OpenProcessToken(void *process, uint32_t access, void **token)
{
    (void)access;
    unsigned int uid;
    if (!token || !((uintptr_t)process & HANDLE_TAG) || !uid_of((uintptr_t)process, &uid))
        return 0;
    *token = process;
    return 1;
}

int32_t GetTokenInformation(void *token, int32_t information_class, void *information, uint32_t length, uint32_t *return_length)
{
    unsigned int uid;
    if (information_class != TOKEN_USER_CLASS || !return_length || !uid_of((uintptr_t)token, &uid))
        return 0;
    uint32_t needed = sizeof(TOKEN_USER) + sizeof(UNIX_USER_SID);
    *return_length = needed;
    if (!information || length < needed)
        return 0;
    TOKEN_USER *user = information;
    UNIX_USER_SID *sid = (UNIX_USER_SID *)((char *)information + sizeof(TOKEN_USER));
    memset(sid, 0, sizeof *sid);
    sid->Revision = 1;
    sid->SubAuthorityCount = 2;
    sid->IdentifierAuthority[5] = 22;
    sid->SubAuthority[0] = 1;
    sid->SubAuthority[1] = uid;
    user->Sid = sid;
    user->Attributes = 0;
    return 1;
}

int32_t ConvertSidToStringSidW(const void *sid_pointer, uint16_t **text)
{
    const UNIX_USER_SID *sid = sid_pointer;
    if (!sid || !text || sid->Revision != 1 || sid->SubAuthorityCount > 2)
        return 0;
    char ascii[96];
    uint64_t authority = 0;
    for (int i = 0; i < 6; i++)
        authority = (authority << 8) | sid->IdentifierAuthority[i];
    int n = snprintf(ascii, sizeof ascii, "S-%u-%llu", sid->Revision, (unsigned long long)authority);
    for (int i = 0; i < sid->SubAuthorityCount; i++)
        n += snprintf(ascii + n, sizeof ascii - (size_t)n, "-%u", sid->SubAuthority[i]);
    uint16_t *wide = malloc(((size_t)n + 1) * sizeof *wide);
    for (int i = 0; i <= n; i++)
        wide[i] = (uint16_t)ascii[i];
    *text = wide;
    return 1;
}
