/*
 * Stand-in for a serial port driver, loaded with LD_PRELOAD: lets Mono open a pseudo-terminal (the
 * stand-in scanner made by socat) as a serial port. Opening a port sets DTR and RTS through ioctl
 * TIOCMGET and TIOCMSET, which a pseudo-terminal refuses with ENOTTY; when the real call fails so,
 * those two requests succeed here, TIOCMGET reporting no lines set. Every other call is the real one.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int ret;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (real_ioctl == NULL)
    {
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    }
    ret = real_ioctl(fd, request, arg);
    if (ret == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET)
        {
            *(int *)arg = 0;
        }
        return 0;
    }
    return ret;
}
