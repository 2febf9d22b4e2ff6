namespace System.Net.Sockets
{
	/// <summary>
	/// Creates the validator of the protocols that an address family and socket type take.
	/// </summary>
	internal static class ProtocolCheckFactory
	{
		/// <summary>
		/// Only InterNetwork has rules, and only for Stream, Dgram and Raw. Any other family or
		/// type gets a validator that accepts no protocol.
		/// </summary>
		public static ProtocolValidator CreateValidator(AddressFamily family, SocketType type)
		{
			if (family == AddressFamily.InterNetwork)
			{
				switch (type)
				{
					case SocketType.Stream:
						return new ProtocolValidator(ProtocolType.Tcp);
					case SocketType.Dgram:
						return new ProtocolValidator(ProtocolType.Udp, ProtocolType.Icmp);
					case SocketType.Raw:
						return new ProtocolValidator(ProtocolType.Icmp, ProtocolType.Igmp, ProtocolType.Raw, ProtocolType.IP);
				}
			}
			// An empty validator rejects every protocol. Socket consults the validator only for
			// InterNetwork, so other families are not refused here.
			return new ProtocolValidator();
		}
	}
}
