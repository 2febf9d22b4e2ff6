//
// System.Net.IOTasks.SecureCloseTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for closing a secure socket.
	
	internal class SecureCloseTask : SimpleIOTask
	{
		// The CSecureSocket to be closed.
		private Symbian.Net.Sockets.CSecureSocket _csecureSocket;

		public SecureCloseTask(Symbian.Net.Sockets.CSecureSocket csecureSocket)
		{
			_csecureSocket = csecureSocket;
		}

		protected override object DoWork(object[] args) {
			// Pending requests are cancelled before the socket is closed, and only then are its
			// resources released.
			_csecureSocket.CancelAll();
			_csecureSocket.Close();
			_csecureSocket.Dispose();
			return null;
		}
	}
}
