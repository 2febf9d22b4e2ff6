/*
 * Holds a transfer count behind a fixed two-word header that the constructor sets; afterwards only
 * the count is read or written.
 */
namespace Symbian.Net.Sockets
{
	internal struct TSockXfrLength
	{
		public static TSockXfrLength BlankSocketTransferLength = new TSockXfrLength(0);

		private int _lengthAndType;
		private int _maxLength;
		private int _bytesTransferred;

		public TSockXfrLength(int bytesTransferred)
		{
			_lengthAndType = 0x30000004;
			_maxLength = 4;
			_bytesTransferred = bytesTransferred;
		}
		public int BytesTransferred
		{
			get {  return _bytesTransferred; }
			set { _bytesTransferred = value; }
		}
	}
}
