/* Stand-in for the Windows user32.dll calls VideoControl makes, for Mono on X11 (see README).
   Under Mono a Control's Handle is its X window id. There is no taskbar, so FindWindow, ShowWindow
   and GetForegroundWindow do nothing and return 0. */
#include <X11/Xlib.h>

typedef struct { int x, y; } POINT;

/* The deepest mapped X window at the screen point p, or 0 where only the root window is. */
Window WindowFromPoint(POINT p)
{
    static Display *display;
    if (!display && !(display = XOpenDisplay(NULL)))
        return 0;
    Window root = DefaultRootWindow(display), window = root, child;
    int x, y;
    while (XTranslateCoordinates(display, root, window, p.x, p.y, &x, &y, &child) && child != None)
        window = child;
    return window == root ? 0 : window;
}

void *GetForegroundWindow(void) { return 0; }

int ShowWindow(int hwnd, int nCmdShow) { return 0; }

int FindWindow(const char *lpClassName, const char *lpWindowName) { return 0; }
