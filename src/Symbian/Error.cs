/*
 * These are the codes written into a request status; KErrNone and NoError both name success.
 */
namespace Symbian
{
    internal enum Error
    {
        KErrNone = 0,
        NoError = 0,
        Cancel = -3,
    }
}
