/* Stand-in for Windows iphlpapi.dll for Mono on Linux: GetExtendedTcpTable only,
 * IPv4 (AF_INET), table classes TCP_TABLE_OWNER_PID_LISTENER (3) and TCP_TABLE_OWNER_PID_ALL (5).
 * Builds a MIB_TCPTABLE_OWNER_PID (DWORD dwNumEntries, then rows of six DWORDs: state,
 * local addr, local port, remote addr, remote port, owning pid; addresses and ports in
 * network byte order, ports in the low 16 bits; states as MIB_TCP_STATE) from /proc/net/tcp,
 * and finds each socket's owner through the links in /proc/<pid>/fd/, "socket:[inode]".
 * Mono finds it as libiphlpapi.so for [DllImport("iphlpapi.dll")]. */
#include <arpa/inet.h>
#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define NO_ERROR 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NOT_ENOUGH_MEMORY 8

typedef struct { unsigned int state, localAddr, localPort, remoteAddr, remotePort, owningPid; } Row;

/* Linux TCP state (index) -> MIB_TCP_STATE */
static const unsigned int mibState[12] = { 0, 5, 3, 4, 6, 7, 11, 1, 8, 10, 2, 9 };

static int cmpRow(const void *a, const void *b)
{
    const Row *x = a, *y = b;
    unsigned long long kx = ((unsigned long long)ntohl(x->localAddr) << 16) | ntohs(x->localPort);
    unsigned long long ky = ((unsigned long long)ntohl(y->localAddr) << 16) | ntohs(y->localPort);
    if (kx == ky) {
        kx = ((unsigned long long)ntohl(x->remoteAddr) << 16) | ntohs(x->remotePort);
        ky = ((unsigned long long)ntohl(y->remoteAddr) << 16) | ntohs(y->remotePort);
    }
    return kx < ky ? -1 : kx > ky;
}

/* Sets owningPid of every row whose socket inode (kept in inodes[]) a process holds open. */
static void findOwners(Row *rows, unsigned long *inodes, int n)
{
    DIR *proc = opendir("/proc");
    struct dirent *p, *f;
    char path[600], link[64];
    if (!proc) return;
    while ((p = readdir(proc))) {
        if (!isdigit((unsigned char)p->d_name[0])) continue;
        snprintf(path, sizeof path, "/proc/%s/fd", p->d_name);
        DIR *fds = opendir(path);
        if (!fds) continue;
        while ((f = readdir(fds))) {
            unsigned long ino;
            ssize_t len;
            snprintf(path, sizeof path, "/proc/%s/fd/%s", p->d_name, f->d_name);
            if ((len = readlink(path, link, sizeof link - 1)) <= 0) continue;
            link[len] = 0;
            if (sscanf(link, "socket:[%lu]", &ino) != 1) continue;
            for (int i = 0; i < n; i++)
                if (inodes[i] == ino && !rows[i].owningPid) rows[i].owningPid = atoi(p->d_name);
        }
        closedir(fds);
    }
    closedir(proc);
}

int GetExtendedTcpTable(void *buf, int *len, int sort, int ipVer, int tableClass, int reserved)
{
    (void)reserved;
    if (!len || ipVer != AF_INET || (tableClass != 3 && tableClass != 5)) return ERROR_INVALID_PARAMETER;

    FILE *fp = fopen("/proc/net/tcp", "r");
    if (!fp) return ERROR_NOT_ENOUGH_MEMORY;
    Row *rows = NULL;
    unsigned long *inodes = NULL;
    int n = 0, cap = 0;
    char line[512];
    fgets(line, sizeof line, fp); /* header */
    while (fgets(line, sizeof line, fp)) {
        unsigned int la, lp, ra, rp, st;
        unsigned long ino;
        if (sscanf(line, "%*d: %x:%x %x:%x %x %*x:%*x %*x:%*x %*x %*d %*d %lu",
                   &la, &lp, &ra, &rp, &st, &ino) != 6) continue;
        if (tableClass == 3 && st != 10) continue; /* TCP_LISTEN */
        if (n == cap) {
            cap = cap ? cap * 2 : 64;
            rows = realloc(rows, cap * sizeof *rows);
            inodes = realloc(inodes, cap * sizeof *inodes);
        }
        /* /proc prints the address as the raw (network order) word, the port in host order */
        rows[n] = (Row){ st < 12 ? mibState[st] : 0, la, htons(lp), ra, htons(rp), 0 };
        inodes[n++] = ino;
    }
    fclose(fp);

    int need = 4 + n * (int)sizeof(Row), ret = NO_ERROR;
    if (!buf || *len < need) {
        ret = ERROR_INSUFFICIENT_BUFFER;
    } else {
        findOwners(rows, inodes, n);
        if (sort) qsort(rows, n, sizeof *rows, cmpRow);
        memcpy(buf, &n, 4);
        memcpy((char *)buf + 4, rows, n * sizeof(Row));
    }
    *len = need;
    free(rows);
    free(inodes);
    return ret;
}
