namespace System.Net.Sockets
{
	using System;
	using System.Text;
	using System.Net;
	
	using Symbian.Net.Sockets;
	using Symbian.Net;
	using System.Net.IOTasks;
	using Symbian;
	/// <summary>
	/// Provides access to typical Berkeley Sockets methods and properties.
	/// </summary>
	/// <remarks>
	/// The .NET Compact Framework Socket class is a partial implementation of the full .NET Socket class. 
	/// Additional methods and properties are provided to simplify the migration of sockets-based Windows CE applications.
	/// <p>For additional information regarding the full .NET Socket class, please refer to the .NET documentation.</p>
	/// <p><strong>Windows CE .NET Note:</strong> If you are programming using connection-based platforms, such as dial-up connections, 
	/// an active connection must be established before calling any Socket stream methods.</p></remarks>
	public class Socket : IDisposable
	{
		#region Fields
		/// <summary>
		/// Listen replaces any backlog above this value, or below 0, with this value.
		/// </summary>
		private	const int		symbianMaxBacklog	= 338;
		/// <summary>
		/// Internal so the IO tasks can issue requests and cancels on it directly.
		/// </summary>
		internal RSocket		rsocket;
		/// <summary>
		/// Built from the managed family, type and protocol, and used to translate option names and
		/// levels. The uint constructor does not set it.
		/// </summary>
		private	RSocketState	socketState;
		private	AddressFamily	address_family;
		private	SocketType		socket_type;
		private	ProtocolType	protocol_type;
		
		/// <summary>
		/// Exists once ConstructSecureSocket has run, and is cleared by CloseSecureSocket.
		/// socketSecured, not this field, decides whether Send and Receive use the secure tasks.
		/// </summary>
		internal CSecureSocket	csecureSocket;
		internal bool		socketSecured		= false;
		private  bool		secureSocketInitPending = false;
		private  string		secureSocketHostname;

		/// <summary>
		/// Set by an accepted socket, a completed connect, a synchronous Send and a ReceiveFrom.
		/// Cleared by Dispose and by receive status -25.
		/// </summary>
		internal	bool	connected;
		/// <summary>
		/// When false, synchronous Connect, Send, Receive, SendTo and ReceiveFrom throw
		/// InvalidOperationException. Accept and the Begin methods do not look at it.
		/// </summary>
		internal	bool	blocking = true;
		internal	bool	blocking_override;
		
		/// <summary>
		/// Set by a successful Bind. Listen refuses to run without it.
		/// </summary>
		private bool bound;
		/// <summary>
		/// Set only on the explicit Dispose path. The finalizer sets disposed but not closed.
		/// </summary>
		private bool	closed;
		internal bool	disposed;
		
		/// <summary>
		/// -1 means no limit, and the plain tasks are used. Any other value is multiplied by 1000
		/// and passed to the timeout task's Invoke.
		/// </summary>
		internal int		sendTimeout = -1;
		internal int		receiveTimeout = -1;
		
		// Takes care of abstracting away the IO operations
		private AcceptTask			asyncAcceptTask;
		/// <summary>
		/// Each slot holds the one outstanding asynchronous task of its kind. The End methods clear
		/// their slot in a finally block, and Dispose cancels whatever is still set.
		/// </summary>
		private ConnectTask			asyncConnectTask;
		/// <summary>
		/// Shared by BeginSend and BeginSendTo, so only one asynchronous send of either kind may be
		/// outstanding.
		/// </summary>
		private ActiveIOTask	asyncSendTask;
		/// <summary>
		/// Shared by BeginReceive and BeginReceiveFrom, so only one asynchronous receive of either
		/// kind may be outstanding.
		/// </summary>
		private ActiveIOTask	asyncRecvTask;
		private SecureHandshakeTask asyncSecureHandshakeTask;
		
		#endregion

		#region Properties
		
		/// <summary>
		/// Gets the <see cref="AddressFamily"/> of the <see cref="Socket"/>.
		/// </summary>
		/// <value>
		/// One of the <see cref="AddressFamily"/> values.
		/// </value>
		/// <seealso cref="AddressFamily"/>
		/// <remarks>Not all address families are supported on the Windows Compact Framework.</remarks>
		public AddressFamily AddressFamily
		{
			get { return this.address_family; }
		}
		
		/// <summary>
		/// Gets the amount of data that is waiting to be read on the <see cref="Socket"/>.
		/// </summary>
		/// <value>
		/// The amount of data waiting in the network's internal buffer.
		/// </value>
		public
		int Available
		{
			get
			{
				// Throws only after an explicit Dispose. Otherwise the native byte count is
				// queried each time.
				DisposedClosedCheck();
				return GetAvailable();
			}
		}
		
		private
		int GetAvailable()
		{
			int	available = 0;
			// The pending byte count is read as a 4-byte int at socket level.
			int	err = rsocket.GetOpt((uint) Symbian.Net.Sockets.SocketOptionName.KSOReadBytesPending, (uint) Symbian.Net.Sockets.SocketOptionLevel.Socket, ref available);
			Utility.MapSocketErrorToSocketException(err);
			
			return (available);
		}
		
		/// <summary>
		/// Indicates whether synchronous methods are blocking.
		/// </summary>
		/// <value>
		/// <b>true</b> if the <see cref="Socket"/> is in blocking mode; otherwise, <b>false</b>.
		/// </value>
		/// <remarks>
		/// Synchronous methods that block execution are the various Receive and Send methods as well as Accept and Connect.
		/// </remarks>
		public
		bool Blocking
		{
			get
			{
				DisposedClosedCheck();
				return(blocking);
			}
			
			set
			{
				DisposedClosedCheck();
				blocking = value;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether a <see cref="Socket"/> is connected to a remote host as of the last operation.
		/// </summary>
		/// <value>
		/// <b>true</b> if the state of the socket was indicated as connected as of the last operation; otherwise, <b>false</b>.
		/// </value>
		public
		bool Connected
		{
			get { return (connected); }
		}
		
		/// <summary>
		/// Gets the operating system handle for the <see cref="Socket"/>.
		/// </summary>
		/// <value>
		/// The operating system handle for the <see cref="Socket"/>.
		/// </value>
		public
		IntPtr Handle
		{
			// The native subsession handle wrapped as a pointer, not a managed allocation.
			get {  return(new IntPtr (rsocket.SubSessionHandle)); }
		}
		
		/// <summary>
		/// Gets the local end point.
		/// </summary>
		/// <value>
		/// An <see cref="EndPoint"/> instance containing the local IP address and port number.
		/// </value>
		/// <seealso cref="EndPoint"/>
		/// <seealso cref="IPEndPoint"/>
		public
		EndPoint LocalEndPoint
		{
			get
			{
				DisposedClosedCheck();
				return (GetLocalEndPoint());
				
			}
		}
		
		private
		EndPoint GetLocalEndPoint()
		{
			TSockAddr addr = TSockAddr.CreateTSockAddress();
			// The native call fills addr in place, then it is converted to a managed endpoint.
			rsocket.LocalName(ref addr);
			return (Utility.CreateFromAddress(addr));
		}
		
		/// <summary>
		/// Gets the <see cref="ProtocolType"/> of the <see cref="Socket"/>.
		/// </summary>
		/// <value>
		/// One of the <see cref="ProtocolType"/> values.
		/// </value>
		/// <seealso cref="ProtocolType"/>
		public
		ProtocolType ProtocolType
		{
			get { return (this.protocol_type); }
		}
		
		/// <summary>
		/// Gets the remote end point.
		/// </summary>
		/// <value>
		/// An <see cref="EndPoint"/> instance containing the remote IP address and port number.
		/// </value>
		/// <seealso cref="EndPoint"/>
		/// <seealso cref="IPEndPoint"/>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		EndPoint RemoteEndPoint
		{
			get
			{
				DisposedClosedCheck();
				return (GetRemoteEndpoint());
				
			}
		}
		
		private
		EndPoint GetRemoteEndpoint()
		{
			TSockAddr addr = TSockAddr.CreateTSockAddress();
			// Fills addr with the peer's address.
			rsocket.RemoteName(ref addr);
			return (Utility.CreateFromAddress(addr));
		}
		
		/// <summary>
		/// Gets the <see cref="SocketType"/> of the <see cref="Socket"/>.
		/// </summary>
		/// <value>
		/// One of the <see cref="SocketType"/> values.
		/// </value>
		/// <seealso cref="SocketType"/>
		public
		SocketType SocketType
		{
			get { return (this.socket_type); }
		}
		
		#endregion
		
		/// <summary>
		/// Initializes a new instance of .NET <see cref="Socket"/> subclass for the specified address family, socket type, and protocol that uses an existing native <see cref="RSocket"/>.
		/// </summary>
		/// <param name="family">One of the <see cref="AddressFamily"/> values that specifies the addressing scheme of the socket.</param>
		/// <param name="type">One of the <see cref="SocketType"/> values that specifies the type of the socket.</param>
		/// <param name="proto">One of the <see cref="ProtocolType"/> values that specifies the protocol of the socket.</param>
		/// <param name="sock">A valid native <see cref="RSocket"/>.</param>
		/// <remarks>The preferred constructor to use in almost all scenarios is <see cref="Socket(AddressFamily, SocketType, ProtocolType)"/>.</remarks>
		/// <seealso cref="Socket(AddressFamily, SocketType, ProtocolType)" />
		/// <seealso cref="AddressFamily" />
		/// <seealso cref="SocketType" />
		/// <seealso cref="ProtocolType" />
		internal Socket(AddressFamily family, SocketType type, ProtocolType proto, RSocket sock)
		{
			address_family = family;
			socket_type = type;
			protocol_type = proto;
			rsocket = sock;
			// Used for accepted sockets, so socketState is rebuilt from the listener's family,
			// type and protocol.
			socketState = new RSocketState (type, family, proto);
			
			// An accepted socket starts connected, with no call to Connect.
			connected = true;
		}
		
		/// <summary>
		/// Initializes a <see cref="Socket"/> that opens a new underlying <see cref="RSocket"/>
		/// </summary>
		/// <param name="family">The address family used for this socket</param>
		/// <param name="type">The socket type used for this socket</param>
		/// <param name="proto">The protocol to be used with this socket</param>
		/// <remarks>This constructor should never be used by application developers.</remarks>
		internal
		Socket(uint family, uint type, uint proto)
		{
			// Opens with raw native values and sets neither socketState nor the managed family,
			// type and protocol. The option methods depend on socketState.
			rsocket = new RSocket();
			Symbian.Utilities.MapNativeErrorToManagedException
						 (rsocket.Open(RSocketServ.DefaultInstance(),
								     family, type, proto
							)
						 );
			
		}
		
		/// <overload><summary>Initializes a new instance of the .NET <see cref="Socket"/> subclass for the specified address family, socket type, protocol, and underlying <see cref="RSocket"/>
		/// </summary></overload>
		/// <summary>
		/// Initializes a new instance of .NET <see cref="Socket"/> subclass for the specified address family, socket type, and protocol.
		/// </summary>
		/// <param name="family">One of the <see cref="AddressFamily"/> values that specifies the addressing scheme of the socket.</param>
		/// <param name="type">One of the <see cref="SocketType"/> values that specifies the type of the socket.</param>
		/// <param name="proto">One of the <see cref="ProtocolType"/> values that specifies the protocol of the socket.</param>
		/// <seealso cref="AddressFamily" />
		/// <seealso cref="SocketType" />
		/// <seealso cref="ProtocolType" />
		/// <remarks>
		/// This constructor is the preferred constructor to use in most scenarios. If additional control is desired and an existing <see cref="RSocket"/> needs to be used,
		/// the <see cref="Socket(AddressFamily, SocketType, ProtocolType, RSocket)"/> constructor may be used instead.
		/// <p>Note that the correct family, type, and protocol must be specified.
		/// Not all platform implementations support all combinations.</p></remarks>
		public
		Socket(AddressFamily family, SocketType type, ProtocolType proto)
		{
			// Only InterNetwork combinations are checked before anything native is opened. For
			// example, InterNetwork with Stream and Udp throws WSAEPROTONOSUPPORT. Other families
			// go straight to the native open.
			if (family == AddressFamily.InterNetwork && !ProtocolCheckFactory.CreateValidator(family, type).IsValidProtocol(proto))
				throw new SocketException(WinsockError.WSAEPROTONOSUPPORT);
			
			address_family = family;
			socket_type = type;
			protocol_type = proto;

			rsocket = new RSocket();
			socketState = new RSocketState (type, family, proto);
			
			// For the lower address families use the open call that takes
			// the default connection, otherwise use a generic open call.

			if( (int) family <= 29 )
			{
				// Family values up to 29 open on the default connection.
				int result = rsocket.Open(
						RSocketServ.DefaultInstance(),
								(uint) socketState.AddressFamily,
								(uint) socketState.SocketType,
								(uint) socketState.ProtocolType,
								RConnection.Default);
				
				// Any non-zero result throws, carrying the native code and a fixed message.
				if(result != 0)
				{
					throw new SocketException(result,
						"The combination of addressFamily, socketType, and protocolType results in an invalid socket");
				}
			}
			else
			{
				// Family values above 29 use the open without a connection. Errors go through the
				// general native-to-managed mapping rather than SocketException.
				Symbian.Utilities.MapNativeErrorToManagedException
						 (rsocket.Open(
                                        RSocketServ.DefaultInstance(),
								        (uint) socketState.AddressFamily,
								        (uint) socketState.SocketType,
								        (uint) socketState.ProtocolType
							            )
						 );
			}
		}
		
		/// <summary>
		/// The destructor for Socket.
		/// </summary>
		~Socket()
		{
			// The finalizer path skips the explicit branch. The native socket is not released, no
			// task is cancelled, and only the flags change.
			Dispose(false);
		}

		/// <overload><summary>Creates a new .NET <see cref="Socket"/> instance</summary></overload>
		/// <summary>
		/// Creates a new System.Net.Socket instance to handle an incoming connection.
		/// </summary>
		/// <returns>
		/// A System.Net.Socket instance to handle the new connection.
		/// </returns>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		Socket Accept()
		{
			DisposedClosedCheck();

			// Synchronous accept ignores the blocking flag. Invoke returns only once a connection
			// has been accepted or the task has failed.
			AcceptTask accept = new AcceptTask(this);
			return (Socket)accept.Invoke();
		}

		/// <summary>
		/// Begins an asynchronous call to <see cref="Accept"/> to accept an incoming connection attempt.<br/>
		/// </summary>
		/// <param name="callback">An <see cref="AsyncCallback"/> delegate that references the method to invoke when the operation is complete.</param>
		/// <param name="state">A user-defined object containing information about the accept operation.</param>
		/// <returns>
		/// An <see cref="IAsyncResult"/> object that references the asynchronous creation of the .NET <see cref="Socket"/> that will be accepted.
		/// </returns>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// Once a callback is specified, the code referenced by the callback delegate will be called on a seperate thread when the operation completes.
		/// </remarks>
		public 
		IAsyncResult BeginAccept(AsyncCallback callback, object state)
		{
			DisposedClosedCheck();

			// Replaces any earlier accept task without checking whether one is still outstanding.
			asyncAcceptTask = new AcceptTask(this);
			return asyncAcceptTask.BeginInvoke(callback, state);
		}
		
		/// <summary>
		/// Asynchronously accepts an incoming connection attempt and creates a new System.Net.Socket to handle remote host communication.
		/// </summary>
		/// <param name="asyncResult">
		///		The result of an asynchronous operation.
		/// </param>
		/// <returns>A System.Net.Socket instance to handle communication with the remote host.</returns>
		/// <exception cref="ArgumentNullException">asyncResult is a null reference.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		Socket EndAccept(IAsyncResult asyncResult)
		{
			DisposedClosedCheck();
			if (asyncResult == null)
				throw new ArgumentNullException("result");
			
			object retVal;
			try
			{
				// The slot is cleared in finally, so a failed accept still allows the next
				// BeginAccept.
				retVal = asyncAcceptTask.EndInvoke(asyncResult);
			}
			finally
			{
				asyncAcceptTask = null;
			}
			if (retVal != null)
			{
				return (Socket) retVal;
			}
			else return null;
				
		}
	
		/// <summary>
		/// Establishes a connection to a remote host.
		/// </summary>
		/// <param name="remoteEP">An <see cref="EndPoint"/> that represents the remote host.</param>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// Upon successful completion, the <see cref="Socket"/> is connected to the remote host.
		/// </remarks>
		
		public 
		void Connect(EndPoint remoteEP)
		{
			DisposedClosedCheck();
			if (remoteEP == null)
				throw new ArgumentNullException("remoteEP");
			
			IPEndPoint endPoint;
			// Only an IPEndPoint gets the check for IPAddress.Any. Other endpoint types go
			// straight to the native connect.
			if (remoteEP is IPEndPoint)
			{
				endPoint = (IPEndPoint)remoteEP;
				if (endPoint.Address.Equals(IPAddress.Any))
					throw new SocketException(WinsockError.WSAEADDRNOTAVAIL);
			}

			// Checked after the argument checks, so a null endpoint throws ArgumentNullException
			// even on a non-blocking socket.
			if (!blocking)
				throw new InvalidOperationException("Synchronous calls are not supported on non-blocking Sockets.Set Blocking=true or use the asynchronous methods.");

			// Invoke returns once the connect completes. ConnectTask.Run then sets connected.
			ConnectTask connect = new ConnectTask(this, remoteEP);
			connect.Invoke();
		}
		
		/// <summary>
		/// Begins an asynchronous request for a remote host connection to the specified <see cref="EndPoint"/>.
		/// </summary>
		/// <param name="remoteEP">An <see cref="EndPoint"/> instance representing the remote device.</param>
		/// <param name="callback">An <see cref="AsyncCallback"/> delegate that references the method to invoke when the operation is complete.</param>
		/// <param name="state">A user-defined object containing information about the accept operation.</param>
		/// <returns>An <see cref="IAsyncResult"/> instance that references the asynchronous creation of the remote host connection.</returns>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// Once a callback is specified, the code referenced by the callback delegate will be called on a seperate thread when the operation completes.
		/// </remarks>
		public
		IAsyncResult BeginConnect(EndPoint remoteEP, AsyncCallback callback, object state)
		{
			DisposedClosedCheck();
			
			if (remoteEP == null)
				throw new ArgumentNullException("end_point");
			if (remoteEP is IPEndPoint)
			{
				IPEndPoint endPoint = (IPEndPoint)remoteEP;
				if (endPoint.Address.Equals(IPAddress.Any))
					throw new SocketException(WinsockError.WSAEADDRNOTAVAIL);
			}

			// Replaces any earlier connect task without a busy check. The blocking flag is not
			// consulted here.
			asyncConnectTask = new ConnectTask(this, remoteEP);
			return asyncConnectTask.BeginInvoke(callback, state);
		}

		/// <summary>
		/// Ends a pending asynchronous connection request.
		/// </summary>
		/// <param name="asyncResult">
		///		The result of an asynchronous operation.
		/// </param>
		/// <exception cref="ArgumentNullException"><i>asyncResult</i> is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework Socket method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		void EndConnect(IAsyncResult asyncResult)
		{
			DisposedClosedCheck();
			if (asyncResult == null) 
				throw new ArgumentNullException("result");

			try
			{
				// The slot is cleared in finally, so a failed connect does not block the next
				// BeginConnect.
				asyncConnectTask.EndInvoke(asyncResult);
			}
			finally
			{
				asyncConnectTask = null;
			}
		}
		
		/// <overload><summary>Sends data to a connected <see cref="Socket"/>.</summary></overload>
		/// <summary>
		/// Sends data to a connected <see cref="Socket"/> and returns the number of bytes sent.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that contains the data to send.
		/// </param>
		/// <returns>
		/// The number of bytes sent to the <see cref="Socket"/> subclass.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int Send(byte[] buffer)
		{
			return Send(buffer, 0, buffer.Length, SocketFlags.None);
		}
		
		/// <summary>
		/// Sends data to a connected <see cref="Socket"/> using the specified SocketFlags and returns the number of bytes sent.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that contains the data to send.
		/// </param>
		/// <param name="socketFlags">
		/// A bitwise combination of the <see cref="SocketFlags"/> values.
		/// </param>
		/// <returns>
		/// The number of bytes sent to the <see cref="Socket"/> subclass.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int Send(byte[] buffer, SocketFlags socketFlags)
		{
			return Send(buffer, 0, buffer.Length, socketFlags);
		}
		
		/// <summary>
		/// Sends data to a connected <see cref="Socket"/> using the specified SocketFlags and returns the number of bytes sent.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that contains the data to send.
		/// </param>
		/// <param name="size">
		/// The number of bytes to send.
		/// </param>
		/// <param name="socketFlags">
		/// A bitwise combination of the <see cref="SocketFlags"/> values.
		/// </param>
		/// <returns>
		/// The number of bytes sent to the <see cref="Socket"/> subclass.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int Send(byte[] buffer, int size, SocketFlags socketFlags)
		{
			return (Send(buffer, 0, size, socketFlags));
		}
		
		/// <summary>
		/// Sends data up to the specified size to a connected <see cref="Socket"/> starting from an offset and using the specified SocketFlags and returns the number of bytes sent.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that contains the data to send.
		/// </param>
		/// <param name="offset">
		/// The starting position in the buffer.
		/// </param>
		/// <param name="size">
		/// The number of bytes to send.
		/// </param>
		/// <param name="socketFlags">
		/// A bitwise combination of the <see cref="SocketFlags"/> values.
		/// </param>
		/// <returns>
		/// The number of bytes sent to the <see cref="Socket"/> subclass.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"> offset is less than 0 or size is invalid for offset.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int Send(byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			SendReceiveChecks(buffer, offset, size, socketFlags);
			// A zero-size send returns 0 without a native call. It also returns before the
			// blocking check, so a non-blocking socket still gets 0.
			if (size == 0)
				return 0;

			if (!blocking)
				throw new InvalidOperationException("Synchronous calls are not supported on non-blocking Sockets.Set Blocking=true or use the asynchronous methods.");

			object	retVal = null;
			// Secured sockets send through csecureSocket, and socketFlags are not used on that
			// path.
			if (socketSecured)
			{
				if (sendTimeout == -1)
				{
					SecureSendTask secureSend = new SecureSendTask (csecureSocket, buffer, offset, size);
					retVal = secureSend.Invoke();
				}
				else
				{
					try
					{
						SecureSendTimeoutTask secureSendTimeout = new SecureSendTimeoutTask (csecureSocket, buffer, offset, size);
						// sendTimeout is multiplied by 1000 before it reaches Invoke. For example,
						// 3000 becomes 3000000.
						retVal = secureSendTimeout.Invoke(sendTimeout * 1000);
					}
					catch (TimeoutException te)
					{
						throw te;
					}
				}
			}
			else
			{
				if (sendTimeout == -1)
				{
					SendTask send = new SendTask(this, buffer, offset, size, socketFlags);
					retVal = send.Invoke();
				}
				else
				{
					try
					{
						SendTimeoutTask sendTimeout = new SendTimeoutTask(this, buffer, offset, size, socketFlags);
						retVal = sendTimeout.Invoke(this.sendTimeout * 1000);
					}
					catch(TimeoutException te)
					{
						throw te;
					}
				}
			}
	
			// Set after any completed send, on the plain path and the secure path alike.
			connected = true;
			// A null result is reported as 0 bytes.
			return (retVal == null) ? 0 : (int)retVal;
		}
		
		/// <overload><summary>Begins to asynchronously send data to a connected <see cref="Socket"/>.
		/// </summary></overload>
		/// <summary>
		/// Begins to asynchronously send data to a connected <see cref="Socket"/>, starting at a specified offset in the buffer, and using the specified SocketFlags.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that contains the data to send.
		/// </param>
		/// <param name="offset">
		/// The starting position in the buffer.
		/// </param>
		/// <param name="size">
		/// The number of bytes to send.
		/// </param>
		/// <param name="socketFlags">
		/// A bitwise combination of the <see cref="SocketFlags"/> values.
		/// </param>
		/// <param name="callback">
		/// An <see cref="AsyncCallback"/> delegate that references the method to invoke when the operation is complete.
		/// </param>
		/// <param name="state">
		/// A user-defined object containing information about the accept operation.
		/// </param>
		/// <returns>
		/// An <see cref="IAsyncResult"/> that references the asynchronous send.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"> offset is less than 0 or the specified size is invalid based on the specified offset.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// You must explicity call EndSend to obtain the amount of bytes sent and to free resources.
		/// </remarks>
		public 
		IAsyncResult BeginSend(byte[] buffer, int offset, int size, SocketFlags socketFlags, 
							   AsyncCallback callback, object state)
		{
			// No blocking check and no zero-size shortcut: size 0 still issues a native send.
			SendReceiveChecks(buffer, offset, size, socketFlags);

			// One outstanding asynchronous send per socket, and the slot is shared with
			// BeginSendTo.
			if (asyncSendTask != null)
				throw new NotSupportedException("Outstanding Asynchronous Socket Send Operation");
			
			if (socketSecured)
			{
				// The asynchronous path never uses sendTimeout. It always uses the plain tasks.
				asyncSendTask = new SecureSendTask(csecureSocket, buffer, offset, size);
			}
			else
			{
				asyncSendTask = new SendTask(this, buffer, offset, size, socketFlags);
			}
			
			return (asyncSendTask.BeginInvoke(callback, state));
		}
		
		/// <summary>
		/// Ends a pending asynchronous send.
		/// </summary>
		/// <param name="asyncResult">
		///		The result of an asynchronous operation.
		/// </param>
		/// <returns>
		/// The number of bytes sent to the <see cref="Socket"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException"><i>asyncResult</i> is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int EndSend(IAsyncResult asyncResult)
		{
			DisposedClosedCheck();	
			if (asyncResult == null)
				throw new ArgumentNullException("result");

			object retVal;
			try
			{
				retVal = asyncSendTask.EndInvoke(asyncResult);
			}
			finally
			{
				// Cleared in finally, so a failed EndSend frees the slot for the next BeginSend or
				// BeginSendTo.
				asyncSendTask = null;
			}
			
			return (retVal == null) ? 0 : (int)retVal;
		}
		
		/// <overload><summary>Receives data from a bound <see cref="Socket"/> into a receive buffer.</summary></overload>
		/// <summary>
		/// Receives data from a bound <see cref="Socket"/> into the receive buffer.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that is the data buffer to receive the data.
		/// </param>
		/// <returns>
		/// The number of bytes received.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int Receive(byte[] buffer)
		{
			return (Receive(buffer, 0, buffer.Length, SocketFlags.None));
		}
		
		/// <summary>
		/// Receives data from a bound <see cref="Socket"/> into the receive buffer, using the specified SocketFlags.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that is the data buffer to receive the data.
		/// </param>
		/// <param name="flags">
		/// A bitwise combination of the <see cref="SocketFlags"/> values.
		/// </param>
		/// <returns>
		/// The number of bytes received.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int Receive(byte[] buffer, SocketFlags flags)
		{
			return (Receive(buffer, 0, buffer.Length, flags));
		}
		
		/// <summary>
		/// Receives data from a bound <see cref="Socket"/> into the receive buffer, using the specified SocketFlags.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that is the data buffer to receive the data.
		/// </param>
		/// <param name="size">
		/// The number of bytes to receive.
		/// </param>
		/// <param name="flags">
		/// A bitwise combination of the <see cref="SocketFlags"/> values.
		/// </param>
		/// <returns>
		/// The number of bytes received.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		int Receive(byte[] buffer, int size, SocketFlags flags)
		{
			return (Receive(buffer, 0, size, flags));
		}
		
		/// <summary>
		/// Receives data from a bound <see cref="Socket"/> into a receive buffer, using the specified SocketFlags, up to the specified size.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that is the data buffer to receive the data.
		/// </param>
		/// <param name="size">
		/// The number of bytes to receive.
		/// </param>
		/// <param name="offset">
		/// The starting position in the buffer.
		/// </param>
		/// <param name="socketFlags">
		/// A bitwise combination of the <see cref="SocketFlags"/> values.
		/// </param>
		/// <returns>
		/// The number of bytes received.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">offset is less than 0 or the specified size is invalid based on the specified offset.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		int Receive(byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			SendReceiveChecks(buffer, offset, size, socketFlags);

			// Datagram sockets go to ReceiveFrom with a throwaway Any:0 endpoint. The sender's
			// address is discarded, and the argument checks run a second time there.
			if (this.SocketType == SocketType.Dgram)
			{
				EndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
				return (ReceiveFrom(buffer, offset, size, socketFlags, ref endPoint));
			}

			// The check comes after the datagram redirect, because ReceiveFrom performs its own.
			if (!blocking)
				throw new InvalidOperationException("Synchronous calls are not supported on non-blocking Sockets.Set Blocking=true or use the asynchronous methods.");

			object retVal = null;
			// Secured sockets receive through csecureSocket, and socketFlags are not used on that
			// path.
			if (socketSecured)
			{
				if (receiveTimeout == -1)
				{
					SecureRecvTask secureRecv = new SecureRecvTask(csecureSocket, buffer, offset, size);
					retVal = secureRecv.Invoke();
				}
				else
				{
					try
					{
					SecureRecvTimeoutTask secureRecvTimeout = new SecureRecvTimeoutTask(csecureSocket, buffer, offset, size);
					// receiveTimeout is multiplied by 1000 before it reaches Invoke.
					retVal = secureRecvTimeout.Invoke(receiveTimeout * 1000);
					}
					catch(TimeoutException te)
					{
						throw te;
					}
				}
			}
			else
			{
				if (receiveTimeout == -1)
				{
					RecvTask recv = new RecvTask(this, buffer, offset, size, socketFlags);
					retVal = recv.Invoke();
				}
				else
				{
					try
					{
						RecvTimeoutTask recvTimeout = new RecvTimeoutTask(this, buffer, offset, size, socketFlags);
						retVal = recvTimeout.Invoke(receiveTimeout * 1000);
					}
					catch(TimeoutException te)
					{
						throw te;
					}			
				}										 
			}
			
			// A null result is reported as 0 bytes. Status -25 from the plain tasks also yields
			// the received length, possibly 0, instead of an exception.
			return retVal == null ? 0 : (int)retVal;
		}
		
		/// <overload><summary>Begins to asynchronously receive data from a connected <see cref="Socket"/>.</summary></overload>
		/// <summary>
		/// Begins to asynchronously receive data from a connected <see cref="Socket"/>, starting at a specified offset in the buffer, and using the specified SocketFlags.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that is the storage location for the received data.
		/// </param>
		/// <param name="offset">
		/// The starting position in the buffer.
		/// </param>
		/// <param name="size">
		/// The number of bytes to receive.
		/// </param>
		/// <param name="socketFlags">
		/// A bitwise combination of the <see cref="SocketFlags"/> values.
		/// </param>
		/// <param name="callback">
		/// An <see cref="AsyncCallback"/> delegate that references the method to invoke when the operation is complete.
		/// </param>
		/// <param name="state">
		/// A user-defined object containing information about the receive operation.
		/// </param>
		/// <returns>
		/// An <see cref="IAsyncResult"/> that references the asynchronous receive.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">offset is less than 0 or the specified size is invalid based on the specified offset.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// You must call the <see cref="EndReceive"/> method to determine the number of bytes received.
		/// </remarks>
		public
		IAsyncResult BeginReceive(byte[] buffer, int offset, int size, SocketFlags socketFlags,
								  AsyncCallback callback, object state)
		{
			// No blocking check and no datagram redirect here. The asynchronous path also never
			// uses receiveTimeout.
			SendReceiveChecks(buffer, offset, size, socketFlags);

			// One outstanding asynchronous receive per socket, and the slot is shared with
			// BeginReceiveFrom.
			if (asyncRecvTask != null)
				throw new NotSupportedException("Outstanding Asynchronous Socket Receive Operation");
			
			if (socketSecured)
			{
				asyncRecvTask = new SecureRecvTask(csecureSocket, buffer, offset, size);
			}
			else
			{
				asyncRecvTask = new RecvTask(this, buffer, offset, size, socketFlags);
			}
			
			return (asyncRecvTask.BeginInvoke(callback, state));
		}
		
		/// <summary>
		/// Ends a pending asynchronous read.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> that references a pending asynchronous read.</param>
		/// <returns>
		/// The number of bytes received.
		/// </returns>
		/// <exception cref="ArgumentNullException"><i>asyncResult</i> is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		int EndReceive(IAsyncResult asyncResult)
		{
			DisposedClosedCheck();
			if (asyncResult == null)
				throw new ArgumentNullException("result");

			object retVal;
			try
			{
				retVal = asyncRecvTask.EndInvoke(asyncResult);
			}
			finally
			{
				// Cleared in finally, so a failed EndReceive frees the slot.
				asyncRecvTask = null;
			}
			
			return (retVal == null) ? 0 : (int)retVal;
		}
		
		/// <overload><summary>Sends a datagram to a specific remote host.</summary></overload>
		/// <summary>
		/// Sends a datagram to a specific remote host.
		/// </summary>
		/// <param name="buffer">An array of type <see cref="Byte"/> that contains the data to be sent.</param>
		/// <param name="remoteEP">An <see cref="EndPoint"/> that represents the remote destination for the data.</param>
		/// <returns>
		/// The number of bytes sent to the <see cref="Socket"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		int SendTo(byte[] buffer, EndPoint remoteEP)
		{
			return (SendTo(buffer, 0, buffer.Length, SocketFlags.None, remoteEP));
		}
		
		/// <summary>
		/// Sends a datagram to a specific remote host using the specified SocketFlags.
		/// </summary>
		/// <param name="buffer">An array of type <see cref="Byte"/> that contains the data to be sent.</param>
		/// <param name="flags">A bitwise combination of the <see cref="SocketFlags"/> values.</param>
		/// <param name="remoteEP">An <see cref="EndPoint"/> that represents the logical remote host.</param>
		/// <returns>
		/// The number of bytes sent to the <see cref="Socket"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		int SendTo(byte[] buffer, SocketFlags flags, EndPoint remoteEP)
		{
			return (SendTo(buffer, 0, buffer.Length, flags, remoteEP));
		}
		
		/// <summary>
		/// Sends a datagram to a specific remote host.
		/// </summary>
		/// <param name="buffer">An array of type <see cref="Byte"/> that contains the data to be sent.</param>
		/// <param name="size">The number of bytes to send.</param>
		/// <param name="remoteEP">An <see cref="EndPoint"/> that represents the logical remote host.</param>
		/// <param name="flags">A bitwise combination of the <see cref="SocketFlags"/> values.</param>
		/// <returns>
		/// The number of bytes sent to the <see cref="Socket"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int SendTo(byte[] buffer, int size, SocketFlags flags, EndPoint remoteEP)
		{
			return (SendTo(buffer, 0, size, flags, remoteEP));
		}
		
		/// <summary>
		/// Sends the specified number of bytes of data to a specific remote host, using the specified SocketFlags and starting at the specified offset in the buffer.
		/// </summary>
		/// <param name="buffer">An array of type <see cref="Byte"/> that contains the data to be sent.</param>
		/// <param name="offset">The starting position in the buffer.</param>
		/// <param name="size">The number of bytes to send.</param>
		/// <param name="socketFlags">A bitwise combination of the <see cref="SocketFlags"/> values.</param>
		/// <param name="remoteEP">An <see cref="EndPoint"/> that represents the logical remote host.</param>
		/// <returns>
		/// The number of bytes sent to the <see cref="Socket"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">offset is less than 0 or the specified size is invalid based on the specified offset.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// If the System.Net.Sockets.ProtocolType is Tcp, <see cref="SendTo"/> ignores the remote <see cref="EndPoint"/> and acts as <see cref="Send"/>.
		/// </remarks>
		public 
		int SendTo(byte[] buffer, int offset, int size, SocketFlags socketFlags, EndPoint remoteEP)
		{
			// For TCP, remoteEP is ignored, and may even be null, because the endpoint check comes
			// after this branch.
			if (protocol_type == ProtocolType.Tcp)
				return Send(buffer, offset, size, socketFlags);

			// The argument checks and the null endpoint check apply only to non-TCP sockets.
			SendToReceiveFromChecks(buffer, offset, size, socketFlags, ref remoteEP);
				
			if (!blocking)
				throw new InvalidOperationException("Synchronous calls are not supported on non-blocking Sockets.Set Blocking=true or use the asynchronous methods.");
				
			// Invoke waits for completion. No timeout applies to SendTo.
			SendToTask sendTo = new SendToTask(this, remoteEP, buffer, offset, size, socketFlags);
			object retVal = sendTo.Invoke();
			return retVal == null ? 0 : (int)retVal;
		}

		/// <overload><summary>Begins to asynchronously send datagram data to the specified remote host</summary></overload>
		/// <summary>
		/// Begins to asynchronously send datagram data to the specified remote host, starting the specified <see cref="Byte"/> position in the data buffer, using the specified SocketFlags, and specifying the remote host using an endpoint.
		/// </summary>
		/// <param name="buffer">
		/// An array of type <see cref="Byte"/> that contains the data to be sent.</param>
		/// <param name="offset">The starting position in the buffer.</param>
		/// <param name="size">The number of bytes to send.</param>
		/// <param name="socketFlags">A bitwise combination of the <see cref="SocketFlags"/> values.</param>
		/// <param name="remoteEP">An <see cref="EndPoint"/> instance representing the remote device.</param>
		/// <param name="callback">
		/// An <see cref="AsyncCallback"/> delegate that references the method to invoke when the operation is complete.
		/// </param>
		/// <param name="state">
		/// A user-defined object containing information about the accept operation.
		/// </param>
		/// <returns>
		/// An <see cref="IAsyncResult"/> that references the asynchronous data send.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">offset is less than 0 or the specified size is invalid based on the specified offset.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// You must call the <see cref="EndSendTo"/>  method to complete the asynchronous send.
		/// <p>
		/// If the System.Net.Sockets.ProtocolType is Tcp, <see cref="BeginSendTo"/> ignores the remote <see cref="EndPoint"/> and acts as <see cref="BeginSend"/>.
		/// </p>
		/// </remarks>
		public 
		IAsyncResult BeginSendTo(byte[] buffer, int offset, int size, SocketFlags socketFlags, EndPoint remoteEP, 
							     AsyncCallback callback, object state)
		{
			// TCP falls back to BeginSend before any endpoint check, so remoteEP is not looked at.
			if (protocol_type == ProtocolType.Tcp)
				return BeginSend(buffer, offset, size, socketFlags, callback, state);
			
			SendToReceiveFromChecks(buffer, offset, size, socketFlags, ref remoteEP);

			// Shares the send slot with BeginSend.
			if (asyncSendTask != null)
				throw new NotSupportedException("Outstanding Asynchronous Socket Send Operation");
			
			asyncSendTask = new SendToTask(this, remoteEP, buffer, offset, size, socketFlags);
			return asyncSendTask.BeginInvoke(callback, state);
		}
		
		/// <summary>
		/// Ends a pending asynchronous send datagram.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> that references a pending asynchronous datagram send.</param>
		/// <returns>
		/// The number of bytes sent to the <see cref="Socket"/>.
		/// </returns>
		/// <exception cref="ArgumentNullException"><i>asyncResult</i> is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int EndSendTo(IAsyncResult asyncResult)
		{
			// The TCP branch comes before the disposed and null checks, which EndSend then
			// performs itself.
			if (protocol_type == ProtocolType.Tcp)
				return EndSend(asyncResult);
			
			DisposedClosedCheck();
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");

			object retVal;
			try
			{
				retVal = asyncSendTask.EndInvoke(asyncResult);
			}
			finally
			{
				// Cleared in finally, so a failed send frees the slot.
				asyncSendTask = null;
			}
			
			return (retVal == null) ? 0 : (int)retVal;
		}
		
		/// <overload><summary>Receives a datagram into the buffer.</summary></overload>
		/// <summary>
		/// Receives a datagram into the buffer.
		/// </summary>
		/// <param name="buffer">An array of type <see cref="Byte"/> that is the storage location for the received data.</param>
		/// <param name="remoteEP">The remote <see cref="EndPoint"/>.</param>
		/// <returns>
		/// The number of bytes received.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		int ReceiveFrom(byte[] buffer, ref EndPoint remoteEP)
		{
			return (ReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None, ref remoteEP));
		}
		
		/// <summary>
		/// Receives a datagram into the buffer, using the specified SocketFlags.
		/// </summary>
		/// <param name="buffer">An array of type <see cref="Byte"/> that is the storage location for the received data.</param>
		/// <param name="socketFlags">A bitwise combination of the <see cref="SocketFlags"/> values.</param>
		/// <param name="remoteEP">The remote source <see cref="EndPoint"/>.</param>
		/// <returns>
		/// The number of bytes received.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		int ReceiveFrom(byte[] buffer, SocketFlags socketFlags, ref EndPoint remoteEP)
		{
			return (ReceiveFrom(buffer, 0, buffer.Length, socketFlags, ref remoteEP));
		}
		
		/// <summary>
		/// Receives a datagram into the data buffer.
		/// </summary>
		/// <param name="buffer">An array of type <see cref="Byte"/> that is the storage location for the received data.</param>
		/// <param name="size">The number of bytes to receive.</param>
		/// <param name="socketFlags">A bitwise combination of the <see cref="SocketFlags"/> values.</param>
		/// <param name="remoteEP">The remote source <see cref="EndPoint"/>.</param>
		/// <returns>
		/// The number of bytes received.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		int ReceiveFrom(byte[] buffer, int size, SocketFlags socketFlags, ref EndPoint remoteEP)
		{
			return (ReceiveFrom(buffer, 0, size, socketFlags, ref remoteEP));
		}

		/// <summary>
		/// Receives a datagram into the data buffer, using the specified <see cref="SocketFlags"/>, starting at the specified offset, and stores the <see cref="EndPoint"/> of the sender.
		/// </summary>
		/// <param name="buffer">An array of type <see cref="Byte"/> that is the storage location for the received data.</param>
		/// <param name="offset">The starting position in the buffer.</param>
		/// <param name="size">The number of bytes to receive.</param>
		/// <param name="socketFlags">A bitwise combination of the <see cref="SocketFlags"/> values.</param>
		/// <param name="remoteEP">The remote source <see cref="EndPoint"/>.</param>
		/// <returns>
		/// The number of bytes received.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">offset is less than 0 or the specified size is invalid based on the specified offset.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// If the System.Net.Sockets.ProtocolType is Tcp, <see cref="ReceiveFrom"/> ignores the remote <see cref="EndPoint"/> and acts as <see cref="Receive"/>.
		/// </remarks>
		public 
		int ReceiveFrom(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEP)
		{
			// For TCP, remoteEP is returned unchanged, because Receive does not report a sender.
			if (protocol_type == ProtocolType.Tcp)
				return Receive(buffer, offset, size, socketFlags);

			// A null remoteEP throws only for non-TCP sockets.
			SendToReceiveFromChecks(buffer, offset, size, socketFlags, ref remoteEP);
				
			if (!blocking)
				throw new InvalidOperationException("Synchronous calls are not supported on non-blocking Sockets.Set Blocking=true or use the asynchronous methods.");
				
			RecvFromTask recvFrom = new RecvFromTask(this, remoteEP, buffer, offset, size, socketFlags);
			object retVal = recvFrom.Invoke();
			// The caller's endpoint is replaced with the sender's address as set by
			// RecvFromTask.Run.
			remoteEP = recvFrom.EndPoint;
			return retVal == null ? 0 : (int)retVal;
		}
		
		/// <overload><summary>Begins to asynchronously receive datagram data at a specified location in the data buffer.</summary></overload>
		/// <summary>
		/// Begins to asynchronously receive a datagram at a specified location in the data buffer, using the specified SocketFlags, and capturing the source <see cref="EndPoint"/>.
		/// </summary>
		/// <param name="buffer">An array of type <see cref="Byte"/> that is the storage location for the received data.</param>
		/// <param name="offset">The starting position in the buffer.</param>
		/// <param name="size">The number of bytes to receive.</param>
		/// <param name="socketFlags">A bitwise combination of the <see cref="SocketFlags"/> values.</param>
		/// <param name="remoteEP">The remote source <see cref="EndPoint"/>.</param>
		/// <param name="callback">
		/// An <see cref="AsyncCallback"/> delegate that references the method to invoke when the operation is complete.
		/// </param>
		/// <param name="state">
		/// A user-defined object containing information about the accept operation.
		///</param>
		/// <returns>
		/// An <see cref="IAsyncResult"/> that references the asynchronous receive.
		/// </returns>
		/// <exception cref="ArgumentNullException">buffer is a null reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException">offset is less than 0 or the specified size is invalid based on the specified offset.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		IAsyncResult BeginReceiveFrom(byte[] buffer, int offset, int size, SocketFlags socketFlags, 
			                          ref EndPoint remoteEP, AsyncCallback callback, object state)
		{
			// For TCP, remoteEP is not used and the sender is not reported.
			if (protocol_type == ProtocolType.Tcp)
				return BeginReceive(buffer, offset, size, socketFlags, callback, state);

			SendToReceiveFromChecks(buffer, offset, size, socketFlags, ref remoteEP);
			
			if (asyncRecvTask != null)
				throw new NotSupportedException("Outstanding Asynchronous Socket Receive Operation");
			
			// The ref remoteEP only seeds the address. The sender comes back through
			// EndReceiveFrom, not through this parameter.
			asyncRecvTask = new RecvFromTask (this, remoteEP, buffer, offset, size, socketFlags);
			return asyncRecvTask.BeginInvoke(callback, state);
		}
		
		/// <summary>
		/// Ends a pending asynchronous read from a specified location.
		/// </summary>
		/// <param name="asyncResult">An <see cref="IAsyncResult"/> that references a pending asynchronous read.</param>
		/// <param name="endPoint">The source <see cref="EndPoint"/>.</param>
		/// <returns>
		/// The number of bytes received.
		/// </returns>
		/// <exception cref="ArgumentNullException"><i>asyncResult</i> is a null reference.</exception>
		/// <exception cref="InvalidOperationException">A .NET Framework <see cref="Socket"/> method has not been called.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int EndReceiveFrom(IAsyncResult asyncResult, ref EndPoint endPoint)
		{
			// For TCP, endPoint is left unchanged.
			if (protocol_type == ProtocolType.Tcp)
				return EndReceive(asyncResult);
			
			DisposedClosedCheck();
			if (asyncResult == null)
				throw new ArgumentNullException("asyncResult");

			object retVal;
			try
			{
				retVal = asyncRecvTask.EndInvoke (asyncResult);
				// Requires that the outstanding receive was started by BeginReceiveFrom. The cast
				// fails for a task started by BeginReceive, but finally still clears the slot.
				endPoint = ((RecvFromTask) asyncRecvTask).EndPoint;
			}
			finally
			{
				asyncRecvTask = null;
			}
			
			return (retVal == null) ? 0 : (int) retVal;
		}
		
		/// <summary>
		/// Associates a <see cref="Socket"/> with a local endpoint.
		/// </summary>
		/// <param name="local_end">The <see cref="EndPoint"/> to associate with the <see cref="Socket"/>.</param>
		/// <exception cref="ArgumentNullException">local_end is a null reference.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// When a <see cref="Socket"/> is created, it is not bound to a local endpoint.
		/// This method allows for binding the .NET <see cref="Socket"/> to a local endpoint for listening on a specific interface and/or port.	
		/// </remarks>
		public
		void Bind(EndPoint local_end)
		{
			DisposedClosedCheck();
			if (local_end == null)
				throw new ArgumentNullException("local_end");

			// The endpoint is converted to a native address, and the native result is passed to
			// the error mapping.
			TSockAddr addr = Utility.CreateFromEndPoint(local_end);
			Utility.MapSocketErrorToSocketException(rsocket.Bind(ref addr));

			// Reached only if the mapping did not throw. Listen relies on this flag.
			bound = true;
		}

		/// <summary>
		/// Closes the .NET <see cref="Socket"/> connection and releases all associated resources.
		/// </summary>
		/// <remarks>
		/// A <see cref="Socket"/> that has been closed cannot be re-used and will throw an ObjectDisposedException if you attempt to use it.
		/// In addition to resources managed by the .NET Framework and any resources it uses, <see cref="Close"/> frees any native resources associated with the <see cref="Socket"/>.
		/// </remarks>
		public void Close () {
			((System.IDisposable)(this)).Dispose();
		}
		


		/// <overload><summary>Gets the current value of the specified <see cref="Socket"/> option.</summary></overload>
		/// <summary>
		/// Gets the current value of the specified <see cref="Socket"/> option.
		/// </summary>
		/// <param name="level">One of the <see cref="SocketOptionLevel"/> values.</param>
		/// <param name="name">One of the <see cref="SocketOptionName"/> values.</param>
		/// <returns>
		/// For Boolean options, returns 0 if the option is disabled, or nonzero if the option is enabled. 
		/// For all other option types, refer to the particular <see cref="SocketOptionName"/> value for the associated return value type.
		/// </returns>
		/// <exception cref="SocketException">An error occurred when attempting to access the <see cref="Socket"/>.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// <para>
		/// Not all <see cref="SocketOptionName" /> values are supported.</para>
		/// </remarks>
		public 
		object GetSocketOption (SocketOptionLevel level, SocketOptionName name)
		{
			DisposedClosedCheck();
			
			// The managed level and name are translated through socketState.
			RSocketOption opt = RSocketOption.CreateSocketOption(socketState, level, name);
			
			// Always read as a 4-byte int and returned boxed. Wider values need the byte-array
			// overloads.
			int		optVal = 0;
			int		err = rsocket.GetOpt((uint) opt.Name, (uint) opt.Level, ref optVal);
			Utility.MapSocketErrorToSocketException(err);
			
			return (optVal);
		}

		/// <summary>
		/// Gets the value of the specified <see cref="Socket"/> option, represented as a byte array.
		/// </summary>
		/// <param name="level">One of the <see cref="SocketOptionLevel"/> values.</param>
		/// <param name="name">One of the <see cref="SocketOptionName"/> values.</param>
		/// <param name="opt_value">An array of type <see cref="Byte"/> that receives the value of the option.</param>
		/// <exception cref="SocketException">An error occurred when attempting to access the <see cref="Socket"/>.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		unsafe void GetSocketOption (SocketOptionLevel level, SocketOptionName name, byte[] opt_value)
		{
			DisposedClosedCheck();
			
			// Pinned, so that the host writes the option where the descriptor points
			fixed (byte *pinned = opt_value)
			{
				// The descriptor's length and maximum are both the array length, so the host can
				// write at most opt_value.Length bytes.
				TDes8 optValDes = new TDes8(
					opt_value, 0, opt_value.Length, opt_value.Length);
				
				RSocketOption opt = RSocketOption.CreateSocketOption(socketState, level, name);
				
				int err = rsocket.GetOpt((uint) opt.Name, (uint) opt.Level, ref optValDes);
				Utility.MapSocketErrorToSocketException(err);
			}
		}
		
		/// <summary>
		/// Gets the value of a specific <see cref="Socket"/> option, represented as a byte array.
		/// </summary>
		/// <param name="level">One of the <see cref="SocketOptionLevel"/> values.</param>
		/// <param name="name">One of the <see cref="SocketOptionName"/> values.</param>
		/// <param name="length">The expected length of the option value. This value is typically the length of the corresponding structure.</param>
		/// <returns>
		/// An array of type <see cref="Byte"/> that represents the value of the option.
		/// </returns>
		/// <exception cref="SocketException">An error occurred when attempting to access the <see cref="Socket"/>.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		byte[] GetSocketOption(SocketOptionLevel level, SocketOptionName name, int length)
		{
			DisposedClosedCheck();
			
			// Returned at the requested length, whatever number of bytes the host actually wrote.
			byte[] b = new byte[length];
			GetSocketOption(level, name, b);
			return b;
		}

		/// <overload><summary>Sets the specified <see cref="Socket"/> option to the specified value.</summary></overload>
		/// <summary>Sets the specified <see cref="Socket"/> option to the specified value, using an array of type <see cref="Byte"/>.</summary>
		/// <param name="level">One of the <see cref="SocketOptionLevel"/> values.</param>
		/// <param name="name">One of the <see cref="SocketOptionName"/> values.</param>
		/// <param name="opt_value">An array of type <see cref="Byte"/> that represents the value of the option.</param>
		/// <exception cref="SocketException">An error occurred when attempting to access the <see cref="Socket"/>.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		unsafe void SetSocketOption (SocketOptionLevel level, SocketOptionName name, byte[] opt_value)
		{
			DisposedClosedCheck();
			
			RSocketOption opt = RSocketOption.CreateSocketOption(socketState, level, name);
			
			fixed (byte *valPtr = opt_value)
			{
				// The descriptor covers the whole array and is only valid inside the fixed block.
				// SetOpt returns its result within that block.
				TDesC8 optValDes = new TDesC8 (valPtr, opt_value.Length);
				
				int err = rsocket.SetOpt((uint) opt.Name, (uint) opt.Level, ref optValDes);
				Utility.MapSocketErrorToSocketException(err);
			}
		}

		/// <summary>Sets the specified <see cref="Socket"/> option to the specified integer value.</summary>
		/// <param name="level">One of the <see cref="SocketOptionLevel"/> values.</param>
		/// <param name="name">One of the <see cref="SocketOptionName"/> values.</param>
		/// <param name="opt_value">The value of the option.</param>
		/// <exception cref="SocketException">An error occurred when attempting to access the <see cref="Socket"/>.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		void SetSocketOption (SocketOptionLevel level, SocketOptionName name, int opt_value)
		{
			DisposedClosedCheck();
			
			RSocketOption opt = RSocketOption.CreateSocketOption(socketState, level, name);
			
			// Header-included at IP level first turns on raw mode with value 1. If that step
			// throws, the requested option is never set.
			if ((opt.Name == Symbian.Net.Sockets.SocketOptionName.KSoHeaderIncluded) && 
				(opt.Level == Symbian.Net.Sockets.SocketOptionLevel.Ip))
			{
				Utility.MapSocketErrorToSocketException
					(rsocket.SetOpt((uint) Symbian.Net.Sockets.SocketOptionName.KSoRawMode, 
									 (uint) Symbian.Net.Sockets.SocketOptionLevel.Ip,
									 1)
					);
			}
				
			// Sets the requested value after any raw-mode step.
			Utility.MapSocketErrorToSocketException
				(rsocket.SetOpt((uint) opt.Name, (uint) opt.Level, opt_value));
		}
		
		/// <summary>
		/// Sets the specified <see cref="Socket"/> option to the specified value, represented as an object.
		/// </summary>
		/// <param name="level">One of the <see cref="SocketOptionLevel"/> values.</param>
		/// <param name="name">One of the <see cref="SocketOptionName"/> values.</param>
		/// <param name="opt_value">A <see cref="Object"/> that represents the value of the option.</param>
		/// <exception cref="ArgumentNullException">opt_value is null.</exception>
		/// <exception cref="ArgumentException">The <i>opt_value</i> parameter is not an instance of <see cref="MulticastOption"/>, <see cref="IPv6MulticastOption"/> or <see cref="LingerOption"/>.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the <see cref="Socket"/>.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// This method allows you to set the value of a <see cref="Socket"/> that represents a class, such as <see cref="LingerOption"/> or <see cref="MulticastOption"/>. For primitive Boolean types, use the <see cref="SetSocketOption(SocketOptionLevel, SocketOptionName, int)"/> to set the desired option.
		/// <p>Only the AddMembership and DropMembership option names are applied by this method.</p>
		///</remarks>
		public 
		void SetSocketOption (SocketOptionLevel level, SocketOptionName name, object opt_value)
		{
			DisposedClosedCheck();
			if (opt_value == null)
				throw new ArgumentNullException();
			
			// Only these three types are accepted, and the check comes before the option name is
			// looked at.
			if (!(opt_value is MulticastOption) && !(opt_value is LingerOption) && !(opt_value is IPv6MulticastOption))
				throw new ArgumentException();
			
			// Only the membership names act. Linger, and any other name with an accepted type, do
			// nothing.
			switch(name)
			{
				case SocketOptionName.DropMembership:
				case SocketOptionName.AddMembership:
					// The value's type decides between the IPv4 and IPv6 requests. Both build the
					// same TIp6Mreq structure.
					if (opt_value is MulticastOption)
						MakeMulticastGroupRequest(name, opt_value as MulticastOption);
					else if (opt_value is IPv6MulticastOption)
						MakeIPv6MulticastGroupRequest(name, opt_value as IPv6MulticastOption);
				
					break;
				
				case SocketOptionName.Linger:
				break;
			}

		}

		private void MakeMulticastGroupRequest (SocketOptionName name, MulticastOption option)
		{
			if (option == null)
				throw new SocketException();
			SetMulticastOption(socketState, name, option);
		}

		private unsafe void SetMulticastOption (RSocketState socketState, SocketOptionName optionName, MulticastOption mc)
		{
			TIp6Mreq membershipRequest = Utility.CreateFromMulticastOption(mc);
			// The descriptor points at a stack local of sizeof(TIp6Mreq) bytes. It stays valid
			// because SetOpt returns its result before this method ends.
			int optVal_Len = sizeof(TIp6Mreq);

			
			TDesC8 optVal = new TDesC8 ((byte*) &membershipRequest, optVal_Len);
			
			// The level is always IP here, whatever level was passed to SetSocketOption.
			RSocketOption opt = RSocketOption.CreateSocketOption(socketState, SocketOptionLevel.IP, optionName);
			Utility.MapSocketErrorToSocketException(rsocket.SetOpt((uint) opt.Name, (uint) opt.Level, ref optVal));
		}

		private void MakeIPv6MulticastGroupRequest (SocketOptionName name, IPv6MulticastOption option)
		{
			if (option == null)
				throw new SocketException();
			SetIPv6MulticastOption(socketState, name, option);
		}
		

		/// <summary>
		/// Sets the specified <see cref="Socket"/> option to the specified value, represented as an object.
		/// </summary>
		/// <param name="socketState">The <see cref="RSocketState"/></param>
		/// <param name="optionName">One of the <see cref="SocketOptionName"/> values.</param>
		/// <param name="mc">The value of the option.</param>
		/// <remarks>
		/// This method allows you to set the value of a <see cref="Socket"/> to an <see cref="IPv6MulticastOption"/> type.
		/// </remarks>
		private unsafe void SetIPv6MulticastOption (RSocketState socketState, SocketOptionName optionName, IPv6MulticastOption mc)
		{
			TIp6Mreq membershipRequest = Utility.CreateFromIPv6MulticastOption(mc);
			int optVal_Len = sizeof(TIp6Mreq);

			
			TDesC8 optVal = new TDesC8 ((byte*) &membershipRequest, optVal_Len);
			
			RSocketOption opt = RSocketOption.CreateSocketOption(socketState, SocketOptionLevel.IP, optionName);
			// Same pattern as SetMulticastOption, with the request built from the IPv6 option.
			Utility.MapSocketErrorToSocketException(rsocket.SetOpt((uint) opt.Name, (uint) opt.Level, ref optVal));
		}

		/// <summary>
		/// Sets low-level operating modes for the <see cref="Socket"/> using numerical control codes.
		/// </summary>
		/// <param name="ioctl_code">A Int32 value that specifies the control code of the operation to perform.</param>
		/// <param name="in_value">An array of type <see cref="Byte"/> that contains the input data required by the operation.</param>
		/// <param name="out_value">An array of type <see cref="Byte"/> that contains the output data returned by the operation.</param>
		/// <returns>
		///	The number of bytes in the out_value parameter.
		///</returns>
		/// <exception cref="SocketException">An error occurred when attempting to access the <see cref="Socket"/>.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		int IOControl (
			int ioctl_code,
			byte [] in_value,
			byte [] out_value)
		{
			// Checks disposed alone, so the finalizer path also blocks IOControl, unlike
			// DisposedClosedCheck.
			if (disposed)
				throw new ObjectDisposedException (base.GetType ().ToString ());
			
			return (SetIoctl (ioctl_code, in_value, out_value));
		}
		
		// This method is called through IOControl. The control types and structures
		// are platform specific and therefore you need to be familiar with the 
		// native API to use it.
		
		private
		unsafe
		int SetIoctl(int command, byte[] inValue, byte[] outValue)
		{
			TRequestStatus iStatus = new TRequestStatus();
			TDes8 iValue;
			// Pinned, so that the host writes the result where the descriptor points while the call waits
			fixed (byte *pinned = inValue)
			{
				// inValue serves as both input and output: the host writes the result back into
				// it.
				iValue = new TDes8(inValue);
				rsocket.Ioctl((uint) command, ref iStatus, ref iValue, 0);
				// Blocks the caller until the request completes.
				Symbian.Utilities.WaitForRequestSuccess(ref iStatus);
				int count = iValue.Length;
				if (outValue != null)
				{
					// Copies at most outValue.Length bytes. For example, an 8-byte result with a
					// 4-byte outValue copies 4 and returns 8.
					for(int i = 0; i < count && i < outValue.Length; i++)
					{
								outValue[i] = iValue.Data[i];
					}
				}
				// The result length is returned even when outValue is null.
				return count;
			}
		}
		
		/// <summary>
		/// Places a .NET <see cref="Socket"/> in a listening state.
		/// </summary>
		/// <param name="backlog">The maximum length of the pending connections queue.</param>
		/// <exception cref="SocketException">The <see cref="Socket"/> is not bound, or an error occurred when attempting to access the socket.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		/// <remarks>
		/// This method allows for putting a <see cref="Socket"/> into a listening state, allowing for incoming connections from a remote host.
		/// You specify which interface/port to listen on during the bind operation.
		/// A backlog that is negative or larger than the supported maximum is replaced by the supported maximum.
		/// </remarks>
		public
		void Listen(int backlog)
		{
			DisposedClosedCheck();
			// Listen before Bind throws SocketException without a native call.
			BoundCheck();

			// For example, 500 or -1 becomes 338, while 0 is passed through as 0.
			if (backlog > symbianMaxBacklog || backlog < 0)
				backlog = symbianMaxBacklog;

			Utility.MapSocketErrorToSocketException (rsocket.Listen ((uint)backlog));
		}
		
		/// <summary>
		/// Determines the status of the <see cref="Socket"/>.
		/// </summary>
		/// <param name="time_us">The time to wait for a response, in microseconds.</param>
		/// <param name="mode">One of the  <see cref="SelectMode"/> values.</param>
		/// <returns>
		/// <see langword="true" /> if the status of the <see cref="Socket"/> matches the <i>mode</i> parameter value; otherwise, <see langword="false" />.</returns>
		/// <exception cref="NotSupportedException">mode is not one of the mode values defined in the <see cref="SelectMode"/> enumeration.</exception>
		/// <exception cref="SocketException">An error occurred when attempting to access the <see cref="Socket"/>.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public
		bool Poll(int time_us, SelectMode mode)
		{
			DisposedClosedCheck();
			if (mode != SelectMode.SelectRead && mode != SelectMode.SelectWrite && mode != SelectMode.SelectError)
				throw new NotSupportedException("'mode' parameter is not valid.");

			RSocketOption opt = RSocketOption.CreateSocketOption(Symbian.Net.Sockets.SocketOptionLevel.Socket, 
																 Symbian.Net.Sockets.SocketOptionName.KSOSelectPoll);
			
			int retVal = 0;
			// Selects the single status bit that the loop waits for.
			uint wanted = mode == SelectMode.SelectRead ? RSocket.KSockSelectRead : mode == SelectMode.SelectWrite ? RSocket.KSockSelectWrite : RSocket.KSockSelectExcept;
			// The clock starts before the first query, so that query counts toward time_us.
			long started = System.Diagnostics.Stopwatch.GetTimestamp();
			// The first query always runs, so a time_us of 0 gives exactly one check.
			Utility.MapSocketErrorToSocketException(rsocket.GetOpt((uint) opt.Name, (uint) opt.Level, ref retVal));
			// Looks again until the status matches the mode or time_us has passed; a negative time_us waits without end
			while ((retVal & wanted) == 0 && (time_us < 0 || System.Diagnostics.Stopwatch.GetElapsedTime(started).TotalMicroseconds < time_us))
			{
				// Queries are at least a millisecond apart, so a time_us below 1000 allows little
				// more than one extra query.
				System.Threading.Thread.Sleep(1);
				Utility.MapSocketErrorToSocketException(rsocket.GetOpt((uint) opt.Name, (uint) opt.Level, ref retVal));
			}
			
			switch (mode)
			{
				case SelectMode.SelectRead:
					// The answer comes from the last query. If time runs out, the bit is clear and
					// the result is false.
					return (retVal & RSocket.KSockSelectRead) != 0;
				
				case SelectMode.SelectWrite:
					return (retVal & RSocket.KSockSelectWrite) != 0;
				
				case SelectMode.SelectError:
					return (retVal & RSocket.KSockSelectExcept) != 0;
			}
			
			return false;
		}
		
		/// <summary>
		/// Disables sends and/or receives on a <see cref="Socket"/>.
		/// </summary>
		/// <param name="how">One of the <see cref="SocketShutdown"/> values that specify the operation that is no longer allowed.</param>
		/// <exception cref="SocketException">An error occurred when attempting to access the <see cref="Socket"/>.</exception>
		/// <exception cref="ObjectDisposedException">The <see cref="Socket"/> has been closed.</exception>
		public 
		void Shutdown(SocketShutdown how)
		{
			DisposedClosedCheck();
			
			TShutdown shutdownType = Utility.MapToSymbianShutdownType(how);
			
			TRequestStatus iStatus = new TRequestStatus();
			// Shutdown is issued as a request, and the caller waits for it below.
			rsocket.Shutdown(shutdownType, ref iStatus);

			// Blocks until the shutdown request completes.
			Symbian.Utilities.WaitForRequestSuccess(ref iStatus);
		}

		private
		void DisposedClosedCheck()
		{
			// Throws only when both flags are set, which only the explicit Dispose path does.
			if (disposed && closed)
				throw new ObjectDisposedException (base.GetType().ToString());
		}
		
		private void BoundCheck()
		{
			if (!bound)
				throw new SocketException();
		}
		
		/// <summary>
		/// The order sets which exception is seen: disposed first, then a null buffer, then offset,
		/// then size, then their sum. For example, with length 10, offset 4 and size 8 pass, but
		/// the sum 12 throws. socketFlags is not examined.
		/// </summary>
		private void SendReceiveChecks(byte[] buffer, int offset, int size, SocketFlags socketFlags)
		{
			DisposedClosedCheck();
			if (buffer == null)
				throw new ArgumentNullException("buffer");
				
			if (offset < 0 || offset > buffer.Length)
				throw new ArgumentOutOfRangeException("offset");
				
			if (size < 0 || size > buffer.Length)
				throw new ArgumentOutOfRangeException("size");
				
			if ((offset + size) > buffer.Length)
				throw new ArgumentOutOfRangeException("offset + size exceeds the buffer length");
		}

		private void SendToReceiveFromChecks(byte[] buffer, int offset, int size, SocketFlags socketFlags, 
											 ref EndPoint remoteEP)
		{
			SendReceiveChecks(buffer, offset, size, socketFlags);
			if (remoteEP == null)
				throw new ArgumentNullException("endPoint");
		}
		
		
		private
		void CancelOutstandingAsyncTasks()
		{
			// Each task is cancelled through its own Result. The slots are not cleared here.
			if (asyncAcceptTask != null)
				asyncAcceptTask.CancelInvoke(asyncAcceptTask.Result);
			if (asyncConnectTask != null)
				asyncConnectTask.CancelInvoke(asyncConnectTask.Result);
			if (asyncSendTask != null)
				asyncSendTask.CancelInvoke(asyncSendTask.Result);
			if (asyncRecvTask != null)
				asyncRecvTask.CancelInvoke(asyncRecvTask.Result);
			if (asyncSecureHandshakeTask != null)
				asyncSecureHandshakeTask.CancelInvoke(asyncSecureHandshakeTask.Result);
		}
		
		#region IDisposable Members
		/// <summary>
		/// Resource cleanup
		/// </summary>
		protected 
		virtual
		void Dispose(bool explicitDisposing)
		{
			// A second call returns at once, so Close followed by the finalizer does nothing more.
			if (disposed)
				return;
			
			if (explicitDisposing)
			{
				// Pending requests are cancelled before the native socket they run on is released.
				CancelOutstandingAsyncTasks();
				if(socketSecured && csecureSocket != null)
				{
					// The secure layer is closed before rsocket, because it was constructed on
					// rsocket.
					CloseSecureSocket();	
				}
				rsocket.Dispose();
				closed = true;
			}
			// Set on both paths. Only the explicit path releases native resources.
			disposed = true;
			connected = false;
		}

		internal
		void ConstructSecureSocket()
		{
			if (csecureSocket == null)
			{
				// Built on rsocket only once. Later calls keep the existing secure socket.
				SecureConstructTask secureConstruct = new SecureConstructTask (rsocket, "TLS1.0");
				csecureSocket = (CSecureSocket) secureConstruct.Invoke();
			}
		}
 

		internal
		IAsyncResult BeginSecureSocketHandshake(string hostname, AsyncCallback callback, object state)
		{
			// Recorded before the busy check, so a rejected call still overwrites the stored
			// hostname.
			secureSocketHostname = hostname;
			if (asyncSecureHandshakeTask != null)
				throw new NotSupportedException("Outstanding Asynchronous Secure Socket Handshake Operation");
			
			// ConstructSecureSocket must run first.
			if (csecureSocket == null)
				throw new NullReferenceException();
			
			// The hostname is encoded as ASCII for the certificate check, so non-ASCII characters
			// become '?'.
			asyncSecureHandshakeTask = new SecureHandshakeTask(csecureSocket, 
					Encoding.ASCII.GetBytes(secureSocketHostname));

			return asyncSecureHandshakeTask.BeginInvoke(callback, state);
		}
		
		internal
		void EndSecureSocketHandshake(IAsyncResult asyncResult)
		{
			try
			{
				asyncSecureHandshakeTask.EndInvoke(asyncResult);
			
	  			// Set only when EndInvoke does not throw. From then on, Send and Receive use the
	  			// secure tasks.
	  			socketSecured = true;
			}
			finally
			{
				// Cleared in finally, so a failed handshake allows another
				// BeginSecureSocketHandshake.
				asyncSecureHandshakeTask = null;
			}
		}		

		internal
		void CloseSecureSocket()
		{
			SecureCloseTask secureClose = new SecureCloseTask (csecureSocket);
			// Waits for the secure close to complete before the fields are cleared.
			secureClose.Invoke();

			csecureSocket = null;
			// Later Send and Receive calls take the plain path.
			socketSecured = false;
		}

		void IDisposable.Dispose()
		{
			// Explicit disposal cancels tasks, closes the secure layer and releases rsocket.
			Dispose(true);
			GC.SuppressFinalize(this); // finalizer not required
		}
		#endregion
	}
}
