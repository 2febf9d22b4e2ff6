namespace Symbian.Net.Sockets
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Symbian's TProtocolDesc, which the socket server fills; sized for its 116 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 116)]
    internal unsafe struct TProtocolDesc
    {
        /// <summary>
        /// Opaque storage that the host fills. No fields are read here.
        /// </summary>
        private fixed byte bytes[116];
    }
}
