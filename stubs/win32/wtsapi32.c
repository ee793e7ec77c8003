/*
 * Stand-in for wtsapi32.dll (Linux/Mono): the session calls of Utilities.GetCurrentUserToken
 * (updater service, 008). Plain stand-ins: there is one active session, 0, whose user token is
 * the token number 1.
 */
#include <stdint.h>
#include <stdlib.h>

struct session_info {
    uint32_t session_id;
    const char *station_name;
    int32_t state; /* WTSActive = 0 */
};

int WTSEnumerateSessions(void *server, uint32_t reserved, uint32_t version, struct session_info **sessions, uint32_t *count)
{
    static const char console[] = "Console";
    struct session_info *s = calloc(1, sizeof *s);
    (void)server; (void)reserved; (void)version;
    s->session_id = 0;
    s->station_name = console;
    s->state = 0;
    *sessions = s;
    *count = 1;
    return 1;
}

void WTSFreeMemory(void *memory)
{
    free(memory);
}

int WTSQueryUserToken(uint32_t session_id, void **token)
{
    (void)session_id;
    *token = (void *)(intptr_t)1;
    return 1;
}
