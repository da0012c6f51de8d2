/*
 * Stand-in for the Windows functions three parts of Matrix.dll call, mapped to this library
 * (libWin32.so) by the <dllmap> entries in Matrix.dll.config (stubs/PviCom/Matrix.dll.config):
 *
 * - kernel32 serial port functions of util/Win32Com.cs (CommPort): CreateFile, CloseHandle,
 *   Get/SetCommTimeouts, Get/SetCommState, ReadFile, WriteFile, PurgeComm, EscapeCommFunction,
 *   GetCommModemStatus, FlushFileBuffers, over a Linux serial device. "\\.\COMn" opens the device
 *   named by the environment variable COMn, else /dev/ttyS<n-1> (COM1 is /dev/ttyS0). The handle is
 *   the file descriptor; a failure leaves the Windows error code in errno, which Mono keeps for
 *   Marshal.GetLastWin32Error (SetLastError = true). Reads follow the COMMTIMEOUTS; writes block.
 * - mpr.dll of util/Win32/NetworkDrive.cs: WNetAddConnection2/3 and WNetCancelConnection2 keep the
 *   connections of this process (local name -> remote name; no server is reached): a local name in
 *   use answers ERROR_ALREADY_ASSIGNED (85), an unknown one on cancel ERROR_NOT_CONNECTED (2250), a
 *   remote name not of the form \\server\share ERROR_BAD_NET_NAME (67). WNetConnectionDialog and
 *   WNetDisconnectDialog show no dialog and answer ERROR_CANCELLED (1223).
 * - shell32 SHFileOperation of util/Win32/ShellApi.cs (IO.DeleteFileToRecycleBin): FO_DELETE with
 *   FOF_ALLOWUNDO moves the files to the freedesktop trash ($XDG_DATA_HOME/Trash, else
 *   ~/.local/share/Trash: files/ and info/<name>.trashinfo); without it they are deleted.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))

/* ---- serial port (kernel32) ---- */

typedef struct { uint32_t ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant,
	WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant; } COMMTIMEOUTS;
typedef struct { int32_t DCBlength, BaudRate; uint32_t Flags; uint16_t wReserved, XonLim, XoffLim;
	uint8_t ByteSize, Parity, StopBits; char XonChar, XoffChar, ErrorChar, EofChar, EvtChar;
	uint16_t wReserved1; } DCB;

#define MAXFD 1024
static COMMTIMEOUTS tmo[MAXFD];
static const int bauds[][2] = { {110, B110}, {300, B300}, {600, B600}, {1200, B1200}, {2400, B2400},
	{4800, B4800}, {9600, B9600}, {19200, B19200}, {38400, B38400}, {57600, B57600},
	{115200, B115200}, {230400, B230400}, {460800, B460800}, {921600, B921600} };
#define NBAUDS (int)(sizeof(bauds) / sizeof(bauds[0]))

static int fail(int nWinError) { errno = nWinError; return 0; }
static intptr_t badhandle(int nWinError) { errno = nWinError; return -1; }
static int winerr(void) { return errno == ENOENT ? 2 : errno == EINVAL || errno == ENOTTY ? 87 : 5; }
static int isport(intptr_t h) { return h >= 0 && h < MAXFD; }
static long long ms_now(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return t.tv_sec * 1000LL + t.tv_nsec / 1000000; }

/* lpFileName: UTF-16 (CharSet.Unicode), "\\.\COMn" or "COMn". */
API intptr_t CreateFile(const uint16_t *lpFileName, uint32_t dwDesiredAccess, uint32_t dwShareMode,
	void *lpSecurityAttributes, uint32_t dwCreationDisposition, uint32_t dwFlags, void *hTemplate)
{
	char name[64], dev[32]; int i, fd, mode;
	for (i = 0; lpFileName[i] && i < 63; i++) name[i] = (char)lpFileName[i];
	name[i] = 0;
	const char *com = strncmp(name, "\\\\.\\", 4) == 0 ? name + 4 : name, *path;
	if (strncasecmp(com, "COM", 3) != 0 || atoi(com + 3) < 1) return badhandle(2);
	if (!(path = getenv(com))) { snprintf(dev, sizeof dev, "/dev/ttyS%d", atoi(com + 3) - 1); path = dev; }
	mode = (dwDesiredAccess & 0xC0000000) == 0xC0000000 ? O_RDWR : (dwDesiredAccess & 0x40000000) ? O_WRONLY : O_RDONLY;
	if ((fd = open(path, mode | O_NOCTTY)) < 0) return badhandle(winerr());
	if (fd >= MAXFD) { close(fd); return badhandle(4); }
	if (dwShareMode == 0) ioctl(fd, TIOCEXCL);	/* no other open of the device (except by root) */
	memset(&tmo[fd], 0, sizeof tmo[fd]);
	return fd;
}

API int CloseHandle(intptr_t h) { return close((int)h) == 0 ? 1 : fail(6); }

API int GetCommTimeouts(intptr_t h, COMMTIMEOUTS *t) { if (!isport(h)) return fail(6); *t = tmo[h]; return 1; }

API int SetCommTimeouts(intptr_t h, const COMMTIMEOUTS *t) { if (!isport(h)) return fail(6); tmo[h] = *t; return 1; }

API int GetCommState(intptr_t h, DCB *d)
{
	struct termios tio; int i;
	if (tcgetattr((int)h, &tio) < 0) return fail(winerr());
	d->DCBlength = sizeof(DCB);
	for (i = 0; i < NBAUDS; i++) if ((speed_t)bauds[i][1] == cfgetospeed(&tio)) d->BaudRate = bauds[i][0];
	d->ByteSize = (tio.c_cflag & CSIZE) == CS5 ? 5 : (tio.c_cflag & CSIZE) == CS6 ? 6 : (tio.c_cflag & CSIZE) == CS7 ? 7 : 8;
	d->Parity = !(tio.c_cflag & PARENB) ? 0 : (tio.c_cflag & CMSPAR) ? ((tio.c_cflag & PARODD) ? 3 : 4) : (tio.c_cflag & PARODD) ? 1 : 2;
	d->StopBits = (tio.c_cflag & CSTOPB) ? 2 : 0;
	d->Flags = 1 | ((tio.c_iflag & INPCK) ? 0x2 : 0) | ((tio.c_cflag & CRTSCTS) ? 0x4 : 0)
		| ((tio.c_iflag & IXON) ? 0x100 : 0) | ((tio.c_iflag & IXOFF) ? 0x200 : 0);
	d->XonChar = tio.c_cc[VSTART];
	d->XoffChar = tio.c_cc[VSTOP];
	return 1;
}

API int SetCommState(intptr_t h, const DCB *d)
{
	struct termios tio; int i, bits;
	if (tcgetattr((int)h, &tio) < 0) return fail(winerr());
	for (i = 0; i < NBAUDS && bauds[i][0] != d->BaudRate; i++) ;
	if (i == NBAUDS || d->ByteSize < 5 || d->ByteSize > 8 || d->Parity > 4 || d->StopBits > 2) return fail(87);
	cfmakeraw(&tio);
	cfsetspeed(&tio, bauds[i][1]);
	tio.c_cflag = (tio.c_cflag & ~(CSIZE | PARENB | PARODD | CMSPAR | CSTOPB | CRTSCTS)) | CLOCAL | CREAD
		| (d->ByteSize == 5 ? CS5 : d->ByteSize == 6 ? CS6 : d->ByteSize == 7 ? CS7 : CS8)
		| (d->Parity ? PARENB : 0) | (d->Parity == 1 || d->Parity == 3 ? PARODD : 0) | (d->Parity >= 3 ? CMSPAR : 0)
		| (d->StopBits ? CSTOPB : 0) | ((d->Flags & 0x4) ? CRTSCTS : 0);
	tio.c_iflag |= ((d->Flags & 0x2) ? INPCK : 0) | ((d->Flags & 0x100) ? IXON : 0) | ((d->Flags & 0x200) ? IXOFF : 0);
	tio.c_cc[VSTART] = d->XonChar;
	tio.c_cc[VSTOP] = d->XoffChar;
	tio.c_cc[VMIN] = 0;
	tio.c_cc[VTIME] = 0;
	if (tcsetattr((int)h, TCSANOW, &tio) < 0) return fail(winerr());
	/* DTR and RTS on for fDtrControl / fRtsControl enable (1); a pseudo-terminal has no such lines */
	bits = TIOCM_DTR;
	ioctl((int)h, ((d->Flags >> 4) & 3) == 1 ? TIOCMBIS : TIOCMBIC, &bits);
	bits = TIOCM_RTS;
	ioctl((int)h, ((d->Flags >> 12) & 3) == 1 ? TIOCMBIS : TIOCMBIC, &bits);
	return 1;
}

/* Windows' rules: done when all bytes are read, when the total timeout (multiplier * bytes +
   constant; none if both are 0) runs out, or when the gap after a byte exceeds the interval
   timeout (none if 0); interval MAXDWORD with no total timeout returns what is there at once. */
API int ReadFile(intptr_t h, uint8_t *buf, uint32_t n, uint32_t *pRead, void *lpOverlapped)
{
	COMMTIMEOUTS t; uint32_t got = 0; long long end, wait; ssize_t r; struct pollfd p = { (int)h, POLLIN, 0 };
	*pRead = 0;
	if (!isport(h)) return fail(6);
	t = tmo[h];
	int total = t.ReadTotalTimeoutMultiplier || t.ReadTotalTimeoutConstant;
	int now_only = t.ReadIntervalTimeout == 0xFFFFFFFF && !total;
	end = ms_now() + (long long)t.ReadTotalTimeoutMultiplier * n + t.ReadTotalTimeoutConstant;
	while (got < n) {
		wait = now_only ? 0 : total ? end - ms_now() : -1;
		if (got > 0 && t.ReadIntervalTimeout && !now_only && (wait < 0 || wait > t.ReadIntervalTimeout)) wait = t.ReadIntervalTimeout;
		if (total && wait < 0) wait = 0;
		r = poll(&p, 1, (int)wait);
		if (r < 0 && errno == EINTR) continue;
		if (r <= 0) break;
		if ((r = read((int)h, buf + got, n - got)) < 0) { if (errno == EINTR || errno == EAGAIN) continue; *pRead = got; return fail(winerr()); }
		if (r == 0) break;
		got += (uint32_t)r;
	}
	*pRead = got;
	return 1;
}

API int WriteFile(intptr_t h, const uint8_t *buf, uint32_t n, uint32_t *pWritten, void *lpOverlapped)
{
	ssize_t r; *pWritten = 0;
	while (*pWritten < n) {
		if ((r = write((int)h, buf + *pWritten, n - *pWritten)) < 0) { if (errno == EINTR) continue; return fail(winerr()); }
		*pWritten += (uint32_t)r;
	}
	return 1;
}

API int FlushFileBuffers(intptr_t h) { return tcdrain((int)h) == 0 ? 1 : fail(winerr()); }

/* PURGE_TXCLEAR 4, PURGE_RXCLEAR 8; the abort flags (1, 2) have no pending overlapped I/O here. */
API int PurgeComm(intptr_t h, uint32_t dwFlags)
{
	int q = (dwFlags & 4) && (dwFlags & 8) ? TCIOFLUSH : (dwFlags & 4) ? TCOFLUSH : (dwFlags & 8) ? TCIFLUSH : -1;
	return q < 0 || tcflush((int)h, q) == 0 ? 1 : fail(winerr());
}

/* SETXOFF 1, SETXON 2, SETRTS 3, CLRRTS 4, SETDTR 5, CLRDTR 6, SETBREAK 8, CLRBREAK 9 */
API int EscapeCommFunction(intptr_t h, uint32_t dwFunc)
{
	int bits = dwFunc <= 4 ? TIOCM_RTS : TIOCM_DTR, r;
	switch (dwFunc) {
	case 1: case 2: r = tcflow((int)h, dwFunc == 1 ? TCIOFF : TCION); break;
	case 3: case 5: r = ioctl((int)h, TIOCMBIS, &bits); break;
	case 4: case 6: r = ioctl((int)h, TIOCMBIC, &bits); break;
	case 8: case 9: r = ioctl((int)h, dwFunc == 8 ? TIOCSBRK : TIOCCBRK); break;
	default: return fail(87);
	}
	return r == 0 ? 1 : fail(winerr());
}

/* MS_CTS_ON 0x10, MS_DSR_ON 0x20, MS_RING_ON 0x40, MS_RLSD_ON 0x80 */
API int GetCommModemStatus(intptr_t h, uint32_t *pStat)
{
	int m; *pStat = 0;
	if (ioctl((int)h, TIOCMGET, &m) < 0) return fail(winerr());
	*pStat = ((m & TIOCM_CTS) ? 0x10 : 0) | ((m & TIOCM_DSR) ? 0x20 : 0) | ((m & TIOCM_RI) ? 0x40 : 0) | ((m & TIOCM_CD) ? 0x80 : 0);
	return 1;
}

/* ---- network drives (mpr.dll) ---- */

typedef struct { int32_t dwScope, dwType, dwDisplayType, dwUsage; char *lpLocalName, *lpRemoteName, *lpComment, *lpProvider; } NETRESOURCE;
typedef struct conn { char *local, *remote; struct conn *next; } conn;
static conn *conns;
static pthread_mutex_t connLock = PTHREAD_MUTEX_INITIALIZER;

static conn **findconn(const char *name)
{
	conn **pp;
	for (pp = &conns; *pp; pp = &(*pp)->next)
		if (strcasecmp(*(*pp)->local ? (*pp)->local : (*pp)->remote, name) == 0) break;
	return pp;
}

/* A connection without a local name is known by its remote name. */
API int WNetAddConnection2(NETRESOURCE *r, const char *lpPassword, const char *lpUserName, int dwFlags)
{
	const char *local = r->lpLocalName ? r->lpLocalName : "", *remote = r->lpRemoteName, *s;
	if (!remote || strncmp(remote, "\\\\", 2) != 0 || !(s = strchr(remote + 2, '\\')) || s == remote + 2 || !s[1]) return 67;
	if (*local && (strlen(local) != 2 || local[1] != ':' || !strchr("ABCDEFGHIJKLMNOPQRSTUVWXYZ", local[0] & ~0x20))) return 1200;
	pthread_mutex_lock(&connLock);
	int nResult = *findconn(*local ? local : remote) ? 85 : 0;
	if (nResult == 0) {
		conn *c = malloc(sizeof *c);
		c->local = strdup(local); c->remote = strdup(remote); c->next = conns; conns = c;
	}
	pthread_mutex_unlock(&connLock);
	return nResult;
}

API int WNetAddConnection3(int hwndOwner, NETRESOURCE *r, const char *lpPassword, const char *lpUserName, int dwFlags)
{
	return WNetAddConnection2(r, lpPassword, lpUserName, dwFlags);
}

API int WNetCancelConnection2(const char *lpName, int dwFlags, int fForce)
{
	conn **pp, *c;
	pthread_mutex_lock(&connLock);
	if ((c = *(pp = findconn(lpName ? lpName : ""))) != NULL) { *pp = c->next; free(c->local); free(c->remote); free(c); }
	pthread_mutex_unlock(&connLock);
	return c ? 0 : 2250;
}

API int WNetConnectionDialog(int hwnd, int dwType) { return 1223; }

API int WNetDisconnectDialog(int hwnd, int dwType) { return 1223; }

/* ---- recycle bin (shell32) ---- */

typedef struct { void *hwnd; uint32_t wFunc; const uint16_t *pFrom, *pTo; uint16_t fFlags; int32_t fAnyOperationsAborted;
	void *hNameMappings; const uint16_t *lpszProgressTitle; } SHFILEOPSTRUCT;

static void utf8(const uint16_t *s, char *out, size_t size)
{
	size_t o = 0; uint32_t c;
	for (; *s && o + 4 < size; s++) {
		c = *s;
		if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) { c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00); }
		if (c < 0x80) out[o++] = (char)c;
		else if (c < 0x800) { out[o++] = (char)(0xC0 | c >> 6); out[o++] = (char)(0x80 | (c & 0x3F)); }
		else if (c < 0x10000) { out[o++] = (char)(0xE0 | c >> 12); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
		else { out[o++] = (char)(0xF0 | c >> 18); out[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
	}
	out[o] = 0;
}

static int mkdirs(char *path)
{
	char *p;
	for (p = path + 1; *p; p++) if (*p == '/') { *p = 0; mkdir(path, 0700); *p = '/'; }
	return mkdir(path, 0700) == 0 || errno == EEXIST ? 0 : -1;
}

/* Moves across file systems by copying (a file; a folder must be on the trash's file system). */
static int move(const char *from, const char *to)
{
	char buf[65536]; ssize_t n; int in, out, ok;
	if (rename(from, to) == 0) return 0;
	if (errno != EXDEV || (in = open(from, O_RDONLY)) < 0) return -1;
	if ((out = open(to, O_WRONLY | O_CREAT | O_EXCL, 0600)) < 0) { close(in); return -1; }
	while ((n = read(in, buf, sizeof buf)) > 0 && write(out, buf, n) == n) ;
	ok = n == 0;
	close(in);
	if (close(out) != 0 || !ok) { unlink(to); errno = EIO; return -1; }
	return unlink(from);
}

static int totrash(const char *path)
{
	char trash[4096], files[4200], info[4200], dest[8400], infofile[8400], stamp[32];
	const char *base = strrchr(path, '/') ? strrchr(path, '/') + 1 : path, *xdg = getenv("XDG_DATA_HOME");
	struct stat st; FILE *f; time_t now = time(NULL); int i;
	if (lstat(path, &st) < 0) return -1;
	snprintf(trash, sizeof trash, xdg && *xdg ? "%s/Trash" : "%s/.local/share/Trash", xdg && *xdg ? xdg : getenv("HOME") ? getenv("HOME") : "/tmp");
	snprintf(files, sizeof files, "%s/files", trash);
	snprintf(info, sizeof info, "%s/info", trash);
	if (mkdirs(files) < 0 || mkdirs(info) < 0) return -1;
	/* a free name: <name>, <name>.2, <name>.3, ... (its .trashinfo is created first, as the spec says) */
	for (i = 1; ; i++) {
		snprintf(dest, sizeof dest, i == 1 ? "%s/%s" : "%s/%s.%d", files, base, i);
		snprintf(infofile, sizeof infofile, i == 1 ? "%s/%s.trashinfo" : "%s/%s.%d.trashinfo", info, base, i);
		int fd = open(infofile, O_WRONLY | O_CREAT | O_EXCL, 0600);
		if (fd < 0) { if (errno == EEXIST) continue; return -1; }
		if (lstat(dest, &st) == 0) { close(fd); unlink(infofile); continue; }
		f = fdopen(fd, "w");
		strftime(stamp, sizeof stamp, "%Y-%m-%dT%H:%M:%S", localtime(&now));
		fputs("[Trash Info]\nPath=", f);
		for (const unsigned char *c = (const unsigned char *)path; *c; c++)	/* escaped as in URLs */
			fprintf(f, strchr("-_.~/", *c) || (*c < 0x80 && isalnum(*c)) ? "%c" : "%%%02X", *c);
		fprintf(f, "\nDeletionDate=%s\n", stamp);
		fclose(f);
		break;
	}
	if (move(path, dest) < 0) { int e = errno; unlink(infofile); errno = e; return -1; }
	return 0;
}

/* FO_DELETE (3) only, the operation the library asks for; the FOF_ flags that ask for no UI
   change nothing here. Returns 0, or the Windows error of the first file that failed. */
API int SHFileOperation(SHFILEOPSTRUCT *op)
{
	char path[4096]; const uint16_t *p = op->pFrom;
	op->fAnyOperationsAborted = 0;
	if (op->wFunc != 3) return 87;
	while (p && *p) {
		utf8(p, path, sizeof path);
		if ((op->fFlags & 0x40) ? totrash(path) < 0 : remove(path) < 0) return winerr();
		while (*p++) ;
	}
	return 0;
}
