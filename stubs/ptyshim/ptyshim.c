/* Stands in for a serial port's modem lines and output queue on a pseudo-terminal (LD_PRELOAD for Mono's SerialPort). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

static int (*real_ioctl)(int, unsigned long, void *);

/* A tty without modem lines: a pty. */
static int is_pty(int fd)
{
    int m;
    if (!real_ioctl) real_ioctl = dlsym(RTLD_NEXT, "ioctl");
    return isatty(fd) && real_ioctl(fd, TIOCMGET, &m) < 0 && errno == ENOTTY;
}

int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl) real_ioctl = dlsym(RTLD_NEXT, "ioctl");
    int r = real_ioctl(fd, request, arg);
    if (r < 0 && errno == ENOTTY && isatty(fd)
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        /* Lines read as DTR, RTS, CTS, DSR and carrier up; setting them succeeds. */
        if (request == TIOCMGET) *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        return 0;
    }
    return r;
}

/* A UART's output queue leaves at once; a pty's waits for the reader, so dropping it would lose
   whole commands. The output flush is therefore skipped on a pty. */
int tcflush(int fd, int queue)
{
    static int (*real_tcflush)(int, int);
    if (!real_tcflush) real_tcflush = dlsym(RTLD_NEXT, "tcflush");
    if (queue == TCOFLUSH && is_pty(fd)) return 0;
    if (queue == TCIOFLUSH && is_pty(fd)) queue = TCIFLUSH;
    return real_tcflush(fd, queue);
}
