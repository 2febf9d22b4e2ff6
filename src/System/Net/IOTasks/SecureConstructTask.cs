//
// System.Net.IOTasks.SecureConstructTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for securing a socket and returning 
	// a wrapper CSecureSocket object
	internal class SecureConstructTask : SimpleIOTask
	{
		// The RSocket to be secured.
		private Symbian.Net.Sockets.RSocket _rsocket;
		/// <summary>
		/// Held in a field because CSecureSocket takes it by ref, which needs a variable rather
		/// than a temporary.
		/// </summary>
		private TPtrC16 _protocolName;

		public SecureConstructTask( Symbian.Net.Sockets.RSocket rsocket, string protocolName )
		{
			_rsocket = rsocket;
			_protocolName = new TPtrC16(protocolName);
		}

		protected override object DoWork(object[] args) {
			return (new Symbian.Net.Sockets.CSecureSocket(_rsocket, ref _protocolName));
		}
	}
}
