/*
 * Stand-in for the kernel32/user32 entries that 004_Sumo P/Invokes
 * (Support/DataManipulation/NativeMethods.cs), for running under Mono on Linux.
 * Mapped with <dllmap> in 004_Sumo/app.config; built with gcc as libw32shim.so.
 *
 * LoadLibrary/GetProcAddress/FreeLibrary work over dlopen/dlsym/dlclose. A bare file name
 * is looked for in the program's folder (the folder this shim lies in), then in the current
 * folder, then on the loader's search path, as Windows looks in the application folder first.
 * GetShortPathName: Linux has no 8.3 names, so the short name of an existing path is the path
 * itself; a missing path fails like on Windows (0, last error set).
 * SetErrorMode/SetThreadExecutionState keep the process-wide value and return the previous one.
 * The window calls (SendMessage, ShowWindow, SetWindowPos) get Mono WinForms handles, which
 * are no native windows: they do nothing and return what Windows returns for an unhandled
 * message / a window that was hidden / a done move.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

static char *program_folder(void)
{
    Dl_info info;
    static char dir[PATH_MAX];
    if (dladdr((void *)&program_folder, &info) && info.dli_fname) {
        char *slash;
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        slash = strrchr(dir, '/');
        if (slash) {
            *slash = 0;
            return dir;
        }
    }
    return NULL;
}

/* Windows takes both separators; turns a copy of the path into a Linux one. */
static void to_slashes(char *dst, size_t size, const char *src)
{
    size_t i;
    for (i = 0; src[i] && i + 1 < size; i++)
        dst[i] = src[i] == '\\' ? '/' : src[i];
    dst[i] = 0;
}

EXPORT void *LoadLibrary(const char *name)
{
    char path[PATH_MAX], file[PATH_MAX];
    void *h;
    const char *dir;
    if (name == NULL)
        return NULL;
    to_slashes(file, sizeof file, name);
    if (strchr(file, '/') == NULL) {
        dir = program_folder();
        if (dir) {
            snprintf(path, sizeof path, "%s/%s", dir, file);
            if (access(path, F_OK) == 0)
                return dlopen(path, RTLD_NOW | RTLD_LOCAL);
        }
        if (access(file, F_OK) == 0) {
            snprintf(path, sizeof path, "./%s", file);
            return dlopen(path, RTLD_NOW | RTLD_LOCAL);
        }
    }
    h = dlopen(file, RTLD_NOW | RTLD_LOCAL);
    if (h == NULL)
        fprintf(stderr, "LoadLibrary(%s): %s\n", name, dlerror());
    return h;
}

EXPORT void *GetProcAddress(void *module, const char *name)
{
    if (module == NULL || name == NULL)
        return NULL;
    dlerror();
    return dlsym(module, name);
}

EXPORT int FreeLibrary(void *module)
{
    if (module == NULL)
        return 0;
    return dlclose(module) == 0;
}

static unsigned int error_mode = 0;

EXPORT unsigned int SetErrorMode(unsigned int mode)
{
    unsigned int old = error_mode;
    error_mode = mode;
    return old;
}

#define ES_CONTINUOUS 0x80000000u
static unsigned int execution_state = ES_CONTINUOUS;

EXPORT unsigned int SetThreadExecutionState(unsigned int flags)
{
    unsigned int old = execution_state;
    if (flags & ES_CONTINUOUS)
        execution_state = flags;
    return old;
}

EXPORT int GetShortPathName(const char *longPath, char *shortPath, int bufSize)
{
    char path[PATH_MAX];
    struct stat st;
    int len;
    if (longPath == NULL) {
        errno = EINVAL;
        return 0;
    }
    to_slashes(path, sizeof path, longPath);
    if (stat(path, &st) != 0)
        return 0; /* errno holds the reason, read back as the last error */
    len = (int)strlen(longPath);
    if (shortPath == NULL || bufSize <= len)
        return len + 1;
    memcpy(shortPath, longPath, (size_t)len + 1);
    return len;
}

EXPORT intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}

EXPORT int ShowWindow(void *hWnd, int cmdShow)
{
    (void)hWnd; (void)cmdShow;
    return 0;
}

EXPORT int SetWindowPos(int hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, unsigned int flags)
{
    (void)hWnd; (void)hWndInsertAfter; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
    return 1;
}
