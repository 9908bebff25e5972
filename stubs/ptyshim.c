/* Stand-in helper for the drive stand-in (stubs/tsic184.py): an LD_PRELOAD library.
 * Mono's SerialPort.Open sets the modem lines with ioctl TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC,
 * which a pseudo-terminal refuses with ENOTTY. This answers just those four requests with
 * success (no lines set) and hands every other request on to the C library.
 * Build: gcc -shared -fPIC -o stubs/ptyshim.so stubs/ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (request == TIOCMGET) {
        if (arg)
            *(int *)arg = 0;
        return 0;
    }
    if (request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
        return 0;
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
