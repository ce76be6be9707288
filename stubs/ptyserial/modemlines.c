/*
 * Stand-in for a serial device's modem lines, for running the serial device over a pty pair.
 *
 * A pseudo-terminal pair made by socat stands in for the serial cable and the device at its other
 * end, but a pty has no modem lines (DTR, RTS, CTS, DSR, CD): the kernel answers TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC on it with ENOTTY, and Mono's SerialPort.Open reads and sets those lines,
 * so it throws "Inappropriate ioctl for device". Preloaded (LD_PRELOAD) into the program that opens
 * the pty, this keeps the line state of each such descriptor itself where the kernel refuses, and
 * hands every other request to the C library unchanged.
 *
 * Build: gcc -shared -fPIC -o libmodemlines.so modemlines.c -ldl (README: Connectivity)
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

#define MAX_FDS 4096

static int lines[MAX_FDS];

int ioctl(int fd, unsigned long request, ...)
{
	static int (*next_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int rc;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!next_ioctl) {
		next_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	}
	rc = next_ioctl(fd, request, arg);
	if (rc != -1 || errno != ENOTTY || fd < 0 || fd >= MAX_FDS || arg == NULL) {
		return rc;
	}
	switch (request) {
	case TIOCMGET:
		*(int *)arg = lines[fd];
		return 0;
	case TIOCMSET:
		lines[fd] = *(int *)arg;
		return 0;
	case TIOCMBIS:
		lines[fd] |= *(int *)arg;
		return 0;
	case TIOCMBIC:
		lines[fd] &= ~*(int *)arg;
		return 0;
	default:
		return rc;
	}
}
