/* Shared by the Windows stand-in (libwinstub.so): the types of the Win32 calls it stands in for. */
#include <stdint.h>

typedef int32_t BOOL;
typedef void *HANDLE;
typedef uint16_t WCHAR;

/* Milliseconds on the clock Mono's Environment.TickCount reads, as GetTickCount would give. */
uint32_t winstub_tick(void);

/* Mono waits at exit for every live thread that ever called into it, as for the program's own;
 * Windows' threads are not waited for. So each call into the program runs on a thread of its own
 * that ends with it: run(fn, arg) calls fn(arg) on a new thread and returns when it is done. */
void winstub_run(void *(*fn)(void *), void *arg);

/* Windows broadcasts a message such as WM_DEVICECHANGE to the top-level windows; the stand-in
 * posts it to the windows the program registered hotkeys with, through X (user32.c). */
void winstub_broadcast(uint32_t msg, uintptr_t w, intptr_t l);

/* Follows the microphones for WM_DEVICECHANGE from the first such window on (winmm.c). */
void winstub_watch_devices(void);
