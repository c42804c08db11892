/* Stand-in for shell32's SHGetSpecialFolderPath on Linux, built as libshell32.so into the app
   folder: every special folder is the one named by GALVALOR_ALLUSERS_DIR (empty when unset). */
#include <stdlib.h>
#include <string.h>

int SHGetSpecialFolderPath(void *owner, char *path, int folder, int create)
{
    const char *dir = getenv("GALVALOR_ALLUSERS_DIR");
    (void)owner; (void)folder; (void)create;
    path[0] = '\0';
    if (!dir) return 0;
    strncat(path, dir, 259);
    return 1;
}
