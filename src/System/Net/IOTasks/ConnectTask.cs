//
// System.Net.IOTasks.ConnectTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;
using System.Net.Sockets;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for connecting to an end point.
	// <remarks>
	// This class inherits from <see cref="Symbian.Net.ActiveIOTask"/>, and will be
	// executed asynchronously using its <see cref="Symbian.Net.ActiveIOTask.BeginInvoke"/> interface.
	// </remarks>
	internal class ConnectTask : ActiveIOTask
	{
		// The socket to initiate the connection
		private Socket _socket;

		/// <summary>
		/// Passed by ref to the native connect, so it is kept as a field that outlives the call.
		/// </summary>
		private TSockAddr sockAddr;

		public ConnectTask (Socket socket, EndPoint endPoint)
		{
			_socket = socket;
			sockAddr = Utility.CreateFromEndPoint (endPoint);
		}

		protected override unsafe void IssueRequest(CActive activeObject)
		{
			// Completion is reported through the status pointer and handled in Run.
			_socket.rsocket.Connect (ref sockAddr, activeObject.StatusPointer);
			activeObject.SetActive();
		}

		// Map the result of the asynchronous call to a return type.
		protected override object Run(Symbian.Error status) {
			if (status != Symbian.Error.KErrNone) {
				Utility.MapSocketErrorToSocketException ((int) status);
			}

			// Set only after the status has gone through the error mapping. A plain Invoke returns
			// null.
			_socket.connected = true;
			return null;
		}
		
		protected override void DoCancel()
		{
			_socket.rsocket.CancelConnect();
		}
	}
}
