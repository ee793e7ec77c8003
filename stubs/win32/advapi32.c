/*
 * Stand-in for advapi32.dll (Linux/Mono): the token and process calls of
 * Utilities.CreateProcessAsUser, which the updater service (008) uses to start a program for the
 * logged-on user. Plain stand-ins: OpenProcessToken and DuplicateTokenEx hand out a token
 * number; there is one user here, so CreateProcessAsUserW starts the program (real work,
 * process.h) as the service's own user.
 */
#include "process.h"

int OpenProcessToken(void *process, uint32_t access, void **token)
{
    (void)process; (void)access;
    if (token) *token = (void *)(intptr_t)1;
    return 1;
}

int DuplicateTokenEx(void *token, uint32_t access, void *attributes, uint32_t level, uint32_t type, void **new_token)
{
    (void)access; (void)attributes; (void)level; (void)type;
    if (new_token) *new_token = token ? token : (void *)(intptr_t)1;
    return 1;
}

int CreateProcessAsUserW(void *token, const uint16_t *application, const uint16_t *command_line, void *process_attributes,
                         void *thread_attributes, int inherit_handles, uint32_t flags, void *environment,
                         const uint16_t *directory, void *startup_info, struct process_information *info)
{
    pid_t pid;
    (void)token; (void)process_attributes; (void)thread_attributes; (void)inherit_handles; (void)flags; (void)environment; (void)startup_info;
    pid = start_process(application, command_line, directory);
    if (!pid) return 0;
    if (info) {
        info->process = (void *)(intptr_t)pid;
        info->thread = NULL;
        info->process_id = (uint32_t)pid;
        info->thread_id = 0;
    }
    return 1;
}
