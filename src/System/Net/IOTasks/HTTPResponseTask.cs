//
// System.Net.IOTasks.HTTPResponseTask.cs
//

using System;
using Symbian;
using Symbian.Net;
using System.Net.Sockets;
using System.Text;

namespace System.Net.IOTasks
{
	/// <summary>
	/// Gathers a response head as ASCII text, one receive at a time. It stops at the first blank
	/// line ("\r\n\r\n"), at a receive of 0 bytes, or when the base passes a null value.
	/// </summary>
	internal class HTTPResponseTask : CompositeIOTask
	{
		System.Net.Sockets.Socket _socket;
		byte [] _buffer;
		string _responseString;

		public HTTPResponseTask (System.Net.Sockets.Socket socket) : base ()
		{
			_socket = socket;
			// At most 512 bytes per receive, so a longer head takes several rounds.
			_buffer = new byte [512];
			_responseString = String.Empty;
		}

		// Allow HTTPResponse to continue reading after a non-blocking request failed with
		// no bytes ready (e.g. results page caused 302 rather than 200)
		public HTTPResponseTask (System.Net.Sockets.Socket socket, byte [] partialResponseData) : this (socket)
		{
			if (partialResponseData != null)
				this._responseString = Encoding.ASCII.GetString (partialResponseData, 0, partialResponseData.Length);
		}

		IAsyncResult asyncReceiveResult;

		protected override IAsyncResult IssueFirstRequest(object [] args)
		{
			// Kept so the next step ends exactly this receive.
			return asyncReceiveResult = _socket.BeginReceive (_buffer, 0, _buffer.Length,
							 System.Net.Sockets.SocketFlags.None, null, null);
		}

		protected override IAsyncResult IssueNextRequest (object returnValue)
		{
			// Each round ends the previous receive before it decides anything, so at most one
			// receive is ever outstanding.
			_socket.EndReceive (asyncReceiveResult);

			// A null value ends the task with the text gathered so far.
			if (returnValue == null)
				return null;

			int bytesReceived = (int) returnValue;
			// The terminator is searched in the whole accumulated string, so a "\r\n\r\n" split
			// across two chunks is still found. ASCII maps bytes above 127 to '?'.
			_responseString += Encoding.ASCII.GetString (_buffer, 0, bytesReceived);

			// A receive of no bytes: the peer closed before the head ended
			if (bytesReceived == 0 || _responseString.IndexOf ("\r\n\r\n") > -1)
				return null;

			// Reuses the same 512-byte buffer; its earlier contents have already been appended to
			// the string.
			return asyncReceiveResult = _socket.BeginReceive (_buffer, 0, _buffer.Length, System.Net.Sockets.SocketFlags.None, null, null);
		}

		protected override object FinishTask (object returnValue)
		{
			// May hold body bytes that arrived in the same chunk as the end of the head.
			return _responseString;
		}

	}
}
