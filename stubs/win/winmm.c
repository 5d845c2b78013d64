/* Stands in for winmm.dll's waveIn (the microphone), for Yiddish Desktop run under Mono on Linux.
 *   YD_MIC_DEVICES  the capture devices' names, separated by ';' (none named, no microphone); or
 *                   the path of a file of them, a name a line, read again on every call and
 *                   watched, so that writing it plugs and unplugs (WM_DEVICECHANGE, see user32.c)
 *   YD_MIC_WAV      a 16 kHz mono 16-bit WAV that every device hears, in real time from
 *                   waveInStart; before it is named and after it ends, the room is silent
 * Only CALLBACK_FUNCTION is served: WIM_OPEN and WIM_CLOSE from the caller's thread, WIM_DATA
 * from the device's own thread. */
#define _GNU_SOURCE
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include "winstub.h"

typedef struct { uint16_t wFormatTag, nChannels; uint32_t nSamplesPerSec, nAvgBytesPerSec; uint16_t nBlockAlign, wBitsPerSample, cbSize; } WAVEFORMATEX;
typedef struct wavehdr { char *lpData; uint32_t dwBufferLength, dwBytesRecorded; uintptr_t dwUser; uint32_t dwFlags, dwLoops; struct wavehdr *lpNext; uintptr_t reserved; } WAVEHDR;
typedef struct { uint16_t wMid, wPid; uint32_t vDriverVersion; WCHAR szPname[32]; uint32_t dwFormats; uint16_t wChannels, wReserved1; } WAVEINCAPSW;
typedef void (*WAVEINPROC)(HANDLE, uint32_t, uintptr_t, uintptr_t, uintptr_t);

#define WAVE_MAPPER 0xFFFFFFFFu
#define CALLBACK_FUNCTION 0x30000u
#define WIM_OPEN 0x3BE
#define WIM_CLOSE 0x3BF
#define WIM_DATA 0x3C0
#define WHDR_DONE 1
#define WHDR_PREPARED 2
#define WHDR_INQUEUE 0x10
#define MMSYSERR_BADDEVICEID 2
#define MMSYSERR_INVALHANDLE 5
#define MMSYSERR_INVALFLAG 10
#define MMSYSERR_INVALPARAM 11
#define WAVERR_BADFORMAT 32
#define WAVERR_STILLPLAYING 33
#define WAVERR_UNPREPARED 34
#define BYTES_PER_SEC 32000

typedef struct
{
    WAVEINPROC cb;
    uintptr_t inst;
    char *wav;                             /* the samples of YD_MIC_WAV */
    size_t wavLen, made;                   /* bytes heard so far since waveInStart */
    struct timespec from;
    int started, closing;
    WAVEHDR *queue, *done;
    pthread_t thread;
    pthread_mutex_t gate;
    pthread_cond_t wake;
} Device;

#define LISTED 4096                        /* room for what a devices file says */

/* What YD_MIC_DEVICES names now, and what stands between the names: the value itself with ';',
 * or, when the value is a path, the file's text with a name a line. The file is read on every
 * call, so writing it plugs and unplugs at once (no file, no microphone). */
static const char *listed(char buf[LISTED], const char **sep)
{
    const char *s = getenv("YD_MIC_DEVICES");
    FILE *f;
    *sep = ";";
    if (!s || *s != '/') return s;
    *sep = "\n";
    buf[0] = 0;
    if ((f = fopen(s, "r"))) { buf[fread(buf, 1, LISTED - 1, f)] = 0; fclose(f); }
    return buf;
}

/* The name of device `id`, or NULL; the count when id is -1. The name may lie in buf. */
static const char *device(int id, int *count, size_t *len, char buf[LISTED])
{
    const char *sep, *s = listed(buf, &sep);
    int n = 0;
    while (s && *s)
    {
        size_t l = strcspn(s, sep);
        if (l && n++ == id) { *len = l; return s; }
        s += l + (s[l] != 0);
    }
    if (count) *count = n;
    return NULL;
}

uint32_t waveInGetNumDevs(void)
{
    char buf[LISTED];
    int n;
    device(-1, &n, NULL, buf);
    return n;
}

uint32_t waveInGetDevCapsW(uintptr_t id, WAVEINCAPSW *caps, uint32_t size)
{
    char buf[LISTED];
    size_t len;
    const char *name = id < 0x10000 ? device((int)id, NULL, &len, buf) : NULL;
    if (!name) return MMSYSERR_BADDEVICEID;
    if (size != sizeof *caps) return MMSYSERR_INVALPARAM;
    memset(caps, 0, sizeof *caps);
    caps->dwFormats = 0x4;                 /* WAVE_FORMAT_1M16 */
    caps->wChannels = 1;
    /* UTF-8 to UTF-16, cut to the 31 characters Windows keeps */
    for (size_t i = 0, o = 0; i < len && o < 31; o++)
    {
        unsigned char c = name[i++];
        uint32_t u = c < 0x80 ? c : c < 0xE0 ? c & 0x1F : c < 0xF0 ? c & 0x0F : c & 0x07;
        while (i < len && (name[i] & 0xC0) == 0x80) u = u << 6 | (name[i++] & 0x3F);
        if (u >= 0x10000 && o < 30) { caps->szPname[o++] = 0xD800 + ((u - 0x10000) >> 10); u = 0xDC00 + (u & 0x3FF); }
        caps->szPname[o] = (WCHAR)u;
    }
    return 0;
}

/* Windows tells its windows when a device comes or goes (WM_DEVICECHANGE, DBT_DEVNODES_CHANGED);
 * here a devices file that reads otherwise than a moment ago is such a change. Only the file form
 * is watched: a value set in the process is the process's own doing. */
static void *watch(void *unused)
{
    static char was[LISTED], now[LISTED];
    int known = 0;                         /* was holds what the file said last time */
    for (;; usleep(250000))
    {
        const char *sep;
        listed(now, &sep);
        if (*sep != '\n') { known = 0; continue; }
        if (known && strcmp(now, was) != 0) winstub_broadcast(0x0219, 0x0007, 0);
        memcpy(was, now, LISTED);
        known = 1;
    }
    return NULL;
}

static void start_watch(void)
{
    pthread_t t;
    pthread_create(&t, NULL, watch, NULL);
}

void winstub_watch_devices(void)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, start_watch);
}

/* The data chunk of a 16 kHz mono 16-bit PCM WAV; -1 when it is some other sound. */
static int load(const char *path, char **data, size_t *len)
{
    FILE *f = fopen(path, "rb");
    char id[4];
    uint32_t size;
    uint16_t fmt[8];
    int ok = 0;
    if (!f) return -1;
    fseek(f, 12, SEEK_SET);                /* RIFF, size, WAVE */
    while (fread(id, 1, 4, f) == 4 && fread(&size, 4, 1, f) == 1)
    {
        if (!memcmp(id, "fmt ", 4) && size >= 16 && fread(fmt, 1, 16, f) == 16)
        {
            ok = fmt[0] == 1 && fmt[1] == 1 && (fmt[2] | fmt[3] << 16) == 16000 && fmt[7] == 16;
            fseek(f, size - 16 + (size & 1), SEEK_CUR);
        }
        else if (!memcmp(id, "data", 4) && ok)
        {
            *data = malloc(size);
            *len = fread(*data, 1, size, f);
            break;
        }
        else fseek(f, size + (size & 1), SEEK_CUR);
    }
    fclose(f);
    return ok ? 0 : -1;
}

static void *give(void *arg)
{
    Device *d = arg;
    d->cb(d, WIM_DATA, d->inst, (uintptr_t)d->done, 0);
    return NULL;
}

/* The device's own thread: fills the buffer at the head of the queue once real time has caught
 * up with its end, then hands it back. */
static void *hear(void *arg)
{
    Device *d = arg;
    pthread_mutex_lock(&d->gate);
    while (!d->closing)
    {
        WAVEHDR *h = d->started ? d->queue : NULL;
        if (!h) { pthread_cond_wait(&d->wake, &d->gate); continue; }
        size_t end = d->made + h->dwBufferLength;
        struct timespec due = d->from;
        due.tv_sec += end / BYTES_PER_SEC;
        due.tv_nsec += (long)(end % BYTES_PER_SEC) * (1000000000L / BYTES_PER_SEC);
        if (due.tv_nsec >= 1000000000L) { due.tv_sec++; due.tv_nsec -= 1000000000L; }
        if (pthread_cond_timedwait(&d->wake, &d->gate, &due) == 0) continue;   /* reset, close or more */
        if (d->queue != h || !d->started) continue;
        for (uint32_t i = 0; i < h->dwBufferLength; i++)
            h->lpData[i] = d->made + i < d->wavLen ? d->wav[d->made + i] : 0;
        d->made = end;
        d->queue = h->lpNext;
        h->dwBytesRecorded = h->dwBufferLength;
        h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
        pthread_mutex_unlock(&d->gate);
        d->done = h;
        winstub_run(give, d);
        pthread_mutex_lock(&d->gate);
    }
    pthread_mutex_unlock(&d->gate);
    return NULL;
}

uint32_t waveInOpen(HANDLE *out, uint32_t id, const WAVEFORMATEX *f, uintptr_t cb, uintptr_t inst, uint32_t flags)
{
    char buf[LISTED];
    int n;
    device(-1, &n, NULL, buf);
    if (n == 0 || (id != WAVE_MAPPER && id >= (uint32_t)n)) return MMSYSERR_BADDEVICEID;
    if ((flags & 0x70000) != CALLBACK_FUNCTION || !cb) return MMSYSERR_INVALFLAG;
    if (f->wFormatTag != 1 || f->nChannels != 1 || f->nSamplesPerSec != 16000 || f->wBitsPerSample != 16)
        return WAVERR_BADFORMAT;
    Device *d = calloc(1, sizeof *d);
    const char *wav = getenv("YD_MIC_WAV");
    if (wav && load(wav, &d->wav, &d->wavLen) != 0) { free(d); return WAVERR_BADFORMAT; }
    d->cb = (WAVEINPROC)cb;
    d->inst = inst;
    pthread_mutex_init(&d->gate, NULL);
    pthread_condattr_t a;
    pthread_condattr_init(&a);
    pthread_condattr_setclock(&a, CLOCK_REALTIME);
    pthread_cond_init(&d->wake, &a);
    pthread_create(&d->thread, NULL, hear, d);
    *out = d;
    d->cb(d, WIM_OPEN, inst, 0, 0);
    return 0;
}

uint32_t waveInPrepareHeader(HANDLE wave, WAVEHDR *h, uint32_t size)
{
    if (!wave) return MMSYSERR_INVALHANDLE;
    if (size != sizeof *h) return MMSYSERR_INVALPARAM;
    h->dwFlags |= WHDR_PREPARED;
    return 0;
}

uint32_t waveInUnprepareHeader(HANDLE wave, WAVEHDR *h, uint32_t size)
{
    if (h->dwFlags & WHDR_INQUEUE) return WAVERR_STILLPLAYING;
    h->dwFlags &= ~WHDR_PREPARED;
    return 0;
}

uint32_t waveInAddBuffer(HANDLE wave, WAVEHDR *h, uint32_t size)
{
    Device *d = wave;
    if (!(h->dwFlags & WHDR_PREPARED)) return WAVERR_UNPREPARED;
    pthread_mutex_lock(&d->gate);
    h->dwFlags = (h->dwFlags & ~WHDR_DONE) | WHDR_INQUEUE;
    h->dwBytesRecorded = 0;
    h->lpNext = NULL;
    WAVEHDR **end = &d->queue;
    while (*end) end = &(*end)->lpNext;
    *end = h;
    pthread_cond_signal(&d->wake);
    pthread_mutex_unlock(&d->gate);
    return 0;
}

uint32_t waveInStart(HANDLE wave)
{
    Device *d = wave;
    pthread_mutex_lock(&d->gate);
    if (!d->started) { clock_gettime(CLOCK_REALTIME, &d->from); d->made = 0; d->started = 1; }
    pthread_cond_signal(&d->wake);
    pthread_mutex_unlock(&d->gate);
    return 0;
}

/* Stops hearing and hands back every queued buffer, empty. */
uint32_t waveInReset(HANDLE wave)
{
    Device *d = wave;
    pthread_mutex_lock(&d->gate);
    WAVEHDR *h = d->queue;
    d->queue = NULL;
    d->started = 0;
    pthread_cond_signal(&d->wake);
    pthread_mutex_unlock(&d->gate);
    while (h)
    {
        WAVEHDR *next = h->lpNext;
        h->dwFlags = (h->dwFlags & ~WHDR_INQUEUE) | WHDR_DONE;
        d->cb(d, WIM_DATA, d->inst, (uintptr_t)h, 0);
        h = next;
    }
    return 0;
}

uint32_t waveInClose(HANDLE wave)
{
    Device *d = wave;
    pthread_mutex_lock(&d->gate);
    if (d->queue) { pthread_mutex_unlock(&d->gate); return WAVERR_STILLPLAYING; }
    d->closing = 1;
    pthread_cond_signal(&d->wake);
    pthread_mutex_unlock(&d->gate);
    pthread_join(d->thread, NULL);
    d->cb(d, WIM_CLOSE, d->inst, 0, 0);
    free(d->wav);
    free(d);
    return 0;
}
