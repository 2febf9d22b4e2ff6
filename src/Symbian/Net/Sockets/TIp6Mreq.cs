/*
 * Holds an IPv6 address and a numeric interface index, in declaration order.
 */
namespace Symbian.Net.Sockets
{
	internal struct TIp6Mreq
	{
		private TIp6Addr _iAddr;
		private uint _iInterface;

		public TIp6Addr Addr
		{
			get{ return _iAddr; }
			set{ _iAddr = value; }
		}
		public uint Interface
		{
			get{ return _iInterface; }
			set{ _iInterface = value; }
		}
	}
}
