namespace System.Net.Sockets
{
	/// <summary>
	/// Tells whether a protocol is one of those a socket type takes.
	/// </summary>
	internal class ProtocolValidator
	{
		private ProtocolType[] validProtocols;

		public ProtocolValidator(params ProtocolType[] validProtocols)
		{
			this.validProtocols = validProtocols;
		}

		public bool IsValidProtocol(ProtocolType protocol)
		{
			// Linear search. With no protocols given, every protocol is invalid.
			return Array.IndexOf(validProtocols, protocol) >= 0;
		}
	}
}
