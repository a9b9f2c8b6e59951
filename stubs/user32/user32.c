/* Stand-in for the Windows desktop's user32.dll: Wallpaper.Set calls SystemParametersInfo to set the desktop
   wallpaper. Built into libuser32.so, where Mono's DllImport("user32.dll") finds it; it prints the path. */
#include <stdio.h>

int SystemParametersInfo(int uAction, int uParam, const char *lpvParam, int fuWinIni)
{
    printf("Desktop: wallpaper set to %s\n", lpvParam);
    fflush(stdout);
    return 1;
}
