/* Stands in for gdi32's AddFontResourceW and RemoveFontResourceW (font system): a font counts as
   added or removed when its file exists (1), else 0. */
#include <stdint.h>
#include <stdlib.h>
#include <sys/stat.h>
#include "nativestub.h"

/* UTF-16 file name -> 1 when it names an existing file. */
static int font_file_exists(const uint16_t *name)
{
    if (!name)
        return 0;
    size_t n = 0;
    while (name[n])
        n++;
    char *utf8 = malloc(n * 3 + 1), *o = utf8;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = name[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && name[i + 1] >= 0xDC00 && name[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (name[++i] - 0xDC00);
        if (c < 0x80)
            *o++ = (char)c;
        else if (c < 0x800)
            *o++ = (char)(0xC0 | c >> 6), *o++ = (char)(0x80 | (c & 0x3F));
        else if (c < 0x10000)
            *o++ = (char)(0xE0 | c >> 12), *o++ = (char)(0x80 | (c >> 6 & 0x3F)), *o++ = (char)(0x80 | (c & 0x3F));
        else
            *o++ = (char)(0xF0 | c >> 18), *o++ = (char)(0x80 | (c >> 12 & 0x3F)),
            *o++ = (char)(0x80 | (c >> 6 & 0x3F)), *o++ = (char)(0x80 | (c & 0x3F));
    }
    *o = '\0';
    char *path = stub_path(utf8);
    struct stat st;
    int r = stat(path, &st) == 0 && S_ISREG(st.st_mode);
    free(path);
    free(utf8);
    return r;
}

int32_t AddFontResourceW(const uint16_t *name)
{
    return font_file_exists(name);
}

int32_t RemoveFontResourceW(const uint16_t *name)
{
    return font_file_exists(name);
}
