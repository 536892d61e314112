/*
 * Wraps a System.Net.Sockets.Socket behind ISocket, forwarding each member straight to it so
 * socket use can be substituted. Accept wraps each accepted socket in a new adapter.
 */
using System.Net;
using System.Net.Sockets;

namespace Spot.Sockets
{
    public class SocketAdapter : ISocket
    {
        private Socket _socket;

        public EndPoint RemoteEndPoint => _socket.RemoteEndPoint;

        public EndPoint LocalEndPoint => _socket.LocalEndPoint;

        /// <summary>
        /// Setting NoDelay disables Nagle's algorithm, so small packets are sent without waiting to
        /// be combined.
        /// </summary>
        public bool NoDelay { set => _socket.NoDelay = value; }

        public SocketAdapter(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
        {
            _socket = new Socket(addressFamily, socketType, protocolType);
        }

        public SocketAdapter(Socket socket)
        {
            _socket = socket;
        }

        public void Connect(string host, int port)
        {
            _socket.Connect(host, port);
        }

        public void Close()
        {
            _socket.Close();
        }

        /// <summary>
        /// Returns the number of bytes read. A return of 0 means the remote side shut down, which
        /// ReceiveFully in LauncherPacket treats as the end of data.
        /// </summary>
        public int Receive(byte[] buffer)
        {
            return _socket.Receive(buffer);
        }

        /// <summary>
        /// This is a blocking send that returns the number of bytes sent.
        /// </summary>
        public int Send(byte[] buffer)
        {
            return _socket.Send(buffer);
        }

        public void Connect(IPEndPoint remoteEndpoint)
        {
            _socket.Connect(remoteEndpoint);
        }

        public void Bind(IPEndPoint endpointToBind)
        {
            _socket.Bind(endpointToBind);
        }

        public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, bool optionValue)
        {
            _socket.SetSocketOption(optionLevel, optionName, optionValue);
        }

        public void Shutdown(SocketShutdown how)
        {
            _socket.Shutdown(how);
        }

        public void Listen(int backlog)
        {
            _socket.Listen(backlog);
        }

        /// <summary>
        /// Blocks until a connection arrives. The returned adapter holds the newly accepted socket.
        /// </summary>
        public SocketAdapter Accept()
        {
            return new SocketAdapter(_socket.Accept());
        }
    }
}
