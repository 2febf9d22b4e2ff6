/*
 * Stand-in for insock.dll, Symbian's TCP/IP addressing: TInetAddr, kept in a TSockAddr as
 * family, port, then an IPv4 address as a host-order integer or an IPv6 address.
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <string.h>
#include "symbian.h"

typedef struct { uint8_t bytes[16]; } TIp6Addr;

const uint8_t v4mapped[12] = { 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0xff, 0xff };

static void set_inet(TSockAddr *self, unsigned family, unsigned port)
{
	memset(self, 0, sizeof *self);
	self->lengthAndType = 3u << 28 | (8 + sizeof self->data);
	self->maxLength = 8 + sizeof self->data;
	self->family = family;
	self->port = port;
}

void tinetaddr_ctor(TSockAddr *self) { set_inet(self, KAfInet, 0); }

void tinetaddr_ctor_address(TSockAddr *self, uint32_t address, unsigned port)
{
	set_inet(self, KAfInet, port);
	memcpy(self->data, &address, sizeof address);
}

uint32_t tinetaddr_address(TSockAddr *self)
{
	uint32_t address = 0;
	if (self->family == KAfInet) {
		memcpy(&address, self->data, sizeof address);
	} else if (self->family == KAfInet6 && !memcmp(self->data, v4mapped, sizeof v4mapped)) {
		memcpy(&address, self->data + 12, sizeof address);
		address = ntohl(address);
	}
	return address;
}

int tinetaddr_input(TSockAddr *self, TDesC16 *text)
{
	char ascii[INET6_ADDRSTRLEN];
	uint8_t bytes[16];
	unsigned port = self->port;
	if (des16_to_utf8(text, ascii, sizeof ascii) < 0) return KErrArgument;
	if (inet_pton(AF_INET, ascii, bytes) == 1) {
		uint32_t address;
		memcpy(&address, bytes, sizeof address);
		tinetaddr_ctor_address(self, ntohl(address), port);
	} else if (inet_pton(AF_INET6, ascii, bytes) == 1) {
		set_inet(self, KAfInet6, port);
		memcpy(self->data, bytes, sizeof bytes);
	} else {
		return KErrArgument;
	}
	return KErrNone;
}

TIp6Addr tinetaddr_ip6_address(TSockAddr *self)
{
	TIp6Addr address;
	if (self->family == KAfInet6) {
		memcpy(address.bytes, self->data, sizeof address.bytes);
	} else {
		uint32_t v4 = htonl(tinetaddr_address(self));
		memcpy(address.bytes, v4mapped, sizeof v4mapped);
		memcpy(address.bytes + 12, &v4, sizeof v4);
	}
	return address;
}

EXPORT("#13", tinetaddr_ctor);
EXPORT("#1", tinetaddr_ctor_address);
EXPORT("#16", tinetaddr_address);
EXPORT("#3", tinetaddr_input);
EXPORT("#21", tinetaddr_ip6_address);

int tinetaddr_to_sockaddr(const TSockAddr *address, struct sockaddr_storage *sa, socklen_t *length)
{
	memset(sa, 0, sizeof *sa);
	if (address->family == KAfInet) {
		struct sockaddr_in *in = (struct sockaddr_in *)sa;
		uint32_t host;
		memcpy(&host, address->data, sizeof host);
		in->sin_family = AF_INET;
		in->sin_port = htons((uint16_t)address->port);
		in->sin_addr.s_addr = htonl(host);
		*length = sizeof *in;
	} else if (address->family == KAfInet6) {
		struct sockaddr_in6 *in6 = (struct sockaddr_in6 *)sa;
		in6->sin6_family = AF_INET6;
		in6->sin6_port = htons((uint16_t)address->port);
		memcpy(&in6->sin6_addr, address->data, 16);
		*length = sizeof *in6;
	} else {
		return KErrNotSupported;
	}
	return KErrNone;
}

void tinetaddr_from_sockaddr(TSockAddr *address, const struct sockaddr_storage *sa)
{
	if (sa->ss_family == AF_INET) {
		const struct sockaddr_in *in = (const struct sockaddr_in *)sa;
		tinetaddr_ctor_address(address, ntohl(in->sin_addr.s_addr), ntohs(in->sin_port));
	} else if (sa->ss_family == AF_INET6) {
		const struct sockaddr_in6 *in6 = (const struct sockaddr_in6 *)sa;
		set_inet(address, KAfInet6, ntohs(in6->sin6_port));
		memcpy(address->data, &in6->sin6_addr, 16);
	}
}
