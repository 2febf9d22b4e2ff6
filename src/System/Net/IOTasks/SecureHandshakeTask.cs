//
// System.Net.IOTasks.SecureHandshakeTask.cs
//

using Symbian;
using Symbian.Net;
using Symbian.Net.Sockets;

namespace System.Net.IOTasks
{
	// Represents a task that is responsible
	// for securing a handshake to a secure socket.
	
	internal class SecureHandshakeTask : ActiveIOTask
	{
		// The servername to check the certificate against.
		private TDesC8 _serverName;
		// The CSecureSocket to handshake.
		private CSecureSocket _csecureSocket;

		public unsafe SecureHandshakeTask(CSecureSocket csecureSocket, byte[] serverNameBytes)
		{
			_csecureSocket = csecureSocket;
			// Called before the descriptor is made. _serverName keeps the raw pointer after the
			// fixed block ends, so the array must not move until the handshake completes.
			Pin (serverNameBytes);
			fixed (byte* ptr = serverNameBytes) {
				_serverName = new TDesC8(ptr, serverNameBytes.Length);
			}
		}
		protected override unsafe void IssueRequest(CActive activeObject) {
			// The domain name is set before the handshake starts, so the certificate is checked
			// against it. A SetOpt failure is mapped before anything is set active.
			Symbian.Net.Sockets.Utility.MapSocketErrorToSocketException( _csecureSocket.SetOpt(CSecureSocket.KSoSSLDomainName,CSecureSocket.KSolInetSSL, ref _serverName) );

			// Cached session state is flushed before every handshake this task starts.
			_csecureSocket.FlushSessionCache();
			_csecureSocket.StartClientHandshake(activeObject.StatusPointer);
			activeObject.SetActive();
		}

		protected override object Run(Symbian.Error status) {
			if (status != Symbian.Error.KErrNone) {
				Symbian.Net.Sockets.Utility.MapSocketErrorToSocketException( (int) status);
			}
			// Returns the same secure socket. Socket.EndSecureSocketHandshake sets socketSecured
			// only once this completes without throwing.
			return _csecureSocket;
		}
		
		protected override void DoCancel()
		{
			// Cancels the handshake, not any send or receive on the same secure socket.
			_csecureSocket.CancelHandshake();
		}
		
	}
}
