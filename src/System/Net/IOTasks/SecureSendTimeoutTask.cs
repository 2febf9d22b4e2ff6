//
// System.Net.IOTasks.SecureSendTimeoutTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for sending data over a secure socket with timeout.
	// <remarks>
	// This class inherits from <see cref="Symbian.Net.TimeoutActiveIOTask"/>, and will be
	// executed asynchronously using its <see cref="Symbian.Net.TimeoutActiveIOTask.BeginInvoke"/> interface.
	// </remarks>
	
	internal class SecureSendTimeoutTask : TimeoutActiveIOTask
	{
		// The CSecureSocket to send the data over.
		private CSecureSocket _csecureSocket;

		private TDesC8 _buffDes;
		private TSockXfrLength _len;

		public unsafe SecureSendTimeoutTask(CSecureSocket csecureSocket, byte[] buffer, int offset, int size)
		{
			_csecureSocket = csecureSocket;
			// Called before the descriptor is made. _buffDes keeps ptr + offset beyond the fixed
			// block, so the array must stay in place until completion.
			Pin (buffer);
			fixed (byte* ptr = buffer) {
				// For example, offset 4 and size 6 describe bytes 4 to 9 of buffer.
				_buffDes = new TDesC8 (ptr + offset, size);
			}
			_len = TSockXfrLength.BlankSocketTransferLength;
		}

		protected override unsafe void IssueRequest(CActive activeObject) {
			_csecureSocket.Send (ref _buffDes, activeObject.StatusPointer, ref _len);
			activeObject.SetActive();
		}

		// Map the result of the asynchronous call to a return type.
		protected override object Run(Symbian.Error status) {
			if (status != Symbian.Error.KErrNone) {
				Utility.MapSocketErrorToSocketException ((int) status);
			}

			// Bytes sent, as filled into _len by the native send. Socket passes sendTimeout times
			// 1000 as the wait limit.
			return _len.BytesTransferred;
		}
		
		protected override void DoCancel()
		{
			_csecureSocket.CancelSend();
		}
	}
}
