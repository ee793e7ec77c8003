/*
 * Stand-in for userenv.dll (Linux/Mono): the environment block of Utilities.CreateProcessAsUser
 * (updater service, 008). Plain stand-ins: the block is empty (NULL), so the program started
 * inherits the service's environment.
 */
#include <stddef.h>

int CreateEnvironmentBlock(void **environment, void *token, int inherit)
{
    (void)token; (void)inherit;
    *environment = NULL;
    return 1;
}

int DestroyEnvironmentBlock(void *environment)
{
    (void)environment;
    return 1;
}
