//
// System.Net.IOTasks.AcceptTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;
using System.Net.Sockets;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for accepting connections.
	// <remarks>
	// This class inherits from <see cref="Symbian.Net.ActiveIOTask"/>, and will be
	// executed asynchronously using its <see cref="Symbian.Net.ActiveIOTask.BeginInvoke"/> interface.
	// </remarks>
	internal class AcceptTask : ActiveIOTask
	{
		/// <summary>
		/// The listening socket. The accept and its cancel are both issued on its rsocket.
		/// </summary>
		private Socket _socket;
		// This socket will be the accepted socket
		private RSocket _rsocket;

		// XXX Hack: Needing to _rsocket.Open because of lazy initialization (see Socket ctors), which uses opt_sd.
		public AcceptTask (Socket socket)
		{
			_socket = socket;
			// Only constructed here. It is opened in IssueRequest, so a task that is never issued
			// opens no subsession.
			_rsocket = new RSocket ();
		}

		protected override unsafe void IssueRequest(CActive activeObject)
		{
			// The blank socket has to be open before Accept, because the accepted connection is
			// handed to it. An open failure goes to the error mapping before anything is set
			// active.
			Utility.MapSocketErrorToSocketException (_rsocket.Open (RSocketServ.DefaultInstance()));
			_socket.rsocket.Accept (_rsocket, activeObject.StatusPointer);
			activeObject.SetActive();
		}

		// Map the result of the asynchronous call to a return type.
		protected override object Run(Symbian.Error status) {
			if (status != Symbian.Error.KErrNone) {
				// On failure nothing will own the blank socket, so it is released here before the
				// status is mapped.
				_rsocket.Dispose ();
				Utility.MapSocketErrorToSocketException ((int) status);
			}

			// The accepted socket copies family, type, protocol and blocking mode from the
			// listener. The internal constructor marks it connected.
			return new Socket (_socket.AddressFamily, _socket.SocketType, _socket.ProtocolType, _rsocket) { Blocking = _socket.Blocking };
		}
		
		protected override void DoCancel()
		{
			// Cancels on the listener, which is the socket the accept was issued on.
			_socket.rsocket.CancelAccept();
		}
	}
}
