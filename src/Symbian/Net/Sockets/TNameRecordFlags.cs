/*
 * Flag bits describing a name record; each value is a distinct power of two.
 */
namespace Symbian.Net.Sockets
{
    internal enum TNameRecordFlags
    {
        EAlias = 1,
        EPartial = 2,
        EHostName = 4,
        EDomainName = 8,
        EUnknown = 0x10,
    }
}
