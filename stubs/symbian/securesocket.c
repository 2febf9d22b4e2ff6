/*
 * Stand-in for securesocket.dll, Symbian's CSecureSocket: a TLS client over a connected RSocket,
 * handed on to OpenSSL. The server's chain is verified against OpenSSL's default paths, which
 * honour SSL_CERT_FILE, and must carry the domain name set with SetOpt.
 */
#include <errno.h>
#include <limits.h>
#include <openssl/err.h>
#include <openssl/ssl.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include "symbian.h"

enum { KSolInetSSL = 0x205, KSoSSLDomainName = 0x406 };

typedef struct {
	SSL_CTX *context;
	SSL *ssl;
	int sock, fd;
} CSecureSocket;

static const unsigned all_requests = 1u << R_TLS_HANDSHAKE | 1u << R_TLS_SEND | 1u << R_TLS_RECV;

CSecureSocket *csecuresocket_newl(RSubSessionBase *socket, TDesC16 *protocol)
{
	char name[8];
	CSecureSocket *self;
	struct sock *s;
	if (des16_to_utf8(protocol, name, sizeof name) < 0 || strcmp(name, "TLS1.0")) return NULL;

	self = calloc(1, sizeof *self);
	stub_lock();
	s = socket_entry(socket);
	self->sock = socket->iSubSessionHandle;
	self->fd = s ? s->fd : -1;
	stub_unlock();
	if (self->fd >= 0 && (self->context = SSL_CTX_new(TLS_client_method())) != NULL &&
	    SSL_CTX_set_default_verify_paths(self->context)) {
		SSL_CTX_set_verify(self->context, SSL_VERIFY_PEER, NULL);
		SSL_CTX_set_options(self->context, SSL_OP_IGNORE_UNEXPECTED_EOF);
		self->ssl = SSL_new(self->context);
	}
	if (!self->ssl) {
		SSL_CTX_free(self->context);
		free(self);
		return NULL;
	}
	SSL_set_fd(self->ssl, self->fd);
	SSL_set_connect_state(self->ssl);
	return self;
}

int csecuresocket_set_opt(CSecureSocket *self, unsigned name, unsigned level, TDesC8 *option)
{
	char host[256];
	int length = DES_LENGTH(option), code = KErrNone;
	if (name != KSoSSLDomainName || level != KSolInetSSL) return KErrNotSupported;
	if (length >= (int)sizeof host) return KErrArgument;
	memcpy(host, option->ptr, (size_t)length);
	host[length] = 0;
	stub_lock();
	if (!SSL_set_tlsext_host_name(self->ssl, host) || !SSL_set1_host(self->ssl, host)) code = KErrArgument;
	stub_unlock();
	return code;
}

void csecuresocket_flush_session_cache(CSecureSocket *self)
{
	stub_lock();
	SSL_CTX_flush_sessions(self->context, LONG_MAX);
	stub_unlock();
}

/* The completion code of a TLS call that returned rc, or KRequestPending with the events it waits for. */
static int tls_code(struct request *r, int rc)
{
	CSecureSocket *self = r->owner;
	int error = SSL_get_error(self->ssl, rc), saved = errno;
	ERR_clear_error();
	switch (error) {
	case SSL_ERROR_WANT_READ: r->events = POLLIN; return KRequestPending;
	case SSL_ERROR_WANT_WRITE: r->events = POLLOUT; return KRequestPending;
	case SSL_ERROR_ZERO_RETURN: return KErrEof;
	case SSL_ERROR_SYSCALL: return saved ? map_errno(saved) : KErrEof;
	default: return SSL_get_verify_result(self->ssl) != X509_V_OK ? KErrAbort : KErrGeneral;
	}
}

static int attempt_handshake(struct request *r)
{
	CSecureSocket *self = r->owner;
	int rc;
	ERR_clear_error();
	errno = 0;
	rc = SSL_connect(self->ssl);
	return rc == 1 ? KErrNone : tls_code(r, rc);
}

static int attempt_send(struct request *r)
{
	CSecureSocket *self = r->owner;
	const TDesC8 *des = r->des;
	int length = DES_LENGTH(des);
	while ((int)r->done < length) {
		int n;
		ERR_clear_error();
		errno = 0;
		n = SSL_write(self->ssl, des->ptr + r->done, length - (int)r->done);
		if (n <= 0) return tls_code(r, n);
		r->done += (size_t)n;
	}
	r->xfr->value = (int32_t)r->done;
	return KErrNone;
}

static int attempt_recv(struct request *r)
{
	CSecureSocket *self = r->owner;
	TDes8 *des = r->des;
	int n, code = KErrNone;
	ERR_clear_error();
	errno = 0;
	n = SSL_read(self->ssl, des->ptr, des->maxLength);
	if (n <= 0 && (code = tls_code(r, n)) != KErrEof) return code;
	n = n < 0 ? 0 : n;
	DES_SET_LENGTH(des, n);
	r->xfr->value = n;
	return code;
}

static void submit(CSecureSocket *self, int kind, int (*attempt)(struct request *), TRequestStatus *status,
		   void *des, TSockXfrLength *length)
{
	struct request r = { .attempt = attempt, .status = status, .kind = kind, .fd = self->fd, .events = POLLIN,
			     .sock = self->sock, .owner = self, .des = des, .xfr = length };
	request_submit(&r);
}

void csecuresocket_start_client_handshake(CSecureSocket *self, TRequestStatus *status)
{
	submit(self, R_TLS_HANDSHAKE, attempt_handshake, status, NULL, NULL);
}

void csecuresocket_send(CSecureSocket *self, TDesC8 *data, TRequestStatus *status, TSockXfrLength *length)
{
	submit(self, R_TLS_SEND, attempt_send, status, data, length);
}

void csecuresocket_recv_one_or_more(CSecureSocket *self, TDes8 *buffer, TRequestStatus *status, TSockXfrLength *length)
{
	submit(self, R_TLS_RECV, attempt_recv, status, buffer, length);
}

void csecuresocket_cancel_handshake(CSecureSocket *self) { request_cancel(0, self, 1u << R_TLS_HANDSHAKE); }
void csecuresocket_cancel_send(CSecureSocket *self) { request_cancel(0, self, 1u << R_TLS_SEND); }
void csecuresocket_cancel_recv(CSecureSocket *self) { request_cancel(0, self, 1u << R_TLS_RECV); }
void csecuresocket_cancel_all(CSecureSocket *self) { request_cancel(0, self, all_requests); }

void csecuresocket_close(CSecureSocket *self)
{
	request_cancel(0, self, all_requests);
	stub_lock();
	ERR_clear_error();
	SSL_shutdown(self->ssl);
	ERR_clear_error();
	stub_unlock();
}

void csecuresocket_delete(CSecureSocket *self)
{
	request_cancel(0, self, all_requests);
	stub_lock();
	SSL_free(self->ssl);
	SSL_CTX_free(self->context);
	stub_unlock();
	free(self);
}

EXPORT("_ZN13CSecureSocket4NewLER7RSocketRK7TDesC16", csecuresocket_newl);
EXPORT("_ZN13CSecureSocket6SetOptEjjRK6TDesC8", csecuresocket_set_opt);
EXPORT("_ZN13CSecureSocket17FlushSessionCacheEv", csecuresocket_flush_session_cache);
EXPORT("_ZN13CSecureSocket20StartClientHandshakeER14TRequestStatus", csecuresocket_start_client_handshake);
EXPORT("_ZN13CSecureSocket15CancelHandshakeEv", csecuresocket_cancel_handshake);
EXPORT("_ZN13CSecureSocket4SendERK6TDesC8R14TRequestStatusR8TPckgBufIiE", csecuresocket_send);
EXPORT("_ZN13CSecureSocket13RecvOneOrMoreER5TDes8R14TRequestStatusR8TPckgBufIiE", csecuresocket_recv_one_or_more);
EXPORT("_ZN13CSecureSocket10CancelSendEv", csecuresocket_cancel_send);
EXPORT("_ZN13CSecureSocket10CancelRecvEv", csecuresocket_cancel_recv);
EXPORT("_ZN13CSecureSocket9CancelAllEv", csecuresocket_cancel_all);
EXPORT("_ZN13CSecureSocket5CloseEv", csecuresocket_close);
EXPORT("_ZN13CSecureSocketD0Ev", csecuresocket_delete);
