/* Stand-in for Windows' user32.dll (no Windows here): the calls the game makes, answering as
   Windows does on a desktop where no window has the title or class asked for. Built with gcc into
   a library named user32.dll beside the program, where the .NET runtime looks for it. */
#include <stdint.h>
#include <stddef.h>

typedef int (*EnumWindowsProc)(void *hwnd, intptr_t lparam);

/* No window matches: NULL. */
void *FindWindow(const void *className, const void *windowName) { return NULL; }

/* A NULL or unknown window can't take a title: FALSE. */
int SetWindowText(void *hwnd, const void *text) { return 0; }

/* The thread owns no windows: the callback is never called, and the result is FALSE. */
int EnumThreadWindows(uint32_t threadId, EnumWindowsProc callback, intptr_t lparam) { return 0; }

/* An invalid window: FALSE, and the rectangle is left as it was. */
int GetWindowRect(void *hwnd, void *rect) { return 0; }
int IsWindowVisible(void *hwnd) { return 0; }

/* An invalid window: 0 characters copied. */
int GetClassName(void *hwnd, void *buffer, int maxCount) { return 0; }
int GetWindowTextLength(void *hwnd) { return 0; }
int GetWindowText(void *hwnd, void *buffer, int maxCount) { return 0; }
