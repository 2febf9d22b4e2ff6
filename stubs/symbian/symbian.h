/*
 * Shared by the stand-ins of Symbian's host DLLs (esock, insock, euser, securesocket,
 * nativehelper), which are built into one shared object: the layouts of the Symbian
 * types that the managed code hands over, the socket table, and the request machinery
 * of esock.c that completes asynchronous requests.
 */
#ifndef SYMBIAN_H
#define SYMBIAN_H

#include <stddef.h>
#include <stdint.h>
#include <sys/socket.h>

/* Exports a function under a host DLL's entry name: an ordinal such as "#242" or a C++ linkage name. */
#define EXPORT(name, fn) __asm__(".globl \"" name "\"\n\t.set \"" name "\", " #fn)

#define KRequestPending ((int32_t)0x80000001)

enum {
	KErrNone = 0, KErrNotFound = -1, KErrGeneral = -2, KErrCancel = -3, KErrNoMemory = -4,
	KErrNotSupported = -5, KErrArgument = -6, KErrBadHandle = -8, KErrInUse = -14,
	KErrNotReady = -18, KErrCorrupt = -20, KErrEof = -25, KErrTimedOut = -33,
	KErrCouldNotConnect = -34, KErrDisconnected = -36, KErrAbort = -39,
	KErrNetUnreach = -190, KErrHostUnreach = -191
};

#define KAfInet 0x800
#define KAfInet6 0x806

typedef struct { int32_t iStatus; int32_t iFlags; } TRequestStatus;
/* TPtrC8 and TPtrC16: type and length in the first word, then a pointer to the data. */
typedef struct { uint32_t lengthAndType; const uint8_t *ptr; } TDesC8;
typedef struct { uint32_t lengthAndType; const uint16_t *ptr; } TDesC16;
/* TPtr8: type and length, maximum length, pointer to the data. */
typedef struct { uint32_t lengthAndType; int32_t maxLength; uint8_t *ptr; } TDes8;
/* TSockXfrLength, a TPckgBuf<TInt>: buffer header, then the number of bytes moved. */
typedef struct { uint32_t lengthAndType; int32_t maxLength; int32_t value; } TSockXfrLength;
/* TSockAddr, a TBuf8<32>: buffer header, family, port, then up to 24 bytes of user data. */
typedef struct { uint32_t lengthAndType; int32_t maxLength; uint32_t family; uint32_t port; uint8_t data[24]; } TSockAddr;
/* RSessionBase (RSocketServ) and RSubSessionBase (RSocket, RConnection). */
typedef struct { int32_t iHandle; } RSessionBase;
typedef struct { int32_t iSession; int32_t iSubSessionHandle; } RSubSessionBase;

#define DES_LENGTH(d) ((int)((d)->lengthAndType & 0x0FFFFFFFu))
#define DES_SET_LENGTH(d, n) ((d)->lengthAndType = ((d)->lengthAndType & 0xF0000000u) | (uint32_t)(n))

/* An entry of the socket table; the subsession handle of an RSocket is its index. */
struct sock {
	int used;
	int fd;         /* -1 for a blank socket that waits for an accept */
	int family;     /* Linux values */
	int type;
};

enum { R_CONNECT, R_ACCEPT, R_SEND, R_SENDTO, R_RECV, R_RECVFROM, R_SELECT, R_TLS_HANDSHAKE, R_TLS_SEND, R_TLS_RECV };

/*
 * An asynchronous request. attempt() tries the operation on the non-blocking fd and returns
 * its completion code, or KRequestPending after setting events to what it waits for.
 */
struct request {
	struct request *next;
	int (*attempt)(struct request *r);
	TRequestStatus *status;
	int kind;
	int fd;
	short events;
	int sock, blank;            /* socket table indexes, 0 for none */
	void *owner;                /* the CSecureSocket of a TLS request */
	void *des;                  /* TDesC8 to send or TDes8 to fill */
	TSockXfrLength *xfr;
	TSockAddr *addr;            /* filled by a receive-from */
	struct sockaddr_storage to; /* of a connect or send-to */
	socklen_t tolen;
	size_t done;
	uint32_t flags;
};

/* All state of the stand-in is guarded by one lock. */
void stub_lock(void);
void stub_unlock(void);
/* The table entry of an RSocket, or NULL; call with the lock held. */
struct sock *socket_entry(const RSubSessionBase *socket);
/* Sets the request's status pending, tries it at once and completes it, or queues it for the poll thread. */
void request_submit(const struct request *request);
/* Completes with KErrCancel the queued requests of the given kinds (a bit mask) on a socket or owner. */
void request_cancel(int sock, const void *owner, unsigned kinds);
/* Maps an errno value to a Symbian error code. */
int map_errno(int error);
/* Ready flags of an fd: KSockSelectRead 1, KSockSelectWrite 2, KSockSelectExcept 4. */
unsigned ready_flags(int fd);

/* euser.c: copies a 16-bit descriptor into a NUL-terminated UTF-8 string; its length, or -1 when it does not fit. */
int des16_to_utf8(const TDesC16 *text, char *out, size_t size);

/* insock.c: the prefix of an IPv4 address mapped into IPv6, and TInetAddr to and from Linux socket addresses. */
extern const uint8_t v4mapped[12];
int tinetaddr_to_sockaddr(const TSockAddr *address, struct sockaddr_storage *sa, socklen_t *length);
void tinetaddr_from_sockaddr(TSockAddr *address, const struct sockaddr_storage *sa);

#endif
