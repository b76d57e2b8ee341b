/* Stand-in for the serial unit's modem lines, loaded with LD_PRELOAD.
 * A pseudo-terminal refuses TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC with ENOTTY, which makes
 * Mono's SerialPort.Open fail; where a tty refuses one of them, the lines kept here answer it.
 * Every other call, and every call that the tty answers, passes through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *arg = va_arg(args, void *);
    va_end(args);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = real(fd, request, arg);
    if (result != -1 || errno != ENOTTY || !isatty(fd))
        return result;
    int *bits = arg;
    switch (request)
    {
    case TIOCMGET:
        *bits = lines;
        return 0;
    case TIOCMSET:
        lines = *bits;
        return 0;
    case TIOCMBIS:
        lines |= *bits;
        return 0;
    case TIOCMBIC:
        lines &= ~*bits;
        return 0;
    }
    return result;
}
