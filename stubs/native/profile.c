/* Stands in for kernel32's INI profile functions (GetPrivateProfileString, GetPrivateProfileInt,
   WritePrivateProfileString; ANSI forms): reads and writes the file for real, with Windows'
   return conventions and case-insensitive section and key names. */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include "nativestub.h"

enum { OTHER, SECTION, KEY };

typedef struct {
    char *raw;   /* the line as in the file, without its end of line */
    char *name;  /* section or key name, trimmed */
    char *value; /* key value, trimmed */
    int kind, skip;
} Line;

typedef struct {
    char *buf;
    size_t size, count;
    Line *lines;
    const char *eol;
} Ini;

static char *trimmed(const char *s, size_t n)
{
    while (n && isspace((unsigned char)*s))
        s++, n--;
    while (n && isspace((unsigned char)s[n - 1]))
        n--;
    return strndup(s, n);
}

static void parse(Line *l, const char *s)
{
    const char *e;
    while (isspace((unsigned char)*s))
        s++;
    if (*s == '[') {
        e = strchr(s, ']');
        l->name = trimmed(s + 1, e ? (size_t)(e - s - 1) : strlen(s + 1));
        l->kind = SECTION;
    } else if (*s != ';' && (e = strchr(s, '=')) != NULL) {
        l->name = trimmed(s, e - s);
        l->value = trimmed(e + 1, strlen(e + 1));
        l->kind = KEY;
    }
}

static void ini_load(Ini *ini, const char *path)
{
    memset(ini, 0, sizeof *ini);
    ini->eol = "\r\n";
    FILE *f = fopen(path, "rb");
    if (!f)
        return;
    fseek(f, 0, SEEK_END);
    long n = ftell(f);
    rewind(f);
    ini->buf = malloc(n > 0 ? n + 1 : 1);
    ini->size = n > 0 ? fread(ini->buf, 1, n, f) : 0;
    fclose(f);
    ini->buf[ini->size] = '\0';
    if (strchr(ini->buf, '\n') && !strstr(ini->buf, "\r\n"))
        ini->eol = "\n";
    ini->lines = calloc(ini->size + 1, sizeof(Line));
    for (char *s = ini->buf; *s;) {
        char *e = strchr(s, '\n');
        if (e)
            *e = '\0';
        size_t len = strlen(s);
        if (len && s[len - 1] == '\r')
            s[len - 1] = '\0';
        Line *l = &ini->lines[ini->count++];
        l->raw = s;
        parse(l, s == ini->buf && strncmp(s, "\xEF\xBB\xBF", 3) == 0 ? s + 3 : s);
        if (!e)
            break;
        s = e + 1;
    }
}

static void ini_free(Ini *ini)
{
    for (size_t i = 0; i < ini->count; i++)
        free(ini->lines[i].name), free(ini->lines[i].value);
    free(ini->lines);
    free(ini->buf);
}

/* A value copy: cut at size - 1 (size - 1 returned), else its length. */
static uint32_t copy_value(char *buf, uint32_t size, const char *v)
{
    if (!buf || size == 0)
        return 0;
    size_t n = strlen(v);
    if (n >= size)
        n = size - 1;
    memcpy(buf, v, n);
    buf[n] = '\0';
    return (uint32_t)n;
}

/* A list copy (names each ended by NUL, n bytes): one more NUL ends it; when it does not fit,
   the last name is cut, two NULs end it and size - 2 comes back. */
static uint32_t copy_list(char *buf, uint32_t size, const char *list, size_t n)
{
    if (!buf || size == 0)
        return 0;
    if (size == 1) {
        buf[0] = '\0';
        return 0;
    }
    if (n + 1 <= size) {
        memcpy(buf, list, n);
        buf[n] = '\0';
        if (n == 0)
            buf[1] = '\0';
        return (uint32_t)n;
    }
    memcpy(buf, list, size - 2);
    buf[size - 2] = buf[size - 1] = '\0';
    return size - 2;
}

uint32_t GetPrivateProfileString(const char *app, const char *key, const char *def, char *buf,
                                 uint32_t size, const char *file)
{
    Ini ini;
    char *path = stub_path(file);
    ini_load(&ini, path);
    free(path);
    uint32_t r;
    if (!app || !key) {
        /* NULL section: all section names; NULL key: all key names of the section. */
        char *list = malloc(ini.size + ini.count + 1);
        size_t n = 0;
        int in = 0;
        for (size_t i = 0; i < ini.count; i++) {
            Line *l = &ini.lines[i];
            if (l->kind == SECTION)
                in = app && strcasecmp(l->name, app) == 0;
            if (l->kind == (app ? KEY : SECTION) && (!app || in) && l->name[0]) {
                strcpy(list + n, l->name);
                n += strlen(l->name) + 1;
            }
        }
        r = copy_list(buf, size, list, n);
        free(list);
    } else {
        const char *v = NULL;
        int in = 0;
        for (size_t i = 0; i < ini.count && !v; i++) {
            Line *l = &ini.lines[i];
            if (l->kind == SECTION)
                in = strcasecmp(l->name, app) == 0;
            else if (in && l->kind == KEY && strcasecmp(l->name, key) == 0)
                v = l->value;
        }
        char *s;
        size_t n;
        if (v) {
            /* A value in matching quotes comes back without them. */
            n = strlen(v);
            if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0])
                v++, n -= 2;
            s = strndup(v, n);
        } else {
            /* Absent: the default, without its trailing blanks. */
            s = strdup(def ? def : "");
            for (n = strlen(s); n && s[n - 1] == ' ';)
                s[--n] = '\0';
        }
        r = copy_value(buf, size, s);
        free(s);
    }
    ini_free(&ini);
    return r;
}

uint32_t GetPrivateProfileInt(const char *app, const char *key, int32_t def, const char *file)
{
    char v[32];
    if (GetPrivateProfileString(app, key, "", v, sizeof v, file) == 0)
        return (uint32_t)def;
    return (uint32_t)strtol(v, NULL, 10);
}

/* Sets key=str in the section (made at the end when absent); a NULL str deletes the key, a NULL
   key the whole section. Returns nonzero on success. */
int32_t WritePrivateProfileString(const char *app, const char *key, const char *str, const char *file)
{
    if (!app)
        return !key && !str;
    Ini ini;
    char *path = stub_path(file);
    ini_load(&ini, path);
    long first = -1, last = -1, hit = -1;
    int in = 0, in_first = 0, changed = key && str;
    for (size_t i = 0; i < ini.count; i++) {
        Line *l = &ini.lines[i];
        if (l->kind == SECTION) {
            in = strcasecmp(l->name, app) == 0;
            in_first = in && first < 0;
            if (in_first)
                first = last = (long)i;
        } else {
            if (in && l->kind == KEY && key && hit < 0 && strcasecmp(l->name, key) == 0)
                hit = (long)i;
            if (in_first && l->raw[strspn(l->raw, " \t")])
                last = (long)i;
        }
        if (in && (!key || (!str && (long)i == hit)))
            l->skip = changed = 1;
    }
    int ok = 1;
    if (changed) {
        FILE *f = fopen(path, "wb");
        ok = f != NULL;
        for (size_t i = 0; ok && i < ini.count; i++) {
            Line *l = &ini.lines[i];
            if (l->skip)
                continue;
            if ((long)i == hit && str)
                fprintf(f, "%s=%s%s", l->name, str, ini.eol);
            else
                fprintf(f, "%s%s", l->raw, ini.eol);
            if ((long)i == last && hit < 0 && key && str)
                fprintf(f, "%s=%s%s", key, str, ini.eol);
        }
        if (ok && first < 0 && key && str)
            fprintf(f, "[%s]%s%s=%s%s", app, ini.eol, key, str, ini.eol);
        if (f && fclose(f) != 0)
            ok = 0;
    }
    free(path);
    ini_free(&ini);
    return ok;
}
