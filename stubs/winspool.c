/*
 * Stand-in for Windows' winspool.drv, built as libwinspool.drv.so, the name under which Mono loads
 * it. EnumPorts (level 1) reports this machine's ports as Mono opens them: each character device in
 * the working directory, by name and in name order, with a colon as Windows writes port names
 * ("COM3:"). A buffer too small for the PORT_INFO_1 entries and their strings fails with pcbNeeded
 * set; a large enough one is filled, entries first and strings after them.
 */
#include <dirent.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct
{
    char *pName;
} PORT_INFO_1;

static int isCharDevice(const struct dirent *entry)
{
    struct stat st;
    return stat(entry->d_name, &st) == 0 && S_ISCHR(st.st_mode);
}

int EnumPorts(const char *pName, int level, unsigned char *pPorts, int cbBuf, int *pcbNeeded,
              int *pcReturned)
{
    struct dirent **names = NULL;
    int count = scandir(".", &names, isCharDevice, alphasort);
    int needed = 0;
    int fits;
    int i;

    (void)pName;
    (void)level;
    *pcReturned = 0;
    if (count < 0)
    {
        count = 0;
    }
    for (i = 0; i < count; i++)
    {
        needed += sizeof(PORT_INFO_1) + strlen(names[i]->d_name) + 2;
    }
    *pcbNeeded = needed;

    fits = pPorts != NULL && cbBuf >= needed;
    if (fits)
    {
        PORT_INFO_1 *ports = (PORT_INFO_1 *)pPorts;
        char *text = (char *)(ports + count);
        for (i = 0; i < count; i++)
        {
            ports[i].pName = text;
            strcpy(text, names[i]->d_name);
            strcat(text, ":");
            text += strlen(text) + 1;
        }
        *pcReturned = count;
    }
    for (i = 0; i < count; i++)
    {
        free(names[i]);
    }
    free(names);
    return fits;
}
