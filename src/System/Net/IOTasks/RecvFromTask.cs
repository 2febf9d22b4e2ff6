//
// System.Net.IOTasks.RecvFromTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;
using System.Net.Sockets;
using System.Net;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for receiving data from sockets.
	// <remarks>
	// This class inherits from <see cref="Symbian.Net.ActiveIOTask"/>, and will be
	// executed asynchronously using its <see cref="Symbian.Net.ActiveIOTask.BeginInvoke"/> interface.
	// </remarks>
	
	internal class RecvFromTask : ActiveIOTask
	{
		private Socket _socket;
		private TDes8 _buffDes;
		private EndPoint _endPoint;
		/// <summary>
		/// Starts as the caller's endpoint. The native call overwrites it with the sender's
		/// address.
		/// </summary>
		private TSockAddr _addr;
		private Symbian.Net.Sockets.SocketFlags _sFlags;
		
		public RecvFromTask(Socket socket, EndPoint endPoint, byte[] buffer, int offset, int size, System.Net.Sockets.SocketFlags flags)
		{
			_socket = socket;
			_endPoint = endPoint;
			_addr = Utility.CreateFromEndPoint (_endPoint);
			// Called before the descriptor is made: the native receive writes into buffer after
			// the constructor returns.
			Pin (buffer);
			_buffDes = new TDes8(buffer, offset, size);
			_sFlags = Utility.MapToSymbianSocketFlags(flags);
		}

		public EndPoint EndPoint {
			get {
				return _endPoint;
			}
		}

		protected override unsafe void IssueRequest(CActive activeObject) {
			// The descriptor and the address are passed by ref and filled on completion, so both
			// are fields rather than locals.
			_socket.rsocket.RecvFrom (ref _buffDes, ref _addr, (uint) _sFlags, activeObject.StatusPointer);
			activeObject.SetActive();
		}

		// Map the result of the asynchronous call to a return type.
		protected override object Run(Symbian.Error status) {
			if (status != Symbian.Error.KErrNone) {
				Utility.MapSocketErrorToSocketException ((int) status);
			}

			_socket.connected = true;
			// Replaces the caller's endpoint with the sender's. Socket.ReceiveFrom and
			// EndReceiveFrom read it back through EndPoint.
			_endPoint = Utility.CreateFromAddress (_addr);
			// The descriptor length after completion is the number of bytes received.
			return _buffDes.Length;
		}
		
		protected override void DoCancel()
		{
		}
	}
}
