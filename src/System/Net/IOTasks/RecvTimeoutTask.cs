//
// System.Net.IOTasks.RecvTimeoutTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;
using System.Net.Sockets;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for receiving data from sockets with timeout.
	// <remarks>
	// This class inherits from <see cref="Symbian.Net.TimeoutActiveIOTask"/>, and will be
	// executed asynchronously using its <see cref="Symbian.Net.TimeoutActiveIOTask.BeginInvoke"/> interface or
	// with the maximum timeout using its <see cref="Symbian.Net.TimeoutActiveIOTask.Invoke"/> interface.
	// </remarks>
	
	internal class RecvTimeoutTask : TimeoutActiveIOTask
	{
		// The socket to receive the data from.
		private Socket _socket;

		private TDes8 _buffDes;
		private Symbian.Net.Sockets.SocketFlags _sFlags;
		/// <summary>
		/// Transfer length for RecvOneOrMore, starting blank for each task.
		/// </summary>
		private TSockXfrLength _len;

		public RecvTimeoutTask(Socket socket, byte[] buffer, int offset, int size, System.Net.Sockets.SocketFlags flags)
		{
			_socket = socket;
			Pin (buffer);
			_buffDes = new TDes8 (buffer, offset, size);
			_sFlags = Utility.MapToSymbianSocketFlags (flags);
			// The timeout is not held here: it is given to Invoke. Socket passes receiveTimeout
			// times 1000, so 5000 becomes 5000000.
			_len = TSockXfrLength.BlankSocketTransferLength;
		}

		protected override unsafe void IssueRequest(CActive activeObject) {
			// Issue a regular recv, will block until we have received data
			_socket.rsocket.RecvOneOrMore (ref _buffDes, (uint) _sFlags, activeObject.StatusPointer, ref _len);
			// The request and the completion handling are the same as in RecvTask. Only the base
			// class, and so the waiting, differ.
			activeObject.SetActive();
		}

		// Map the result of the asynchronous call to a return type.
		protected override object Run(Symbian.Error status) {
			// As in RecvTask, status -25 clears connected and returns the length instead of
			// throwing.
			if ((int) status == -25) {
				_socket.connected = false;
			} else if (status != Symbian.Error.KErrNone) {
				Utility.MapSocketErrorToSocketException ((int) status);
			}

			// The byte count comes from the descriptor, not from _len.
			return _buffDes.Length;
		}
		
		protected override void DoCancel()
		{
			_socket.rsocket.CancelRecv();
		}

	}
}
