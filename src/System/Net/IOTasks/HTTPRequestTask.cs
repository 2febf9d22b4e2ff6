//
// System.Net.IOTasks.HTTPRequestTask.cs
//

using System;
using Symbian;
using Symbian.Net;

namespace System.Net.IOTasks
{
	/// <summary>
	/// Sends the whole buffer through repeated BeginSend calls. When getResponse is set, it chains
	/// an HTTPResponseTask on the same socket once every byte has gone.
	/// </summary>
	internal class HTTPRequestTask : CompositeIOTask
	{
		System.Net.Sockets.Socket _socket;
		byte [] _buffer;
		int _totalBytesSent = 0;
		bool _getResponse;
		
		private enum HTTPState
		{
			Request,
			Response
		};
		
		HTTPState _httpState = HTTPState.Request;
		System.IAsyncResult _asyncSend;
		
		public HTTPRequestTask (System.Net.Sockets.Socket socket, byte [] buffer, bool getResponse) : base ()
		{
			_socket = socket;
			_buffer = buffer;
			_totalBytesSent = 0;
			_getResponse = getResponse;
		}
		
		protected override IAsyncResult IssueFirstRequest(object [] args)
		{
			return _asyncSend = _socket.BeginSend (_buffer, 0, _buffer.Length, System.Net.Sockets.SocketFlags.None, new System.AsyncCallback(EndSend), null);
		}
		
		protected override IAsyncResult IssueNextRequest (object returnValue)
		{
			// A null result ends the chain.
			if (returnValue == null)
				return null;
			
			if (_httpState == HTTPState.Request) {
				// Each result is added as a byte count. Example: with a 1000-byte buffer and 600
				// bytes sent first, the second send starts at offset 600 for 400 bytes.
				_totalBytesSent += (int) returnValue;
				
				if (_totalBytesSent == _buffer.Length) {
					if (_getResponse) {
						// After this switch, the next call falls to the final else and returns
						// null.
						_httpState = HTTPState.Response;
						HTTPResponseTask responseTask = new HTTPResponseTask (_socket);
						// No callbacks
						return responseTask.BeginInvoke (null, null);
					}
					return null;
				}
				else {
					return _asyncSend = _socket.BeginSend (_buffer, _totalBytesSent,
									       _buffer.Length - _totalBytesSent, System.Net.Sockets.SocketFlags.None, new AsyncCallback(EndSend), null);
				}
			}
			else
				return null;
		}
		
		protected override object FinishTask (object returnValue)
		{
			return returnValue;
		}
		
		// Needed so we won't block in SendTask
		private void EndSend (IAsyncResult asyncResult)
		{
			_socket.EndSend (asyncResult);
		}
	}
}
