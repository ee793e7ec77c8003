/*
 * Stand-in for user32.dll (Linux/Mono): the window calls VDWTool (012) makes to find the
 * console it was started from. Plain stand-ins: there are no windows here, so there is no
 * foreground window, and its owner is reported as this process, which is not "cmd".
 * The module designers (002/Design VisualDesigner) hook the thread's keyboard and window
 * messages: X11 has no Windows hooks, so SetWindowsHookEx installs none (NULL, which the
 * designer takes as "no hook"), UnhookWindowsHookEx answers true and CallNextHookEx 0;
 * PostMessage posts nothing and answers false.
 */
#include <stdint.h>
#include <unistd.h>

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

void *SetWindowsHookEx(int hook, void *proc, void *module, uint32_t thread_id)
{
    (void)hook; (void)proc; (void)module; (void)thread_id;
    return NULL;
}

int UnhookWindowsHookEx(void *hook)
{
    (void)hook;
    return 1;
}

intptr_t CallNextHookEx(void *hook, int code, uintptr_t wparam, intptr_t lparam)
{
    (void)hook; (void)code; (void)wparam; (void)lparam;
    return 0;
}

int PostMessage(void *hwnd, uint32_t msg, uintptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}
