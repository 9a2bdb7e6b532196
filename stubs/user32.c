/*
 * Stand-in for the five calls of Windows' user32.dll that ScreenSaverForm's preview makes
 * (SetParent, GetWindowLong, SetWindowLong, GetClientRect, IsWindow), for Mono on X11, where a
 * form's Handle is its X client window id. Built to libuser32.so beside WordClock.exe, where
 * Mono finds it for DllImport("user32.dll"). It keeps its own connection to the X server.
 */
#include <X11/Xlib.h>
#include <stdint.h>

typedef struct { int32_t left, top, right, bottom; } RECT;

static Display *display;
static int failed;

static Display *get_display(void)
{
    if (display == NULL) display = XOpenDisplay(NULL);
    return display;
}

static int note_error(Display *d, XErrorEvent *e)
{
    (void)d;
    (void)e;
    failed = 1;
    return 0;
}

/* XSetErrorHandler is process-wide and Mono has its own, so ours is set only around one call. */
static int window_size(Window w, int *width, int *height)
{
    XWindowAttributes attributes;
    int (*old)(Display *, XErrorEvent *);
    Display *d = get_display();
    if (d == NULL || w == 0) return 0;
    XSync(d, False);
    failed = 0;
    old = XSetErrorHandler(note_error);
    if (!XGetWindowAttributes(d, w, &attributes)) failed = 1;
    XSync(d, False);
    XSetErrorHandler(old);
    if (failed) return 0;
    *width = attributes.width;
    *height = attributes.height;
    return 1;
}

/* Moves the window that frames child (the X parent of Mono's client window) into parent, at 0,0.
 * Gives the root window as the previous parent, or 0 when child is no window. */
intptr_t SetParent(intptr_t child, intptr_t parent)
{
    Window root, frame, *children = NULL;
    unsigned int count;
    int (*old)(Display *, XErrorEvent *);
    Display *d = get_display();
    if (d == NULL) return 0;
    XSync(d, False);
    failed = 0;
    old = XSetErrorHandler(note_error);
    if (!XQueryTree(d, (Window)child, &root, &frame, &children, &count)) failed = 1;
    if (children != NULL) XFree(children);
    if (!failed) XReparentWindow(d, frame, (Window)parent, 0, 0);
    XSync(d, False);
    XSetErrorHandler(old);
    return failed ? 0 : (intptr_t)root;
}

/* No window styles exist here: each window and index keeps the value set last. */
#define MAX_LONGS 64
static struct { intptr_t window; int index; int32_t value; } longs[MAX_LONGS];
static int long_count;

int32_t GetWindowLong(intptr_t window, int index)
{
    int i;
    for (i = 0; i < long_count; i++)
        if (longs[i].window == window && longs[i].index == index) return longs[i].value;
    return 0;
}

int32_t SetWindowLong(intptr_t window, int index, int32_t value)
{
    int i;
    int32_t previous;
    for (i = 0; i < long_count; i++) {
        if (longs[i].window == window && longs[i].index == index) {
            previous = longs[i].value;
            longs[i].value = value;
            return previous;
        }
    }
    if (long_count == MAX_LONGS) return 0;
    longs[long_count].window = window;
    longs[long_count].index = index;
    longs[long_count].value = value;
    long_count++;
    return 0;
}

int GetClientRect(intptr_t window, RECT *rect)
{
    int width, height;
    if (!window_size((Window)window, &width, &height)) return 0;
    rect->left = 0;
    rect->top = 0;
    rect->right = width;
    rect->bottom = height;
    return 1;
}

int IsWindow(intptr_t window)
{
    int width, height;
    return window_size((Window)window, &width, &height);
}
