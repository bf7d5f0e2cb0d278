/* Stand-in for the Windows console calls in Program.Main (kernel32 GetConsoleWindow, user32
 * GetSystemMenu and DeleteMenu). There is no console window or window menu here, so they return
 * null or 0 and do nothing. Built as libuser32.so and preloaded into mono (see README). */
#include <stddef.h>

void *GetConsoleWindow(void) { return NULL; }

void *GetSystemMenu(void *hWnd, int bRevert) { return NULL; }

int DeleteMenu(void *hMenu, int nPosition, int wFlags) { return 0; }
