/* Stand-in for user32.dll, a part of Windows, for Mono's DllImports: there are no windows to
 * message here. RegisterWindowMessage gives every process the same id in 0xC000-0xFFFF for the
 * same name; BroadcastSystemMessage reaches no other program: it writes one line to stderr. */
#include <stdint.h>
#include <stdio.h>

unsigned int RegisterWindowMessage(const char *name)
{
    unsigned int hash = 5381;
    while (*name)
        hash = hash * 33 + (unsigned char)*name++;
    return 0xC000 + hash % 0x4000;
}

int BroadcastSystemMessage(unsigned int flags, unsigned int *recipients, unsigned int msg, intptr_t wParam, intptr_t lParam)
{
    fprintf(stderr, "BroadcastSystemMessage msg=0x%X wParam=%ld lParam=%ld\n", msg, (long)wParam, (long)lParam);
    fflush(stderr);
    return 1;
}
