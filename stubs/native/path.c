/* Stands in for Windows' path handling inside the native stand-in: backslashes and
   case-insensitive names, as MONO_IOMAP does for managed code (it does not reach native code). */
#include <dirent.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include "nativestub.h"

/* part is the last name in p; if a name in its folder matches it ignoring case, it takes that spelling. */
static void match_part(const char *p, char *part)
{
    size_t n = part - p;
    char *dir = strndup(p, n);
    while (n > 1 && dir[n - 1] == '/')
        dir[--n] = '\0';
    DIR *d = opendir(n == 0 ? "." : dir);
    free(dir);
    if (!d)
        return;
    struct dirent *e;
    while ((e = readdir(d)) != NULL)
        if (strcasecmp(e->d_name, part) == 0) {
            memcpy(part, e->d_name, strlen(part));
            break;
        }
    closedir(d);
}

char *stub_path(const char *win)
{
    char *p = strdup(win ? win : "");
    for (char *c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    char *part = p;
    while (*part) {
        while (*part == '/')
            part++;
        if (!*part)
            break;
        char *end = strchr(part, '/');
        if (end)
            *end = '\0';
        if (access(p, F_OK) != 0)
            match_part(p, part);
        if (!end)
            break;
        *end = '/';
        part = end + 1;
    }
    return p;
}
