/*
 * Stand-in for euser.dll, Symbian's user library: the calls on a session handle.
 */
#include "symbian.h"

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
