/* Stand-in for a serial port's driver, for a pseudo-terminal (socat's pty) used as the
 * Sensor Stick's port. Loaded with LD_PRELOAD, it answers the four ioctls that a pty
 * refuses and Mono's SerialPort needs to open a port: TIOCMGET and TIOCMSET (modem lines,
 * none set) and TIOCGSERIAL and TIOCSSERIAL (serial info with a non-zero baud_base, used
 * for the custom 128000 baud). Every other call, and these on anything else, goes on to
 * the real ioctl. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <string.h>
#include <unistd.h>
#include <sys/ioctl.h>
#include <linux/serial.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int r;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real)
		real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real(fd, request, arg);
	if (r != -1 || errno != ENOTTY || !isatty(fd))
		return r;
	switch (request) {
	case TIOCMGET:
		*(int *)arg = 0;
		return 0;
	case TIOCGSERIAL:
		memset(arg, 0, sizeof(struct serial_struct));
		((struct serial_struct *)arg)->type = PORT_16550A;
		((struct serial_struct *)arg)->baud_base = 115200;
		return 0;
	case TIOCMSET:
	case TIOCSSERIAL:
		return 0;
	}
	errno = ENOTTY;
	return r;
}
