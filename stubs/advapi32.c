/*
 * Stand-in for Windows' advapi32.dll under Mono: not Microsoft's library, only the one call the
 * uninstaller makes, RegDeleteKeyEx. It works on the registry that Mono itself keeps, one folder
 * per key with a lower-cased name under $MONO_REGISTRY_PATH (default /etc/mono/registry), so
 * HKEY_LOCAL_MACHINE is the folder LocalMachine there and a key's values lie in its values.xml.
 * Build: gcc -shared -fPIC -o libadvapi32.so advapi32.c
 */
#include <dirent.h>
#include <limits.h>
#include <locale.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include <wctype.h>

#define HKEY_LOCAL_MACHINE ((uintptr_t)0x80000002)
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6

/* Appends the UTF-16 key name to Path as lower-cased UTF-8, with '\' turned into '/'. */
static int AppendKeyName(char *Path, size_t Size, const uint16_t *Name)
{
    locale_t Utf8 = newlocale(LC_CTYPE_MASK, "C.UTF-8", (locale_t)0);
    size_t Length = strlen(Path);
    for (; *Name; Name++)
    {
        uint32_t C = *Name;
        if (C >= 0xD800 && C < 0xDC00 && Name[1] >= 0xDC00 && Name[1] < 0xE000)
        {
            C = 0x10000 + ((C - 0xD800) << 10) + (*++Name - 0xDC00);
        }
        if (C == '\\') C = '/';
        if (Utf8) C = towlower_l(C, Utf8);
        if (Length + 5 >= Size) break;
        if (C < 0x80) Path[Length++] = C;
        else if (C < 0x800) { Path[Length++] = 0xC0 | C >> 6; Path[Length++] = 0x80 | (C & 0x3F); }
        else if (C < 0x10000) { Path[Length++] = 0xE0 | C >> 12; Path[Length++] = 0x80 | (C >> 6 & 0x3F); Path[Length++] = 0x80 | (C & 0x3F); }
        else { Path[Length++] = 0xF0 | C >> 18; Path[Length++] = 0x80 | (C >> 12 & 0x3F); Path[Length++] = 0x80 | (C >> 6 & 0x3F); Path[Length++] = 0x80 | (C & 0x3F); }
    }
    Path[Length] = 0;
    if (Utf8) freelocale(Utf8);
    return *Name == 0;
}

/* Deletes a key that has no subkeys, as Windows does; a key with subkeys is left as it is. */
uint32_t RegDeleteKeyEx(uintptr_t Key, const uint16_t *SubKey, int32_t Desired, int32_t Reserved)
{
    char Path[PATH_MAX];
    char Entry[PATH_MAX];
    const char *Root = getenv("MONO_REGISTRY_PATH");
    struct stat Info;
    struct dirent *Item;
    DIR *Folder;
    (void)Desired;
    (void)Reserved;

    if (Key != HKEY_LOCAL_MACHINE) return ERROR_INVALID_HANDLE;
    snprintf(Path, sizeof Path, "%s/LocalMachine/", Root && *Root ? Root : "/etc/mono/registry");
    if (SubKey == NULL || !AppendKeyName(Path, sizeof Path, SubKey)) return ERROR_FILE_NOT_FOUND;
    if (stat(Path, &Info) != 0 || !S_ISDIR(Info.st_mode)) return ERROR_FILE_NOT_FOUND;

    if ((Folder = opendir(Path)) == NULL) return ERROR_ACCESS_DENIED;
    while ((Item = readdir(Folder)) != NULL)
    {
        snprintf(Entry, sizeof Entry, "%s/%s", Path, Item->d_name);
        if (Item->d_name[0] != '.' && stat(Entry, &Info) == 0 && S_ISDIR(Info.st_mode))
        {
            closedir(Folder);
            return ERROR_ACCESS_DENIED;
        }
    }
    rewinddir(Folder);
    while ((Item = readdir(Folder)) != NULL)
    {
        if (strcmp(Item->d_name, ".") == 0 || strcmp(Item->d_name, "..") == 0) continue;
        snprintf(Entry, sizeof Entry, "%s/%s", Path, Item->d_name);
        unlink(Entry);
    }
    closedir(Folder);
    return rmdir(Path) == 0 ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}
