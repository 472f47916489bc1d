/* Stand-in for user32.dll on X11: the window metrics, placement and long values that the meter calls. */
#include <stdlib.h>
#include <X11/Xlib.h>

static Display *display;

static Display *openDisplay(void) {
    if (display == NULL) {
        display = XOpenDisplay(NULL);
    }
    return display;
}

int GetSystemMetrics(int index) {
    Window root;
    int x, y;
    unsigned int width, height, border, depth;
    Display *d = openDisplay();
    XGetGeometry(d, DefaultRootWindow(d), &root, &x, &y, &width, &height, &border, &depth);
    return index == 0 ? (int)width : index == 1 ? (int)height : 0;
}

int SetWindowPos(void *hwnd, int insertAfter, int x, int y, int cx, int cy, unsigned int flags) {
    Window window = (Window)hwnd, root, parent, *children;
    unsigned int count;
    Display *d = openDisplay();
    while (XQueryTree(d, window, &root, &parent, &children, &count) && parent != root) {
        XFree(children);
        window = parent;
    }
    XFree(children);
    XMoveResizeWindow(d, window, x, y, cx, cy);
    XSync(d, False);
    return 1;
}

static struct { void *hwnd; int index; int value; } longs[64];

static int findLong(void *hwnd, int index) {
    int i;
    for (i = 0; i < 64 && longs[i].hwnd != NULL; i++) {
        if (longs[i].hwnd == hwnd && longs[i].index == index) {
            break;
        }
    }
    longs[i % 64].hwnd = hwnd;
    longs[i % 64].index = index;
    return i % 64;
}

int GetWindowLongW(void *hwnd, int index) {
    return longs[findLong(hwnd, index)].value;
}

int SetWindowLongW(void *hwnd, int index, int value) {
    int i = findLong(hwnd, index), previous = longs[i].value;
    longs[i].value = value;
    return previous;
}
