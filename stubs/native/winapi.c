/*
 * Stand-in for the Windows DLLs that src/Core calls through DllImport, for Linux under Mono:
 * - kernel32: WritePrivateProfileString and GetPrivateProfileString on real INI files, and
 *   SetLocalTime, which leaves the clock alone and writes the time it was given to standard error;
 * - UpdateLab.dll, the updater: CheckUpdateW and CheckUpdateV2W write what they were asked to
 *   standard error, GetUpdateStats gives false.
 * src/Core/Core.csproj builds it with gcc; src/Core/Core.dll.config maps the DLL names to it.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdint.h>

typedef struct
{
    short year, month, dayOfWeek, day, hour, minute, second, milliseconds;
} SYSTEMTIME;

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *text;
    long n;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    rewind(f);
    text = malloc(n + 1);
    text[fread(text, 1, n, f)] = 0;
    fclose(f);
    return text;
}

static char *trim(char *s)
{
    char *end;
    while (*s == ' ' || *s == '\t')
        s++;
    end = s + strlen(s);
    while (end > s && strchr(" \t\r", end[-1]))
        *--end = 0;
    return s;
}

/* Cuts the next line off *text; NULL after the last one. */
static char *next_line(char **text)
{
    char *line = *text, *end;
    if (!line || (!*line))
        return NULL;
    end = strchr(line, '\n');
    if (end)
        *end++ = 0;
    *text = end;
    return line;
}

/* 1 for a [section] line, 2 for a key=value line, 0 else; name and value point into buf. */
static int parse(const char *line, char *buf, size_t size, char **name, char **value)
{
    char *t, *p;
    snprintf(buf, size, "%s", line);
    t = trim(buf);
    if (*t == '[' && (p = strchr(t, ']')))
    {
        *p = 0;
        *name = trim(t + 1);
        return 1;
    }
    if ((p = strchr(t, '=')))
    {
        *p = 0;
        *name = trim(t);
        *value = trim(p + 1);
        return 2;
    }
    return 0;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    char *text = read_file(path), *rest = text, *line, *name, *value, buf[4096];
    int in = 0, kind;
    snprintf(ret, size, "%s", def ? def : "");
    while ((line = next_line(&rest)))
    {
        kind = parse(line, buf, sizeof buf, &name, &value);
        if (kind == 1)
            in = !strcasecmp(name, section);
        else if (kind == 2 && in && !strcasecmp(name, key))
        {
            snprintf(ret, size, "%s", value);
            break;
        }
    }
    free(text);
    return strlen(ret);
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    char *text = read_file(path), *rest = text, *line, *name, *value, buf[4096];
    int in = 0, seen = 0, done = 0, kind;
    FILE *out = fopen(path, "wb");
    if (!out)
    {
        free(text);
        return 0;
    }
    while ((line = next_line(&rest)))
    {
        kind = parse(line, buf, sizeof buf, &name, &value);
        if (kind == 1)
        {
            if (in && !done)
            {
                fprintf(out, "%s=%s\n", key, val);
                done = 1;
            }
            in = !strcasecmp(name, section);
            seen |= in;
        }
        else if (kind == 2 && in && !done && !strcasecmp(name, key))
        {
            fprintf(out, "%s=%s\n", key, val);
            done = 1;
            continue;
        }
        fprintf(out, "%s\n", line);
    }
    if (!done)
    {
        if (!seen)
            fprintf(out, "[%s]\n", section);
        fprintf(out, "%s=%s\n", key, val);
    }
    fclose(out);
    free(text);
    return 1;
}

int SetLocalTime(const SYSTEMTIME *t)
{
    fprintf(stderr, "SetLocalTime %04d-%02d-%02d %02d:%02d:%02d.%03d (stand-in: the clock is left alone)\n",
            t->year, t->month, t->day, t->hour, t->minute, t->second, t->milliseconds);
    return 0;
}

/* Writes a UTF-16 string to standard error as UTF-8. */
static void put_utf16(const char *label, const uint16_t *s)
{
    uint32_t c;
    fprintf(stderr, " %s=", label);
    for (; s && *s; s++)
    {
        c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (c < 0x80)
            fputc(c, stderr);
        else if (c < 0x800)
            fprintf(stderr, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(stderr, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(stderr, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
}

static void put_check(const char *name, const uint16_t *url, const uint16_t *base, const uint16_t *main_program,
                      const uint16_t *restart_program, const uint16_t *restart_param, int forced, int shutdown)
{
    fprintf(stderr, "%s (stand-in: nothing is updated):", name);
    put_utf16("CheckURL", url);
    put_utf16("BasePath", base);
    put_utf16("MainProgramName", main_program);
    put_utf16("RestartProgramName", restart_program);
    put_utf16("RestartParam", restart_param);
    fprintf(stderr, " ForcedUpdate=%d ShutdownProgram=%d", forced, shutdown);
}

void CheckUpdateW(void *handle, const uint16_t *url, const uint16_t *base, const uint16_t *main_program,
                  const uint16_t *restart_program, const uint16_t *restart_param, int forced, int shutdown)
{
    put_check("CheckUpdateW", url, base, main_program, restart_program, restart_param, forced, shutdown);
    fprintf(stderr, "\n");
}

void CheckUpdateV2W(void *handle, const uint16_t *url, const uint16_t *base, const uint16_t *main_program,
                    const uint16_t *restart_program, const uint16_t *restart_param, int forced, int shutdown, int auto_complete)
{
    put_check("CheckUpdateV2W", url, base, main_program, restart_program, restart_param, forced, shutdown);
    fprintf(stderr, " AutoComplete=%d\n", auto_complete);
}

int GetUpdateStats(void)
{
    return 0;
}
