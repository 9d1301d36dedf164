/* Stand-in for the Windows Kernel32 functions that LibraryManager imports (LoadLibrary, FreeLibrary,
 * SetDllDirectory), over dlopen and dlclose. The build makes it as Kernel32.dll.so and libkernel32.dll.so,
 * two copies that the runtime loads apart, so the directory is kept in the process environment, which
 * both share. */
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DLL_DIRECTORY_VARIABLE "KERNEL32_STUB_DLL_DIRECTORY"

/* A name with no '/' is looked for first in the directory that SetDllDirectory set, then as dlopen finds it. */
void *LoadLibrary(const char *path)
{
    void *handle = NULL;
    const char *directory = getenv(DLL_DIRECTORY_VARIABLE);

    if (path != NULL && strchr(path, '/') == NULL && directory != NULL)
    {
        size_t length = strlen(directory) + strlen(path) + 2;
        char *fullPath = malloc(length);

        if (fullPath != NULL)
        {
            snprintf(fullPath, length, "%s/%s", directory, path);
            handle = dlopen(fullPath, RTLD_NOW);
            free(fullPath);
        }
    }
    if (handle == NULL && path != NULL)
    {
        handle = dlopen(path, RTLD_NOW);
    }
    return handle;
}

int FreeLibrary(void *handle)
{
    return handle != NULL && dlclose(handle) == 0;
}

/* A null or empty path forgets the directory. */
int SetDllDirectory(const char *path)
{
    if (path != NULL && path[0] != '\0')
    {
        setenv(DLL_DIRECTORY_VARIABLE, path, 1);
    }
    else
    {
        unsetenv(DLL_DIRECTORY_VARIABLE);
    }
    return 1;
}
