/*
 * Stand-in for esock.dll, Symbian's socket server client: RSocketServ, RConnection, RSocket
 * and TSockAddr. Sockets are non-blocking Linux sockets in one table. An asynchronous call
 * tries its operation at once; what cannot complete then is completed by one poll thread.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <unistd.h>
#include "symbian.h"

#define MAX_SOCKETS 1024
#define MAX_CONNECTIONS 16

enum { KSOLSocket = 1, KSolInetIp = 0x100, KSolInetTcp = 0x106 };
enum { KSOSelectPoll = 6, KSOReadBytesPending = 7, KSoIp6JoinGroup = 0x46d, KSoIp6LeaveGroup = 0x46e };
enum { KIOctlSelect = 1 };
enum { KSockSelectRead = 1, KSockSelectWrite = 2, KSockSelectExcept = 4 };
enum { CONNECTION_OPEN = 1, CONNECTION_STARTED = 2 };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_once_t poller_once = PTHREAD_ONCE_INIT;
static int wake_pipe[2] = { -1, -1 };
static struct request *pending;
static struct sock sockets[MAX_SOCKETS];
static int connections[MAX_CONNECTIONS];
static int next_session = 1;

void stub_lock(void) { pthread_mutex_lock(&lock); }
void stub_unlock(void) { pthread_mutex_unlock(&lock); }

int map_errno(int error)
{
	switch (error) {
	case ECONNREFUSED: return KErrCouldNotConnect;
	case EADDRINUSE: return KErrInUse;
	case ECONNRESET: case EPIPE: return KErrDisconnected;
	case ETIMEDOUT: return KErrTimedOut;
	case ENETUNREACH: return KErrNetUnreach;
	case EHOSTUNREACH: return KErrHostUnreach;
	default: return KErrGeneral;
	}
}

unsigned ready_flags(int fd)
{
	struct pollfd p = { fd, POLLIN | POLLOUT | POLLPRI, 0 };
	unsigned flags = 0;
	if (poll(&p, 1, 0) > 0) {
		if (p.revents & (POLLIN | POLLHUP)) flags |= KSockSelectRead;
		if (p.revents & POLLOUT) flags |= KSockSelectWrite;
		if (p.revents & (POLLERR | POLLPRI)) flags |= KSockSelectExcept;
	}
	return flags;
}

struct sock *socket_entry(const RSubSessionBase *socket)
{
	int handle = socket->iSubSessionHandle;
	if (handle <= 0 || handle >= MAX_SOCKETS || !sockets[handle].used) return NULL;
	return &sockets[handle];
}

/* ---- requests ---- */

static void complete(TRequestStatus *status, int code)
{
	__atomic_store_n(&status->iStatus, code, __ATOMIC_RELEASE);
}

/* Issues a request that completes at once with the given code. */
static void complete_now(TRequestStatus *status, int code)
{
	status->iStatus = KRequestPending;
	complete(status, code);
}

static void wake(void)
{
	char c = 0;
	if (write(wake_pipe[1], &c, 1) < 0) { /* the pipe is full: the poll thread wakes anyway */ }
}

static void *poll_thread(void *unused)
{
	struct pollfd *fds = NULL;
	size_t capacity = 0;
	(void)unused;
	for (;;) {
		size_t n = 1;
		struct request *r, **link;
		char drain[64];

		stub_lock();
		for (r = pending; r; r = r->next) n++;
		if (n > capacity) {
			capacity = n * 2;
			fds = realloc(fds, capacity * sizeof *fds);
		}
		fds[0] = (struct pollfd){ wake_pipe[0], POLLIN, 0 };
		n = 1;
		for (r = pending; r; r = r->next) fds[n++] = (struct pollfd){ r->fd, r->events, 0 };
		stub_unlock();

		poll(fds, n, -1);
		while (read(wake_pipe[0], drain, sizeof drain) > 0) {}

		stub_lock();
		for (link = &pending; (r = *link) != NULL;) {
			int code = r->attempt(r);
			if (code == KRequestPending) {
				link = &r->next;
				continue;
			}
			*link = r->next;
			complete(r->status, code);
			free(r);
		}
		stub_unlock();
	}
	return NULL;
}

static void start_poller(void)
{
	pthread_t thread;
	if (pipe2(wake_pipe, O_NONBLOCK | O_CLOEXEC) == 0)
		pthread_create(&thread, NULL, poll_thread, NULL);
}

void request_submit(const struct request *request)
{
	struct request *r;
	int code;

	pthread_once(&poller_once, start_poller);
	request->status->iStatus = KRequestPending;
	r = malloc(sizeof *r);
	*r = *request;
	stub_lock();
	code = r->attempt(r);
	if (code == KRequestPending) {
		r->next = pending;
		pending = r;
		wake();
	} else {
		complete(r->status, code);
		free(r);
	}
	stub_unlock();
}

static void cancel_locked(int sock, const void *owner, unsigned kinds)
{
	struct request *r, **link;
	for (link = &pending; (r = *link) != NULL;) {
		int match = (kinds & (1u << r->kind)) &&
			((sock > 0 && (r->sock == sock || r->blank == sock)) || (owner && r->owner == owner));
		if (!match) {
			link = &r->next;
			continue;
		}
		*link = r->next;
		complete(r->status, KErrCancel);
		free(r);
	}
	wake();
}

void request_cancel(int sock, const void *owner, unsigned kinds)
{
	stub_lock();
	cancel_locked(sock, owner, kinds);
	stub_unlock();
}

/* Submits a request on an RSocket, or completes it with KErrBadHandle when the socket is not open. */
static void submit_on(const RSubSessionBase *self, struct request *r)
{
	struct sock *s;
	stub_lock();
	s = socket_entry(self);
	r->sock = self->iSubSessionHandle;
	r->fd = s ? s->fd : -1;
	stub_unlock();
	if (r->fd < 0) complete_now(r->status, KErrBadHandle);
	else request_submit(r);
}

/* ---- RSocketServ ---- */

void rsocketserv_ctor(RSessionBase *self) { self->iHandle = 0; }

int rsocketserv_connect(RSessionBase *self, unsigned messageSlots)
{
	(void)messageSlots;
	stub_lock();
	self->iHandle = next_session++;
	stub_unlock();
	return KErrNone;
}

EXPORT("#82", rsocketserv_ctor);
EXPORT("#81", rsocketserv_connect);

/* ---- RConnection ---- */

void rconnection_ctor(RSubSessionBase *self) { self->iSession = self->iSubSessionHandle = 0; }

int rconnection_open(RSubSessionBase *self, RSessionBase *server, unsigned connectionType)
{
	int i, code = KErrNoMemory;
	(void)connectionType;
	if (!server->iHandle) return KErrBadHandle;
	stub_lock();
	for (i = 1; i < MAX_CONNECTIONS; i++) {
		if (connections[i]) continue;
		connections[i] = CONNECTION_OPEN;
		self->iSession = server->iHandle;
		self->iSubSessionHandle = i;
		code = KErrNone;
		break;
	}
	stub_unlock();
	return code;
}

static int connection_state(const RSubSessionBase *self)
{
	int i = self->iSubSessionHandle;
	return i > 0 && i < MAX_CONNECTIONS ? connections[i] : 0;
}

int rconnection_start(RSubSessionBase *self)
{
	if (!connection_state(self)) return KErrBadHandle;
	connections[self->iSubSessionHandle] = CONNECTION_STARTED;
	return KErrNone;
}

void rconnection_close(RSubSessionBase *self)
{
	if (connection_state(self)) connections[self->iSubSessionHandle] = 0;
	self->iSubSessionHandle = 0;
}

EXPORT("_ZN11RConnectionC1Ev", rconnection_ctor);
EXPORT("_ZN11RConnection4OpenER11RSocketServj", rconnection_open);
EXPORT("_ZN11RConnection5StartEv", rconnection_start);
EXPORT("_ZN11RConnection5CloseEv", rconnection_close);

/* ---- RSocket: open, close, bind, listen, names ---- */

void rsocket_ctor(RSubSessionBase *self) { self->iSession = self->iSubSessionHandle = 0; }

static int open_socket(RSubSessionBase *self, RSessionBase *server, int fd, int family, int type)
{
	int i;
	if (!server->iHandle) return KErrBadHandle;
	stub_lock();
	for (i = 1; i < MAX_SOCKETS && sockets[i].used; i++) {}
	if (i < MAX_SOCKETS) {
		sockets[i] = (struct sock){ 1, fd, family, type };
		self->iSession = server->iHandle;
		self->iSubSessionHandle = i;
	}
	stub_unlock();
	return i < MAX_SOCKETS ? KErrNone : KErrNoMemory;
}

int rsocket_open(RSubSessionBase *self, RSessionBase *server, unsigned family, unsigned type, unsigned protocol)
{
	int linuxFamily, linuxType, fd, code;
	switch (family) {
	case KAfInet: linuxFamily = AF_INET; break;
	case KAfInet6: linuxFamily = AF_INET6; break;
	default: return KErrNotSupported;
	}
	switch (type) {
	case 1: linuxType = SOCK_STREAM; break;
	case 2: linuxType = SOCK_DGRAM; break;
	case 3: linuxType = SOCK_SEQPACKET; break;
	case 4: linuxType = SOCK_RAW; break;
	default: return KErrNotSupported;
	}
	if (!server->iHandle) return KErrBadHandle;
	fd = socket(linuxFamily, linuxType | SOCK_NONBLOCK | SOCK_CLOEXEC, protocol == 0x100 ? 0 : (int)protocol);
	if (fd < 0) return map_errno(errno);
	code = open_socket(self, server, fd, linuxFamily, linuxType);
	if (code != KErrNone) close(fd);
	return code;
}

int rsocket_open_on(RSubSessionBase *self, RSessionBase *server, unsigned family, unsigned type, unsigned protocol,
		    RSubSessionBase *connection)
{
	if (connection_state(connection) != CONNECTION_STARTED) return KErrNotReady;
	return rsocket_open(self, server, family, type, protocol);
}

int rsocket_open_blank(RSubSessionBase *self, RSessionBase *server)
{
	return open_socket(self, server, -1, 0, 0);
}

void rsocket_close(RSubSessionBase *self)
{
	struct sock *s;
	stub_lock();
	if ((s = socket_entry(self)) != NULL) {
		cancel_locked(self->iSubSessionHandle, NULL, ~0u);
		if (s->fd >= 0) close(s->fd);
		s->used = 0;
	}
	self->iSubSessionHandle = 0;
	stub_unlock();
}

int rsocket_bind(RSubSessionBase *self, TSockAddr *address)
{
	struct sockaddr_storage sa;
	socklen_t length;
	struct sock *s;
	int code;
	stub_lock();
	if (!(s = socket_entry(self))) code = KErrBadHandle;
	else if ((code = tinetaddr_to_sockaddr(address, &sa, &length)) == KErrNone)
		code = bind(s->fd, (struct sockaddr *)&sa, length) ? map_errno(errno) : KErrNone;
	stub_unlock();
	return code;
}

int rsocket_listen(RSubSessionBase *self, unsigned queueSize)
{
	struct sock *s;
	int code;
	stub_lock();
	s = socket_entry(self);
	code = !s ? KErrBadHandle : listen(s->fd, (int)queueSize) ? map_errno(errno) : KErrNone;
	stub_unlock();
	return code;
}

static void name_of(RSubSessionBase *self, TSockAddr *address,
		    int (*get)(int, struct sockaddr *, socklen_t *))
{
	struct sockaddr_storage sa;
	socklen_t length = sizeof sa;
	struct sock *s;
	stub_lock();
	if ((s = socket_entry(self)) != NULL && get(s->fd, (struct sockaddr *)&sa, &length) == 0)
		tinetaddr_from_sockaddr(address, &sa);
	stub_unlock();
}

void rsocket_local_name(RSubSessionBase *self, TSockAddr *address) { name_of(self, address, getsockname); }
void rsocket_remote_name(RSubSessionBase *self, TSockAddr *address) { name_of(self, address, getpeername); }

EXPORT("#242", rsocket_ctor);
EXPORT("#211", rsocket_open);
EXPORT("#212", rsocket_open_on);
EXPORT("#209", rsocket_open_blank);
EXPORT("#219", rsocket_close);
EXPORT("#206", rsocket_bind);
EXPORT("#226", rsocket_listen);
EXPORT("#240", rsocket_local_name);
EXPORT("#198", rsocket_remote_name);

/* ---- RSocket: asynchronous requests ---- */

static int attempt_connect(struct request *r)
{
	int error = 0;
	socklen_t length = sizeof error;
	if (!r->done) {
		r->done = 1;
		if (connect(r->fd, (struct sockaddr *)&r->to, r->tolen) == 0) return KErrNone;
		if (errno != EINPROGRESS) return map_errno(errno);
	}
	if (!(ready_flags(r->fd) & (KSockSelectWrite | KSockSelectExcept))) return KRequestPending;
	getsockopt(r->fd, SOL_SOCKET, SO_ERROR, &error, &length);
	return error ? map_errno(error) : KErrNone;
}

void rsocket_connect(RSubSessionBase *self, TSockAddr *address, TRequestStatus *status)
{
	struct request r = { .attempt = attempt_connect, .status = status, .kind = R_CONNECT, .events = POLLOUT };
	if (tinetaddr_to_sockaddr(address, &r.to, &r.tolen) != KErrNone) complete_now(status, KErrNotSupported);
	else submit_on(self, &r);
}

static int attempt_accept(struct request *r)
{
	int fd = accept4(r->fd, NULL, NULL, SOCK_NONBLOCK | SOCK_CLOEXEC);
	if (fd < 0) return errno == EAGAIN ? KRequestPending : map_errno(errno);
	sockets[r->blank] = sockets[r->sock];
	sockets[r->blank].fd = fd;
	return KErrNone;
}

void rsocket_accept(RSubSessionBase *self, RSubSessionBase *blank, TRequestStatus *status)
{
	struct request r = { .attempt = attempt_accept, .status = status, .kind = R_ACCEPT, .events = POLLIN,
			     .blank = blank->iSubSessionHandle };
	submit_on(self, &r);
}

static int attempt_send(struct request *r)
{
	const TDesC8 *des = r->des;
	size_t length = (size_t)DES_LENGTH(des);
	do {
		ssize_t n = r->kind == R_SENDTO
			? sendto(r->fd, des->ptr + r->done, length - r->done, MSG_NOSIGNAL | MSG_DONTWAIT,
				 (struct sockaddr *)&r->to, r->tolen)
			: send(r->fd, des->ptr + r->done, length - r->done, MSG_NOSIGNAL | MSG_DONTWAIT);
		if (n < 0) return errno == EAGAIN ? KRequestPending : map_errno(errno);
		r->done += (size_t)n;
	} while (sockets[r->sock].type == SOCK_STREAM && r->done < length);
	r->xfr->value = (int32_t)r->done;
	return KErrNone;
}

void rsocket_send(RSubSessionBase *self, TDesC8 *data, unsigned flags, TRequestStatus *status, TSockXfrLength *length)
{
	struct request r = { .attempt = attempt_send, .status = status, .kind = R_SEND, .events = POLLOUT,
			     .des = data, .xfr = length, .flags = flags };
	submit_on(self, &r);
}

void rsocket_send_to(RSubSessionBase *self, TDesC8 *data, TSockAddr *address, unsigned flags,
		     TRequestStatus *status, TSockXfrLength *length)
{
	struct request r = { .attempt = attempt_send, .status = status, .kind = R_SENDTO, .events = POLLOUT,
			     .des = data, .xfr = length, .flags = flags };
	if (tinetaddr_to_sockaddr(address, &r.to, &r.tolen) != KErrNone) complete_now(status, KErrNotSupported);
	else submit_on(self, &r);
}

static int attempt_recv(struct request *r)
{
	TDes8 *des = r->des;
	struct sockaddr_storage from;
	socklen_t fromLength = sizeof from;
	ssize_t n = recvfrom(r->fd, des->ptr, (size_t)des->maxLength, MSG_DONTWAIT, (struct sockaddr *)&from, &fromLength);
	if (n < 0) return errno == EAGAIN ? KRequestPending : map_errno(errno);
	DES_SET_LENGTH(des, n);
	if (r->xfr) r->xfr->value = (int32_t)n;
	if (r->addr) tinetaddr_from_sockaddr(r->addr, &from);
	return n == 0 && sockets[r->sock].type == SOCK_STREAM ? KErrEof : KErrNone;
}

void rsocket_recv_one_or_more(RSubSessionBase *self, TDes8 *buffer, unsigned flags, TRequestStatus *status,
			      TSockXfrLength *length)
{
	struct request r = { .attempt = attempt_recv, .status = status, .kind = R_RECV, .events = POLLIN,
			     .des = buffer, .xfr = length, .flags = flags };
	submit_on(self, &r);
}

void rsocket_recv_from(RSubSessionBase *self, TDes8 *buffer, TSockAddr *address, unsigned flags, TRequestStatus *status)
{
	struct request r = { .attempt = attempt_recv, .status = status, .kind = R_RECVFROM, .events = POLLIN,
			     .des = buffer, .addr = address, .flags = flags };
	submit_on(self, &r);
}

static int attempt_select(struct request *r)
{
	TDes8 *des = r->des;
	uint32_t ready = ready_flags(r->fd) & r->flags;
	if (!ready) return KRequestPending;
	memcpy(des->ptr, &ready, sizeof ready);
	DES_SET_LENGTH(des, sizeof ready);
	return KErrNone;
}

void rsocket_ioctl(RSubSessionBase *self, unsigned command, TRequestStatus *status, TDes8 *buffer, unsigned level)
{
	struct request r = { .attempt = attempt_select, .status = status, .kind = R_SELECT, .des = buffer };
	(void)level;
	if (command != KIOctlSelect || !buffer || DES_LENGTH(buffer) < (int)sizeof r.flags) {
		complete_now(status, command != KIOctlSelect ? KErrNotSupported : KErrArgument);
		return;
	}
	memcpy(&r.flags, buffer->ptr, sizeof r.flags);
	r.events = (short)((r.flags & KSockSelectRead ? POLLIN : 0) | (r.flags & KSockSelectWrite ? POLLOUT : 0) |
			   (r.flags & KSockSelectExcept ? POLLPRI : 0));
	submit_on(self, &r);
}

void rsocket_shutdown(RSubSessionBase *self, int how, TRequestStatus *status)
{
	static const int hows[] = { SHUT_RDWR, SHUT_RD, SHUT_WR, SHUT_RDWR };
	struct sock *s;
	int code;
	stub_lock();
	s = socket_entry(self);
	code = !s ? KErrBadHandle : how < 0 || how > 3 ? KErrArgument
		: shutdown(s->fd, hows[how]) ? map_errno(errno) : KErrNone;
	stub_unlock();
	complete_now(status, code);
}

void rsocket_cancel_connect(RSubSessionBase *self) { request_cancel(self->iSubSessionHandle, NULL, 1u << R_CONNECT); }
void rsocket_cancel_accept(RSubSessionBase *self) { request_cancel(self->iSubSessionHandle, NULL, 1u << R_ACCEPT); }
void rsocket_cancel_send(RSubSessionBase *self) { request_cancel(self->iSubSessionHandle, NULL, 1u << R_SEND | 1u << R_SENDTO); }
void rsocket_cancel_recv(RSubSessionBase *self) { request_cancel(self->iSubSessionHandle, NULL, 1u << R_RECV | 1u << R_RECVFROM); }

EXPORT("#232", rsocket_connect);
EXPORT("#222", rsocket_accept);
EXPORT("#218", rsocket_send);
EXPORT("#229", rsocket_send_to);
EXPORT("#204", rsocket_recv_one_or_more);
EXPORT("#234", rsocket_recv_from);
EXPORT("#220", rsocket_ioctl);
EXPORT("#236", rsocket_shutdown);
EXPORT("#203", rsocket_cancel_connect);
EXPORT("#201", rsocket_cancel_accept);
EXPORT("#197", rsocket_cancel_send);
EXPORT("#196", rsocket_cancel_recv);

/* ---- RSocket: options ---- */

static const struct option {
	unsigned name, level;
	int linuxLevel, linuxName;
} options[] = {
	{ 2, KSOLSocket, SOL_SOCKET, SO_RCVBUF },          /* KSORecvBuf */
	{ 3, KSOLSocket, SOL_SOCKET, SO_SNDBUF },          /* KSOSendBuf */
	{ 9, KSOLSocket, SOL_SOCKET, SO_ERROR },           /* KSOSelectLastError */
	{ 0x404, KSolInetIp, IPPROTO_IP, IP_TOS },         /* KSoIpTOS */
	{ 0x405, KSolInetIp, IPPROTO_IP, IP_TTL },         /* KSoIpTTL */
	{ 0x406, KSolInetIp, SOL_SOCKET, SO_REUSEADDR },   /* KSoReuseAddr */
	{ 0x305, KSolInetTcp, SOL_SOCKET, SO_KEEPALIVE },  /* KSoTcpKeepAlive */
	{ 0x309, KSolInetTcp, SOL_SOCKET, SO_ACCEPTCONN }, /* KSoTcpListening */
};

static const struct option *find_option(unsigned name, unsigned level)
{
	size_t i;
	for (i = 0; i < sizeof options / sizeof options[0]; i++)
		if (options[i].name == name && options[i].level == level) return &options[i];
	return NULL;
}

static int get_int_option(struct sock *s, unsigned name, unsigned level, int *value)
{
	const struct option *o = find_option(name, level);
	socklen_t length = sizeof *value;
	if (level == KSOLSocket && name == KSOSelectPoll) {
		*value = (int)ready_flags(s->fd);
		return KErrNone;
	}
	if (level == KSOLSocket && name == KSOReadBytesPending)
		return ioctl(s->fd, FIONREAD, value) ? map_errno(errno) : KErrNone;
	if (!o) return KErrNotSupported;
	if (getsockopt(s->fd, o->linuxLevel, o->linuxName, value, &length)) return map_errno(errno);
	if (o->linuxName == SO_ERROR && *value) *value = map_errno(*value);
	return KErrNone;
}

static int set_int_option(struct sock *s, unsigned name, unsigned level, int value)
{
	const struct option *o = find_option(name, level);
	if (!o) return KErrNotSupported;
	return setsockopt(s->fd, o->linuxLevel, o->linuxName, &value, sizeof value) ? map_errno(errno) : KErrNone;
}

/* KSoIp6JoinGroup and KSoIp6LeaveGroup take a TIp6Mreq: a group (IPv4 groups mapped into IPv6) and an
   interface index. The stand-in's automatic interface (index 0) is loopback, so no traffic leaves the machine. */
static int set_membership(struct sock *s, unsigned name, const TDesC8 *option)
{
	struct ip_mreqn request = { .imr_address.s_addr = htonl(INADDR_LOOPBACK) };
	uint32_t interfaceIndex;
	if (DES_LENGTH(option) < 20) return KErrArgument;
	if (s->family != AF_INET || memcmp(option->ptr, v4mapped, sizeof v4mapped)) return KErrNotSupported;
	memcpy(&request.imr_multiaddr, option->ptr + 12, 4);
	memcpy(&interfaceIndex, option->ptr + 16, sizeof interfaceIndex);
	request.imr_ifindex = (int)interfaceIndex;
	return setsockopt(s->fd, IPPROTO_IP, name == KSoIp6JoinGroup ? IP_ADD_MEMBERSHIP : IP_DROP_MEMBERSHIP,
			  &request, sizeof request) ? map_errno(errno) : KErrNone;
}

int rsocket_get_opt_int(RSubSessionBase *self, unsigned name, unsigned level, int *value)
{
	struct sock *s;
	int code;
	stub_lock();
	s = socket_entry(self);
	code = s ? get_int_option(s, name, level, value) : KErrBadHandle;
	stub_unlock();
	return code;
}

int rsocket_get_opt_des(RSubSessionBase *self, unsigned name, unsigned level, TDes8 *option)
{
	int value, code;
	if (option->maxLength < (int)sizeof value) return KErrArgument;
	if ((code = rsocket_get_opt_int(self, name, level, &value)) == KErrNone) {
		memcpy(option->ptr, &value, sizeof value);
		DES_SET_LENGTH(option, sizeof value);
	}
	return code;
}

int rsocket_set_opt_int(RSubSessionBase *self, unsigned name, unsigned level, int value)
{
	struct sock *s;
	int code;
	stub_lock();
	s = socket_entry(self);
	code = s ? set_int_option(s, name, level, value) : KErrBadHandle;
	stub_unlock();
	return code;
}

int rsocket_set_opt_des(RSubSessionBase *self, unsigned name, unsigned level, TDesC8 *option)
{
	struct sock *s;
	int value, code;
	if (level == KSolInetIp && (name == KSoIp6JoinGroup || name == KSoIp6LeaveGroup)) {
		stub_lock();
		s = socket_entry(self);
		code = s ? set_membership(s, name, option) : KErrBadHandle;
		stub_unlock();
		return code;
	}
	if (DES_LENGTH(option) < (int)sizeof value) return KErrArgument;
	memcpy(&value, option->ptr, sizeof value);
	return rsocket_set_opt_int(self, name, level, value);
}

EXPORT("#225", rsocket_get_opt_int);
EXPORT("#224", rsocket_get_opt_des);
EXPORT("#231", rsocket_set_opt_int);
EXPORT("#230", rsocket_set_opt_des);

/* ---- TSockAddr ---- */

void tsockaddr_ctor_family(TSockAddr *self, unsigned family)
{
	memset(self, 0, sizeof *self);
	self->lengthAndType = 3u << 28 | 8;
	self->maxLength = sizeof self->data + 8;
	self->family = family;
}

void tsockaddr_ctor(TSockAddr *self) { tsockaddr_ctor_family(self, 0); }
unsigned tsockaddr_family(TSockAddr *self) { return self->family; }
void tsockaddr_set_family(TSockAddr *self, unsigned family) { self->family = family; }
unsigned tsockaddr_port(TSockAddr *self) { return self->port; }
void tsockaddr_set_port(TSockAddr *self, unsigned port) { self->port = port; }

EXPORT("#262", tsockaddr_ctor);
EXPORT("#263", tsockaddr_ctor_family);
EXPORT("#280", tsockaddr_family);
EXPORT("#260", tsockaddr_set_family);
EXPORT("#279", tsockaddr_port);
EXPORT("#259", tsockaddr_set_port);
