/*
 * Stand-in for user32.dll (Linux/Mono): the window calls VDWTool (012) makes to find the
 * console it was started from. Plain stand-ins: there are no windows here, so there is no
 * foreground window, and its owner is reported as this process, which is not "cmd".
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
