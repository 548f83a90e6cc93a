/* Stand-in for the Windows DLL calls on the start path (kernel32 SetDllDirectory/AddDllDirectory,
   user32 GetActiveWindow/SetWindowText), so that Game.OnBeforeSceneLoad runs past them on Linux as on Windows. */
#include <stddef.h>

static const void *directory;

int SetDllDirectoryW(const void *path) { directory = path; return 1; }
int SetDllDirectory(const void *path) { return SetDllDirectoryW(path); }
int AddDllDirectory(const void *path) { directory = path; return 1; }
void *GetActiveWindow(void) { return NULL; }
int SetWindowText(void *window, const char *text) { return window != NULL; }
