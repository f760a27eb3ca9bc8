/*
 * Stand-in for iphlpapi.dll's GetExtendedTcpTable on a machine that is not Windows: the IPv4
 * TCP table with owning process ids (TCP_TABLE_OWNER_PID_ALL), computed from /proc/net/tcp and
 * the owners of the sockets' inodes under /proc/<pid>/fd, in the Windows MIB_TCPTABLE_OWNER_PID
 * layout: addresses as /proc gives them (network order), ports in network byte order.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <unistd.h>

#define NO_ERROR 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define AF_INET_WINDOWS 2
#define TCP_TABLE_OWNER_PID_ALL 5

typedef struct {
    uint32_t dwState, dwLocalAddr, dwLocalPort, dwRemoteAddr, dwRemotePort, dwOwningPid;
} MIB_TCPROW_OWNER_PID;

/* Linux TCP states (index) to MIB_TCP_STATE. */
static const uint32_t STATES[] = { 0, 5, 3, 4, 6, 7, 11, 1, 8, 10, 2, 9 };

static uint32_t owner_of(unsigned long inode)
{
    char link[64], target[64];
    snprintf(target, sizeof target, "socket:[%lu]", inode);
    DIR *proc = inode ? opendir("/proc") : NULL;
    if (!proc)
        return 0;
    struct dirent *entry;
    uint32_t pid = 0;
    while (!pid && (entry = readdir(proc))) {
        char *end;
        long candidate = strtol(entry->d_name, &end, 10);
        if (*end || candidate <= 0)
            continue;
        char fds[64];
        snprintf(fds, sizeof fds, "/proc/%ld/fd", candidate);
        DIR *dir = opendir(fds);
        if (!dir)
            continue;
        struct dirent *fd;
        while ((fd = readdir(dir))) {
            char path[320];
            snprintf(path, sizeof path, "%s/%s", fds, fd->d_name);
            ssize_t n = readlink(path, link, sizeof link - 1);
            if (n > 0) {
                link[n] = 0;
                if (strcmp(link, target) == 0) {
                    pid = (uint32_t)candidate;
                    break;
                }
            }
        }
        closedir(dir);
    }
    closedir(proc);
    return pid;
}

uint32_t GetExtendedTcpTable(void *table, uint32_t *size, int32_t order, uint32_t af, int32_t table_class, uint32_t reserved)
{
    (void)order; (void)reserved;
    if (!size || af != AF_INET_WINDOWS || table_class != TCP_TABLE_OWNER_PID_ALL)
        return ERROR_INVALID_PARAMETER;
    FILE *file = fopen("/proc/net/tcp", "r");
    if (!file)
        return ERROR_INVALID_PARAMETER;
    MIB_TCPROW_OWNER_PID *rows = NULL;
    uint32_t count = 0, capacity = 0;
    char line[512];
    fgets(line, sizeof line, file); /* header */
    while (fgets(line, sizeof line, file)) {
        unsigned int local_addr, local_port, remote_addr, remote_port, state;
        unsigned long inode;
        if (sscanf(line, " %*d: %x:%x %x:%x %x %*x:%*x %*x:%*x %*x %*u %*d %lu",
                   &local_addr, &local_port, &remote_addr, &remote_port, &state, &inode) != 6)
            continue;
        if (count == capacity) {
            capacity = capacity ? capacity * 2 : 64;
            rows = realloc(rows, capacity * sizeof *rows);
        }
        MIB_TCPROW_OWNER_PID *row = &rows[count++];
        row->dwState = state < sizeof STATES / sizeof STATES[0] ? STATES[state] : 0;
        row->dwLocalAddr = local_addr;
        row->dwLocalPort = ((local_port & 0xFF) << 8) | ((local_port >> 8) & 0xFF);
        row->dwRemoteAddr = remote_addr;
        row->dwRemotePort = ((remote_port & 0xFF) << 8) | ((remote_port >> 8) & 0xFF);
        row->dwOwningPid = owner_of(inode);
    }
    fclose(file);
    uint32_t needed = (uint32_t)(sizeof(uint32_t) + count * sizeof(MIB_TCPROW_OWNER_PID));
    uint32_t result = NO_ERROR;
    if (!table || *size < needed)
        result = ERROR_INSUFFICIENT_BUFFER;
    else {
        memcpy(table, &count, sizeof count);
        memcpy((char *)table + sizeof count, rows, count * sizeof *rows);
    }
    *size = needed;
    free(rows);
    return result;
}
