/*
 * Stand-in for the Windows screensaver host's preview (the small monitor picture of the Screen
 * Saver Settings page), for X11. It opens a window holding a 152x112 box, runs the command it is
 * given with "/p <box window id>" added, and closes on a key press or after -t seconds. It then
 * waits for the command and exits with its exit code.
 *
 *   preview-host [-t seconds] command [arguments...]
 */
#include <X11/Xlib.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/select.h>
#include <sys/wait.h>
#include <time.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    int first = 1, seconds = 0, status = 0, running = 1;
    char id[32];
    char **command;
    Display *d;
    Window root, window, box, parent, *children = NULL;
    unsigned int count, i;
    pid_t pid;
    time_t end;

    if (argc > 2 && strcmp(argv[1], "-t") == 0) {
        seconds = atoi(argv[2]);
        first = 3;
    }
    if (first >= argc) {
        fprintf(stderr, "usage: preview-host [-t seconds] command [arguments...]\n");
        return 2;
    }
    d = XOpenDisplay(NULL);
    if (d == NULL) {
        fprintf(stderr, "preview-host: cannot open the display\n");
        return 1;
    }
    root = DefaultRootWindow(d);
    window = XCreateSimpleWindow(d, root, 0, 0, 200, 160, 0, 0, 0x808080);
    box = XCreateSimpleWindow(d, window, 24, 24, 152, 112, 0, 0, 0x000000);
    XStoreName(d, window, "Preview");
    XSelectInput(d, window, KeyPressMask);
    XMapWindow(d, box);
    XMapWindow(d, window);
    XSync(d, False);

    snprintf(id, sizeof id, "%lu", (unsigned long)box);
    command = calloc(argc - first + 3, sizeof *command);
    for (i = 0; i < (unsigned int)(argc - first); i++) command[i] = argv[first + i];
    command[i++] = "/p";
    command[i] = id;
    pid = fork();
    if (pid == 0) {
        execvp(command[0], command);
        perror("preview-host");
        _exit(127);
    }

    end = time(NULL) + seconds;
    while (running) {
        fd_set fds;
        struct timeval wait = { 0, 100000 };
        while (XPending(d)) {
            XEvent e;
            XNextEvent(d, &e);
            if (e.type == KeyPress) running = 0;
        }
        if (seconds > 0 && time(NULL) >= end) running = 0;
        if (!running) break;
        FD_ZERO(&fds);
        FD_SET(ConnectionNumber(d), &fds);
        select(ConnectionNumber(d) + 1, &fds, NULL, NULL, &wait);
    }

    /* A window destroyed along with a foreign parent leaves Mono's message loop running, so the
     * box's children go back to the root window first; the preview's own watch then closes it. */
    if (XQueryTree(d, box, &root, &parent, &children, &count)) {
        for (i = 0; i < count; i++) {
            XUnmapWindow(d, children[i]);
            XReparentWindow(d, children[i], root, 0, 0);
        }
        if (children != NULL) XFree(children);
    }
    XDestroyWindow(d, window);
    XCloseDisplay(d);

    if (pid < 0 || waitpid(pid, &status, 0) < 0) return 1;
    return WIFEXITED(status) ? WEXITSTATUS(status) : 1;
}
