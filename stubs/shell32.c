/* Stands in for shell32's CommandLineToArgvW and kernel32's LocalFree, which Linux
   lacks. Mono's config maps kernel32.dll to the process, where this is loaded. */
#include <stdint.h>
#include <stdlib.h>

uint16_t **CommandLineToArgvW(const uint16_t *line, int *argc)
{
    size_t length = 0;
    while (line[length])
    {
        ++length;
    }
    // One zeroed block: the pointers, then the strings, each ending in a zero.
    uint16_t **argv = calloc(1, (length + 1) * sizeof(uint16_t *) + (2 * length + 1) * 2);
    uint16_t *out = (uint16_t *)(argv + length + 1);
    int quoted = 0, inside = 0;
    for (*argc = 0; *line; ++line)
    {
        if (!quoted && (*line == ' ' || *line == '\t'))
        {
            out += inside;
            inside = 0;
            continue;
        }
        if (!inside)
        {
            argv[(*argc)++] = out;
            inside = 1;
        }
        if (*line == '"')
        {
            quoted = !quoted;
        }
        else
        {
            *out++ = *line;
        }
    }
    return argv;
}

void *LocalFree(void *memory)
{
    free(memory);
    return NULL;
}
