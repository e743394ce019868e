/* Stand-in for a serial port's modem lines, for trying the tool's RS-232C connection on a socat pty.
   A pty has no modem lines, so Mono's SerialPort.Open() fails on it ("Inappropriate ioctl for
   device"). Loaded with LD_PRELOAD for that run only, this keeps the lines in memory and answers
   TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC where the pty refuses them; every other call goes through.
   Build: gcc -shared -fPIC -o /tmp/ptymodem.so stubs/ptymodem.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CAR;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    int *arg = va_arg(ap, int *);
    va_end(ap);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real_ioctl(fd, request, arg);
    if (r == 0)
        return r;
    switch (request) {
    case TIOCMGET: *arg = lines; return 0;
    case TIOCMSET: lines = *arg; return 0;
    case TIOCMBIS: lines |= *arg; return 0;
    case TIOCMBIC: lines &= ~*arg; return 0;
    }
    return r;
}
