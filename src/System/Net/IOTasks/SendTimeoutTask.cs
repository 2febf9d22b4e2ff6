//
// System.Net.IOTasks.SendTimeoutTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;
using System.Net.Sockets;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for sending data to sockets with timeout.
	// <remarks>
	// This class inherits from <see cref="Symbian.Net.TimeoutActiveIOTask"/>, and will be
	// executed asynchronously using its <see cref="Symbian.Net.TimeoutActiveIOTask.BeginInvoke"/> interface or
	// with the maximum timeout using its <see cref="Symbian.Net.TimeoutActiveIOTask.Invoke"/> interface.
	// </remarks>
	
	internal class SendTimeoutTask : TimeoutActiveIOTask
	{
		// The socket to send the data to.
		private Socket _socket;

		private TDesC8 _buffDes;
		private Symbian.Net.Sockets.SocketFlags _sFlags;
		private TSockXfrLength _len;

		public unsafe SendTimeoutTask(Socket socket, byte[] buffer, int offset, int size, System.Net.Sockets.SocketFlags flags)
		{
			_socket = socket;
			// Called before the descriptor is made: the descriptor points into buffer after the
			// fixed block ends.
			Pin (buffer);
			fixed (byte* ptr = buffer) {
				// The descriptor is size bytes long, starting at offset.
				_buffDes = new TDesC8 (ptr + offset, size);
			}
			_sFlags = Utility.MapToSymbianSocketFlags (flags);
			_len = TSockXfrLength.BlankSocketTransferLength;
		}

		/// <summary>
		/// Same request as SendTask. Only the wait differs: Invoke receives sendTimeout times 1000,
		/// so 2000 becomes 2000000.
		/// </summary>
		protected override unsafe void IssueRequest(CActive activeObject) {
			// Issue a send, which completes once the whole buffer is sent
			_socket.rsocket.Send (ref _buffDes, (uint) _sFlags, activeObject.StatusPointer, ref _len);
			activeObject.SetActive();
		}

		// Map the result of the asynchronous call to a return type.
		protected override object Run(Symbian.Error status) {
			if (status != Symbian.Error.KErrNone) {
				Utility.MapSocketErrorToSocketException ((int) status);
			}

			// Bytes sent, as filled into _len by the native send.
			return _len.BytesTransferred;
		}
		
		protected override void DoCancel()
		{
			_socket.rsocket.CancelSend();
		}

	}
}
