/* Replacement for the native helper IFOHelper.dll, built as libIFOHelper.so: the player's
   settings, kept as Key=Value lines in IFOHelper.ini in the folder given to InitialiseDLL,
   and the names of the languages that the DVD reports as LCIDs. Strings handed back to .NET
   are malloc'd: the runtime frees them. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MAX_KEYS 64
#define KEY_SIZE 64
#define VALUE_SIZE 1024

static char iniPath[4096];
static char keys[MAX_KEYS][KEY_SIZE], values[MAX_KEYS][VALUE_SIZE];
static int keyCount;

static int FindKey(const char *key)
{
    int i;
    for (i = 0; i < keyCount; i++)
        if (!strcmp(keys[i], key))
            return i;
    return -1;
}

static void SetValue(const char *key, const char *value)
{
    FILE *f;
    int i = FindKey(key);
    if (i < 0) {
        if (keyCount == MAX_KEYS || strlen(key) >= KEY_SIZE)
            return;
        i = keyCount++;
        strcpy(keys[i], key);
    }
    snprintf(values[i], VALUE_SIZE, "%s", value);
    if (!iniPath[0] || !(f = fopen(iniPath, "w")))
        return;
    fputs("[Settings]\n", f);
    for (i = 0; i < keyCount; i++)
        fprintf(f, "%s=%s\n", keys[i], values[i]);
    fclose(f);
}

/* Opens the settings of the folder dir; > 0 when they can be kept there. */
short InitialiseDLL(const char *dir)
{
    char line[KEY_SIZE + VALUE_SIZE + 2], *eq;
    FILE *f;
    keyCount = 0;
    iniPath[0] = 0;
    if (!dir || access(dir, W_OK) != 0 || snprintf(iniPath, sizeof iniPath, "%s/IFOHelper.ini", dir) >= (int)sizeof iniPath) {
        iniPath[0] = 0;
        return 0;
    }
    if ((f = fopen(iniPath, "r")) != NULL) {
        while (fgets(line, sizeof line, f) && keyCount < MAX_KEYS) {
            line[strcspn(line, "\r\n")] = 0;
            if (!(eq = strchr(line, '=')) || eq - line >= KEY_SIZE)
                continue;
            *eq = 0;
            strcpy(keys[keyCount], line);
            snprintf(values[keyCount++], VALUE_SIZE, "%s", eq + 1);
        }
        fclose(f);
    }
    return 1;
}

void SetIniString(const char *key, const char *value)
{
    SetValue(key, value ? value : "");
}

void SetIniBool(const char *key, int value)
{
    SetValue(key, value ? "1" : "0");
}

short GetIniBool(const char *key)
{
    int i = FindKey(key);
    return i >= 0 && !strcmp(values[i], "1");
}

/* Keeps the folder part of a file path. */
void SetIniPath(const char *key, const char *path)
{
    char folder[VALUE_SIZE];
    size_t n;
    snprintf(folder, sizeof folder, "%s", path ? path : "");
    n = strlen(folder);
    while (n > 0 && folder[n - 1] != '/' && folder[n - 1] != '\\')
        n--;
    folder[n > 1 ? n - 1 : n] = 0;
    SetValue(key, folder);
}

char *GetIniString(const char *key)
{
    int i = FindKey(key);
    return strdup(i >= 0 ? values[i] : "");
}

/* The language's name from its primary language id (lcid & 0x3FF). */
char *DecodeLCID(int lcid)
{
    static const char *names[] = {
        "Unknown", "Arabic", "Bulgarian", "Catalan", "Chinese", "Czech", "Danish", "German",
        "Greek", "English", "Spanish", "Finnish", "French", "Hebrew", "Hungarian", "Icelandic",
        "Italian", "Japanese", "Korean", "Dutch", "Norwegian", "Polish", "Portuguese", "Romansh",
        "Romanian", "Russian", "Croatian", "Slovak", "Albanian", "Swedish", "Thai", "Turkish"
    };
    int id = lcid & 0x3FF;
    return strdup(id < (int)(sizeof names / sizeof names[0]) ? names[id] : "Unknown");
}
