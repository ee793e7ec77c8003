/*
 * Stand-in for user32.dll (Linux/Mono): the window calls VDWTool (012) makes to find the
 * console it was started from. Plain stand-ins: there are no windows here, so there is no
 * foreground window, and its owner is reported as this process, which is not "cmd".
 * The updater (008, 009, the base library's updater client): RegisterWindowMessage gives each
 * name its own number from 0xC000 up (real work). PostMessage and SendMessage hand the message to
 * the hook a program sets with SetMessageHook (the updater sets one that delivers it to its
 * Windows Forms window, stubs/win32/MessageHook.cs); without a hook they deliver nothing and
 * answer 0. Plain stand-ins: SetForegroundWindow and IsWindowVisible answer true;
 * ShutdownBlockReasonCreate/Destroy answer true (there is no session shutdown to hold up).
 * The module designers (002/Design VisualDesigner) hook the thread's keyboard and window
 * messages: X11 has no Windows hooks, so SetWindowsHookEx installs none (NULL, which the
 * designer takes as "no hook"), UnhookWindowsHookEx answers true and CallNextHookEx 0;
 * GetKeyState reads every key as up.
 * The publish form (005 WebPublicationForm) centers its progress window on itself: GetWindowRect is
 * a plain stand-in that knows no window's place (an empty rectangle, FALSE), so the progress window
 * opens at the screen's top left.
 */
#include <stdint.h>
#include <unistd.h>
#include <string.h>
#include <stdlib.h>
#include <pthread.h>

void *GetForegroundWindow(void)
{
    return NULL;
}

uint32_t GetWindowThreadProcessId(void *hwnd, uint32_t *process_id)
{
    (void)hwnd;
    if (process_id)
        *process_id = (uint32_t)getpid();
    return (uint32_t)getpid();
}

typedef intptr_t (*message_hook)(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam, int post);
static message_hook hook;

void SetMessageHook(message_hook h)
{
    hook = h;
}

int PostMessage(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    return hook ? (int)hook(hwnd, msg, wparam, lparam, 1) : 0;
}

intptr_t SendMessage(void *hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    return hook ? hook(hwnd, msg, wparam, lparam, 0) : 0;
}

static pthread_mutex_t names_lock = PTHREAD_MUTEX_INITIALIZER;
static char **names;
static unsigned names_count;

uint32_t RegisterWindowMessage(const char *name)
{
    unsigned i;
    uint32_t id = 0;
    if (!name || !*name)
        return 0;
    pthread_mutex_lock(&names_lock);
    for (i = 0; i < names_count && !id; i++)
        if (strcmp(names[i], name) == 0)
            id = 0xC000 + i;
    if (!id && names_count < 0x4000) {
        char **grown = realloc(names, (names_count + 1) * sizeof *names);
        if (grown) {
            names = grown;
            names[names_count] = strdup(name);
            id = 0xC000 + names_count++;
        }
    }
    pthread_mutex_unlock(&names_lock);
    return id;
}

int SetForegroundWindow(void *hwnd)
{
    (void)hwnd;
    return 1;
}

int IsWindowVisible(void *hwnd)
{
    (void)hwnd;
    return 1;
}

int ShutdownBlockReasonCreate(void *hwnd, const uint16_t *reason)
{
    (void)hwnd;
    (void)reason;
    return 1;
}

int ShutdownBlockReasonDestroy(void *hwnd)
{
    (void)hwnd;
    return 1;
}

void *SetWindowsHookEx(int hook_id, void *proc, void *module, uint32_t thread_id)
{
    (void)hook_id; (void)proc; (void)module; (void)thread_id;
    return NULL;
}

int UnhookWindowsHookEx(void *hook_handle)
{
    (void)hook_handle;
    return 1;
}

intptr_t CallNextHookEx(void *hook_handle, int code, uintptr_t wparam, intptr_t lparam)
{
    (void)hook_handle; (void)code; (void)wparam; (void)lparam;
    return 0;
}

/* No key state is known without a Windows keyboard: every key reads as up. */
short GetKeyState(int virtual_key)
{
    (void)virtual_key;
    return 0;
}

typedef struct { int32_t left, top, right, bottom; } rect;

int GetWindowRect(void *hwnd, rect *r)
{
    (void)hwnd;
    if (r)
        memset(r, 0, sizeof(*r));
    return 0;
}
