/* Stands in for kernel32.dll (volume serial, memory, module and process handles) and advapi32.dll
 * (process tokens), for Yiddish Desktop run under Mono on Linux. Answers come from this machine:
 * statvfs of /, /proc/meminfo, and who owns a process. A process handle is its process id. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <signal.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include <unistd.h>
#include "winstub.h"

/* The serial of the volume that holds / (whatever root was asked for: there are no drives). */
BOOL GetVolumeInformationW(const WCHAR *root, WCHAR *name, int nameSize, uint32_t *serial,
                           uint32_t *maxLen, uint32_t *flags, WCHAR *fs, int fsSize)
{
    struct statvfs v;
    if (statvfs("/", &v) != 0) return 0;
    if (serial) *serial = (uint32_t)v.f_fsid;
    if (maxLen) *maxLen = (uint32_t)v.f_namemax;
    if (flags) *flags = 0;
    if (name && nameSize > 0) name[0] = 0;
    if (fs && fsSize > 0) fs[0] = 0;
    return 1;
}

typedef struct
{
    uint32_t dwLength, dwMemoryLoad;
    uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile,
        ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

static uint64_t meminfo(const char *key)
{
    char k[64];
    unsigned long long kb, found = 0;
    FILE *f = fopen("/proc/meminfo", "r");
    if (!f) return 0;
    while (fscanf(f, "%63s %llu kB", k, &kb) == 2)
        if (strcmp(k, key) == 0) found = kb;
    fclose(f);
    return found * 1024;
}

BOOL GlobalMemoryStatusEx(MEMORYSTATUSEX *m)
{
    if (m->dwLength != sizeof *m) { errno = 87; return 0; }       /* ERROR_INVALID_PARAMETER */
    m->ullTotalPhys = meminfo("MemTotal:");
    m->ullAvailPhys = meminfo("MemAvailable:");
    if (!m->ullTotalPhys) return 0;
    m->dwMemoryLoad = (uint32_t)(100 - m->ullAvailPhys * 100 / m->ullTotalPhys);
    m->ullTotalPageFile = m->ullTotalPhys + meminfo("SwapTotal:");
    m->ullAvailPageFile = m->ullAvailPhys + meminfo("SwapFree:");
    m->ullTotalVirtual = m->ullAvailVirtual = (uint64_t)1 << 47;
    m->ullAvailExtendedVirtual = 0;
    return 1;
}

/* Only the program itself (NULL) is asked for. */
HANDLE GetModuleHandleW(const WCHAR *name) { return name ? NULL : dlopen(NULL, RTLD_LAZY); }

/* The program loads only Windows DLLs (the C++ runtime); none is here, so none loads. */
HANDLE LoadLibraryW(const WCHAR *name) { errno = 126; return NULL; }

HANDLE OpenProcess(uint32_t access, BOOL inherit, uint32_t pid)
{
    if (pid == 0 || (kill((pid_t)pid, 0) != 0 && errno != EPERM)) { errno = 87; return NULL; }
    return (HANDLE)(intptr_t)pid;
}

BOOL CloseHandle(HANDLE h) { return 1; }

/* A token opens when the process runs as the same user, or this one as root; any other is the
 * "runs as administrator" case. */
BOOL OpenProcessToken(HANDLE process, uint32_t access, HANDLE *token)
{
    char path[32];
    struct stat st;
    snprintf(path, sizeof path, "/proc/%d", (int)(intptr_t)process);
    if (stat(path, &st) != 0 || (st.st_uid != geteuid() && geteuid() != 0)) { errno = 5; return 0; }   /* ERROR_ACCESS_DENIED */
    *token = process;
    return 1;
}
