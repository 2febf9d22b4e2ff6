//
// System.Net.IOTasks.SecureRecvTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for receiving data from a secure socket.
	// <remarks>
	// This class inherits from <see cref="Symbian.Net.ActiveIOTask"/>, and will be
	// executed asynchronously using its <see cref="Symbian.Net.ActiveIOTask.BeginInvoke"/> interface.
	// </remarks>
	
	internal class SecureRecvTask : ActiveIOTask
	{
		// The CSecureSocket to receive the data from.
		private CSecureSocket _csecureSocket;

		private TDes8 _buffDes;
		private TSockXfrLength _len;

		public SecureRecvTask(CSecureSocket csecureSocket, byte[] buffer, int offset, int size)
		{
			_csecureSocket = csecureSocket;
			// Called before the descriptor is made: the secure receive writes into buffer after
			// the constructor returns.
			Pin (buffer);
			_buffDes = new TDes8 (buffer, offset, size);
			_len = TSockXfrLength.BlankSocketTransferLength;
		}

		protected override unsafe void IssueRequest(CActive activeObject) {
			// The secure receive takes no flags, so the SocketFlags given to Socket.Receive never
			// reach it.
			_csecureSocket.RecvOneOrMore (ref _buffDes, activeObject.StatusPointer, ref _len);
			activeObject.SetActive();
		}

		// Map the result of the asynchronous call to a return type.
		protected override object Run(Symbian.Error status) {
			// Status -25 passes without an exception. This task holds no Socket, so connected is
			// left as it was.
			if ((int) status != -25 && status != Symbian.Error.KErrNone) {
				Utility.MapSocketErrorToSocketException ((int) status);
			}

			// The descriptor length after completion gives the bytes received, which may be 0.
			return _buffDes.Length;
		}
		
		protected override void DoCancel()
		{
			_csecureSocket.CancelRecv();
		}
	}
}
