/*
 * ptyshim: loaded with LD_PRELOAD into the program (and the test host) so that Mono's SerialPort can
 * open the reader stand-in's pseudo-terminal. A pty has no modem lines, so setting DTR/RTS fails with
 * "Inappropriate ioctl for device"; this ioctl() calls the real one and, where that fails for the
 * modem-line requests only, answers success (no lines set).
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl) real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result < 0 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET) *(int *)arg = 0;
        return 0;
    }
    return result;
}
