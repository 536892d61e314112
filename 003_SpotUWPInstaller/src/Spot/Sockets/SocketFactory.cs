/*
 * Creates TCP sockets: a listening-side socket bound to all IPv4 interfaces, and a client socket
 * that is already connected to a given address and port.
 */
using System.Net;
using System.Net.Sockets;

namespace Spot.Sockets
{
    public class SocketFactory
    {
        public ISocket GetServerSocket(int port)
        {
            var socket = new SocketAdapter(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // ReuseAddress lets the bind succeed even when the port still has connections
            // lingering in TIME_WAIT.
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Bind(new IPEndPoint(IPAddress.Any, port));
            return socket;
        }

        public ISocket GetClientSocket(string ipText, int port)
        {
            // IPAddress.Parse accepts only literal addresses, not host names, and throws
            // FormatException for anything else.
            var endPoint = new IPEndPoint(IPAddress.Parse(ipText), port);
            var clientSocket = new SocketAdapter(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            clientSocket.Connect(endPoint);
            return clientSocket;
        }
    }
}
