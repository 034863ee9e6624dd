/* Stand-in for a serial line's modem control lines: a pseudo-terminal has none, so Mono's
   SerialPort.Open fails there. Loaded with LD_PRELOAD, it answers TIOCMGET and TIOCMSET as a
   line with no modem bits set when the real ioctl says ENOTTY; every other call passes through. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int re = real_ioctl(fd, request, arg);
    if (re == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return re;
}
