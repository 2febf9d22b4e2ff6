/*
 * Stand-in for euser.dll, Symbian's user library: the calls on a session handle, and the
 * reading of 16-bit descriptors that the other stand-ins share.
 */
#include "symbian.h"

int des16_to_utf8(const TDesC16 *text, char *out, size_t size)
{
	size_t n = 0;
	int i, length = DES_LENGTH(text);
	for (i = 0; i < length; i++) {
		unsigned c = text->ptr[i];
		if (n + (c < 0x80 ? 1 : c < 0x800 ? 2 : 3) >= size) return -1;
		if (c < 0x80) {
			out[n++] = (char)c;
		} else if (c < 0x800) {
			out[n++] = (char)(0xC0 | c >> 6);
			out[n++] = (char)(0x80 | (c & 0x3F));
		} else {
			out[n++] = (char)(0xE0 | c >> 12);
			out[n++] = (char)(0x80 | (c >> 6 & 0x3F));
			out[n++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[n] = 0;
	return (int)n;
}

int rsessionbase_share_auto(RSessionBase *self)
{
	return self->iHandle ? KErrNone : KErrBadHandle;
}

void rhandlebase_close(RSessionBase *self)
{
	self->iHandle = 0;
}

EXPORT("_ZN12RSessionBase9ShareAutoEv", rsessionbase_share_auto);
EXPORT("_ZN11RHandleBase5CloseEv", rhandlebase_close);
