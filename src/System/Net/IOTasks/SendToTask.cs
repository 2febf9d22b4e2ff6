//
// System.Net.IOTasks.SendToTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;
using System.Net.Sockets;
using System.Net;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for sending data to an end point.
	// <remarks>
	// This class inherits from <see cref="Symbian.Net.ActiveIOTask"/>, and will be
	// executed asynchronously using its <see cref="Symbian.Net.ActiveIOTask.BeginInvoke"/> interface.
	// </remarks>
	
	internal class SendToTask : ActiveIOTask
	{
		private Socket _socket;
		private TDesC8 _buffDes;
		/// <summary>
		/// Passed by ref to SendTo, so it is a field that lives until completion. It is built from
		/// the endpoint once, in the constructor.
		/// </summary>
		private TSockAddr _addr;
		private Symbian.Net.Sockets.SocketFlags _sFlags;
		private TSockXfrLength _len;
		
		public unsafe SendToTask(Socket socket, EndPoint endPoint, byte[] buffer, int offset, int size, System.Net.Sockets.SocketFlags flags)
		{
			_socket = socket;
			_addr = Utility.CreateFromEndPoint (endPoint);
			// Called before the descriptor is made: the descriptor keeps ptr + offset after the
			// fixed block ends.
			Pin (buffer);
			fixed (byte* ptr = buffer) {
				_buffDes = new TDesC8 (ptr + offset, size);
			}
			_sFlags = Utility.MapToSymbianSocketFlags(flags);
			_len = TSockXfrLength.BlankSocketTransferLength;
		}

		protected override unsafe void IssueRequest(CActive activeObject) {
			// Socket sends TCP sockets to Send instead, so this task only runs for non-TCP
			// protocols.
			_socket.rsocket.SendTo (ref _buffDes, ref _addr, (uint) _sFlags, activeObject.StatusPointer, ref _len);
			activeObject.SetActive();
		}

		// Map the result of the asynchronous call to a return type.
		protected override object Run(Symbian.Error status) {
			if (status != Symbian.Error.KErrNone) {
				Utility.MapSocketErrorToSocketException ((int) status);
			}

			// Bytes sent, taken from _len.
			return _len.BytesTransferred;
		}
		
		protected override void DoCancel()
		{
			_socket.rsocket.CancelSend();
		}
	}
}
