namespace System.Net
{
	/// <summary>
	/// Gives the framework's SocketAddress the <c>data</c> member that the library reads.
	/// </summary>
	internal static class SocketAddressExtensions
	{
		extension (SocketAddress address)
		{
			/// <summary>
			/// The bytes of the address.
			/// </summary>
			public byte[] data
			{
				// Copies only the first Size bytes, because the underlying buffer may be longer.
				// Each read makes a new array, so changing it does not change the address.
				get { return address.Buffer.Slice(0, address.Size).ToArray(); }
			}
		}
	}
}
