/* Stands in for user32.dll (typing, key state, low-level hooks, hotkeys, the window calls) and
 * dwmapi.dll, for Yiddish Desktop run under Mono on Linux. The environment names the outside:
 *   YD_TYPED          file SendInput appends the typed text to: UTF-8, Backspace as \b, Enter as \n
 *   YD_KEYS           file or FIFO of lines "down 0x11" / "up 0x4B" (virtual-key codes; 0x05 and
 *                     0x06 are the mouse side buttons) that the low-level hooks are fed from
 *   YD_HOTKEYS        file that lists the hotkeys registered now, one "id mods vk" a line
 *   YD_FOREGROUND_PID the process whose window is in front (default: this one)
 *   DISPLAY           the X display that broadcasts (WM_DEVICECHANGE) reach the program's windows
 *                     through, as Mono's own posted messages do; without one, none is sent */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "winstub.h"

typedef struct { uint16_t wVk, wScan; uint32_t dwFlags, time; uintptr_t dwExtraInfo; } KEYBDINPUT;
typedef struct { int32_t dx, dy; uint32_t mouseData, dwFlags, time; uintptr_t dwExtraInfo; } MOUSEINPUT;
typedef struct { uint32_t type; union { MOUSEINPUT mi; KEYBDINPUT ki; } u; } INPUT;
typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef struct { int32_t x, y; uint32_t mouseData, flags, time; uintptr_t dwExtraInfo; } MSLLHOOKSTRUCT;
typedef intptr_t (*HOOKPROC)(int code, uintptr_t msg, intptr_t data);

#define KEYEVENTF_KEYUP 2
#define KEYEVENTF_UNICODE 4
#define WH_KEYBOARD_LL 13
#define WH_MOUSE_LL 14

static pthread_mutex_t gate = PTHREAD_MUTEX_INITIALIZER;
static unsigned char held[256];            /* the key state GetAsyncKeyState answers from */
static uint32_t last_input;                /* when the last key came, for GetLastInputInfo */
static struct { int id; HOOKPROC proc; } hooks[16];
static struct { HANDLE hwnd; int id; uint32_t mods, vk; } hotkeys[64];
static HANDLE windows[8];                  /* those hotkeys were asked of lately: what broadcasts reach */

void winstub_run(void *(*fn)(void *), void *arg)
{
    pthread_t t;
    if (pthread_create(&t, NULL, fn, arg) == 0) pthread_join(t, NULL);
}

uint32_t winstub_tick(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (uint32_t)(t.tv_sec * 1000 + t.tv_nsec / 1000000);
}

/* Nobody has touched the keyboard before the program started. */
__attribute__((constructor)) static void loaded(void) { last_input = winstub_tick(); }

static void append(const char *env, const char *text, size_t n)
{
    const char *path = getenv(env);
    FILE *f = path ? fopen(path, "ab") : NULL;
    if (!f) return;
    fwrite(text, 1, n, f);
    fclose(f);
}

static size_t utf8(char *o, uint32_t c)
{
    if (c < 0x80) { o[0] = c; return 1; }
    if (c < 0x800) { o[0] = 0xC0 | c >> 6; o[1] = 0x80 | (c & 0x3F); return 2; }
    if (c < 0x10000) { o[0] = 0xE0 | c >> 12; o[1] = 0x80 | (c >> 6 & 0x3F); o[2] = 0x80 | (c & 0x3F); return 3; }
    o[0] = 0xF0 | c >> 18; o[1] = 0x80 | (c >> 12 & 0x3F); o[2] = 0x80 | (c >> 6 & 0x3F); o[3] = 0x80 | (c & 0x3F);
    return 4;
}

/* Only key-downs type: a Unicode key types its character, Backspace and Enter type \b and \n,
 * and every other key only changes what is held. */
uint32_t SendInput(uint32_t n, INPUT *in, int size)
{
    static uint32_t high;                  /* the first half of a surrogate pair, till the second */
    if (size != (int)sizeof(INPUT)) { errno = 87; return 0; }    /* ERROR_INVALID_PARAMETER */
    char *out = malloc(n * 4 + 1);
    size_t len = 0;
    for (uint32_t i = 0; i < n; i++)
    {
        KEYBDINPUT *k = &in[i].u.ki;
        int up = k->dwFlags & KEYEVENTF_KEYUP;
        if (in[i].type != 1) continue;
        if (!(k->dwFlags & KEYEVENTF_UNICODE))
        {
            held[k->wVk & 255] = !up;
            if (!up && (k->wVk == 0x08 || k->wVk == 0x0D)) out[len++] = k->wVk == 0x08 ? '\b' : '\n';
            continue;
        }
        if (up) continue;
        uint32_t c = k->wScan;
        if (c >= 0xD800 && c < 0xDC00) { high = c; continue; }
        if (c >= 0xDC00 && c < 0xE000 && high) c = 0x10000 + ((high - 0xD800) << 10) + (c - 0xDC00);
        high = 0;
        len += utf8(out + len, c);
    }
    append("YD_TYPED", out, len);
    free(out);
    return n;
}

short GetAsyncKeyState(int vk)
{
    int d = held[vk & 255];
    /* Shift, Ctrl and Alt are down when either hand's key is. */
    if (vk >= 0x10 && vk <= 0x12) d |= held[0xA0 + 2 * (vk - 0x10)] | held[0xA1 + 2 * (vk - 0x10)];
    return d ? (short)0x8000 : 0;
}

typedef struct { uint32_t cbSize, dwTime; } LASTINPUTINFO;
BOOL GetLastInputInfo(LASTINPUTINFO *li)
{
    if (li->cbSize != sizeof *li) return 0;
    li->dwTime = last_input;
    return 1;
}

typedef struct { int id; uintptr_t msg; void *data; } Event;

/* Each hook of the kind in turn, until one keeps the event to itself. */
static void *deliver(void *arg)
{
    Event *e = arg;
    for (int i = 15; i >= 0; i--)
    {
        pthread_mutex_lock(&gate);
        HOOKPROC p = hooks[i].id == e->id ? hooks[i].proc : NULL;
        pthread_mutex_unlock(&gate);
        if (p && p(0, e->msg, (intptr_t)e->data)) break;
    }
    return NULL;
}

static void key(int vk, int down)
{
    pthread_mutex_lock(&gate);
    held[vk] = down;
    last_input = winstub_tick();
    int alt = held[0x12] | held[0xA4] | held[0xA5];
    pthread_mutex_unlock(&gate);
    if (vk == 0x05 || vk == 0x06)
    {
        MSLLHOOKSTRUCT m = { 0, 0, (vk == 0x05 ? 1u : 2u) << 16, 0, last_input, 0 };
        Event e = { WH_MOUSE_LL, down ? 0x020B : 0x020C, &m };  /* WM_XBUTTONDOWN / UP */
        winstub_run(deliver, &e);
        return;
    }
    /* With Alt held Windows sends the SYS messages, and says so in the flags. */
    KBDLLHOOKSTRUCT k = { vk, 0, (down ? 0 : 0x80) | (alt ? 0x20 : 0), last_input, 0 };
    Event e = { WH_KEYBOARD_LL, (alt ? 0x0104 : 0x0100) + (down ? 0 : 1), &k };
    winstub_run(deliver, &e);
}

static void *feed(void *unused)
{
    const char *path = getenv("YD_KEYS");
    char line[64], what[8];
    unsigned vk;
    while (path)
    {
        FILE *f = fopen(path, "r");        /* a FIFO waits here for its writer */
        if (!f) { usleep(100000); continue; }
        struct stat st;
        fstat(fileno(f), &st);
        for (;;)
        {
            if (!fgets(line, sizeof line, f))
            {
                if (S_ISFIFO(st.st_mode)) break;                 /* the writer left: wait for the next */
                clearerr(f); usleep(20000); continue;            /* a file: wait for more lines */
            }
            if (sscanf(line, "%7s %i", what, &vk) == 2 && vk < 256) key(vk, strcmp(what, "down") == 0);
        }
        fclose(f);
    }
    return NULL;
}

HANDLE SetWindowsHookExA(int id, HOOKPROC proc, HANDLE module, uint32_t thread)
{
    static pthread_t feeder;
    HANDLE h = NULL;
    pthread_mutex_lock(&gate);
    for (int i = 0; i < 16 && !h; i++)
        if (!hooks[i].proc) { hooks[i].id = id; hooks[i].proc = proc; h = &hooks[i]; }
    if (h && !feeder) pthread_create(&feeder, NULL, feed, NULL);
    pthread_mutex_unlock(&gate);
    return h;
}

BOOL UnhookWindowsHookEx(HANDLE h)
{
    pthread_mutex_lock(&gate);
    ((typeof(hooks[0]) *)h)->proc = NULL;
    pthread_mutex_unlock(&gate);
    return 1;
}

/* deliver() walks the chain itself; past a hook there is nothing that keeps a key. */
intptr_t CallNextHookEx(HANDLE h, int code, uintptr_t msg, intptr_t data) { return 0; }

static void list_hotkeys(void)
{
    const char *path = getenv("YD_HOTKEYS");
    FILE *f = path ? fopen(path, "w") : NULL;
    if (!f) return;
    for (int i = 0; i < 64; i++)
        if (hotkeys[i].vk) fprintf(f, "%d 0x%X 0x%X\n", hotkeys[i].id, hotkeys[i].mods, hotkeys[i].vk);
    fclose(f);
}

/* The program's hotkey window is a top-level one, such as Windows broadcasts to; the first starts
 * the watch on the microphones. The newest eight are kept. Under gate. */
static void seen(HANDLE hwnd)
{
    int i = 0;
    while (i < 8 && windows[i] && windows[i] != hwnd) i++;
    if (i == 8) { memmove(windows, windows + 1, sizeof windows - sizeof *windows); i = 7; }   /* the oldest makes room */
    windows[i] = hwnd;
    winstub_watch_devices();
}

/* The keys fed in reach the hooks only, never a hotkey, so a hotkey is only recorded; a key
 * already taken is refused as Windows refuses it. */
BOOL RegisterHotKey(HANDLE hwnd, int id, uint32_t mods, uint32_t vk)
{
    int slot = -1;
    pthread_mutex_lock(&gate);
    seen(hwnd);
    for (int i = 63; i >= 0; i--)
    {
        if (hotkeys[i].vk == vk && (hotkeys[i].mods & ~0x4000u) == (mods & ~0x4000u))   /* MOD_NOREPEAT aside */
        { pthread_mutex_unlock(&gate); errno = 1409; return 0; }                      /* ERROR_HOTKEY_ALREADY_REGISTERED */
        if (!hotkeys[i].vk) slot = i;
    }
    if (slot >= 0) { hotkeys[slot].hwnd = hwnd; hotkeys[slot].id = id; hotkeys[slot].mods = mods; hotkeys[slot].vk = vk; list_hotkeys(); }
    pthread_mutex_unlock(&gate);
    return slot >= 0;
}

BOOL UnregisterHotKey(HANDLE hwnd, int id)
{
    BOOL found = 0;
    pthread_mutex_lock(&gate);
    seen(hwnd);
    for (int i = 0; i < 64; i++)
        if (hotkeys[i].vk && hotkeys[i].hwnd == hwnd && hotkeys[i].id == id) { hotkeys[i].vk = 0; found = 1; }
    list_hotkeys();
    pthread_mutex_unlock(&gate);
    return found;
}

/* Xlib's own, declared here so that building needs no X headers: libX11 is opened at run time. */
typedef struct { int type; unsigned long serial; int send_event; void *display; unsigned long window, message_type; int format; long l[5]; } XClientMessageEvent;
typedef union { int type; XClientMessageEvent xclient; long pad[24]; } XEvent;
typedef int (*XErrorHandler)(void *display, void *error);
static struct
{
    void *display;                         /* the stand-in's own connection; NULL, none to be had */
    unsigned long post;                    /* the atom _SWF_PostMessageAtom */
    int gone;                              /* the window last sent to is no more */
    XErrorHandler next;                    /* Mono's: errors on its own connection are its own */
    XErrorHandler (*SetErrorHandler)(XErrorHandler);
    int (*SendEvent)(void *, unsigned long, int, long, XEvent *);
    int (*Sync)(void *, int);
} x;

/* On the stand-in's connection the one error there can be is a window gone meanwhile. */
static int refused(void *display, void *error)
{
    if (display != x.display) return x.next ? x.next(display, error) : 0;
    x.gone = 1;
    return 0;
}

/* Mono's X11 WinForms takes an X ClientMessage of the type _SWF_PostMessageAtom as a message
 * posted to a window: l[0] the window's handle (its X window), l[1] the message, l[2] wParam,
 * l[3] lParam. Each window it is sent to passes it to the program's window procedure. Without an
 * X display (DISPLAY) or libX11 nothing is sent; a window that is gone is forgotten. */
void winstub_broadcast(uint32_t msg, uintptr_t w, intptr_t l)
{
    static int tried;
    void *lib;
    HANDLE to[8];
    if (!tried++ && (lib = dlopen("libX11.so.6", RTLD_NOW)))
    {
        void *(*open)(const char *) = dlsym(lib, "XOpenDisplay");
        unsigned long (*atom)(void *, const char *, int) = dlsym(lib, "XInternAtom");
        x.SetErrorHandler = dlsym(lib, "XSetErrorHandler");
        x.SendEvent = dlsym(lib, "XSendEvent");
        x.Sync = dlsym(lib, "XSync");
        if ((x.display = open(NULL))) x.post = atom(x.display, "_SWF_PostMessageAtom", 0);
    }
    if (!x.display) return;
    pthread_mutex_lock(&gate);
    memcpy(to, windows, sizeof to);
    pthread_mutex_unlock(&gate);
    for (int i = 0; i < 8 && to[i]; i++)
    {
        XEvent e = { .xclient = { .type = 33, .window = (uintptr_t)to[i], .message_type = x.post, .format = 32,   /* ClientMessage */
                                  .l = { (long)(uintptr_t)to[i], msg, (long)w, l } } };
        /* Set again each time, in case Mono has set its own since. */
        XErrorHandler was = x.SetErrorHandler(refused);
        if (was != refused) x.next = was;
        x.gone = 0;
        x.SendEvent(x.display, e.xclient.window, 0, 0, &e);   /* no event mask: to the window's maker */
        x.Sync(x.display, 0);
        if (!x.gone) continue;
        pthread_mutex_lock(&gate);
        for (int j = 0; j < 8; j++)
            if (windows[j] == to[i]) { memmove(windows + j, windows + j + 1, (7 - j) * sizeof *windows); windows[7] = NULL; }
        pthread_mutex_unlock(&gate);
    }
}

/* The foreground window's handle is its owner's process id. */
HANDLE GetForegroundWindow(void)
{
    const char *pid = getenv("YD_FOREGROUND_PID");
    return (HANDLE)(intptr_t)(pid ? atoi(pid) : getpid());
}

/* Bringing a window to the front makes its process the foreground one. */
BOOL SetForegroundWindow(HANDLE hwnd)
{
    char pid[16];
    snprintf(pid, sizeof pid, "%d", (int)(intptr_t)hwnd);
    return setenv("YD_FOREGROUND_PID", pid, 1) == 0;
}

uint32_t GetWindowThreadProcessId(HANDLE hwnd, uint32_t *pid)
{
    if (pid) *pid = (uint32_t)(intptr_t)hwnd;
    return (uint32_t)(intptr_t)hwnd;
}

/* Mono's windows are X11 windows that Windows messages do not reach: plain answers. */
intptr_t SendMessageA(HANDLE hwnd, int msg, uintptr_t w, intptr_t l) { return 0; }
BOOL RedrawWindow(HANDLE hwnd, const void *rect, HANDLE rgn, uint32_t flags) { return 1; }
int32_t DwmSetWindowAttribute(HANDLE hwnd, int attr, const void *value, int size) { return 0; }
