using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using InstallersCommonClasses;
using Spot.Sockets;
using SpotUWPInstaller.ServiceCommunication;
using Xunit;

namespace SpotUWPInstaller.Tests
{
    /// <summary>
    /// Reads packets and ends connections the way ServiceMessages' sockets do, on a socket that
    /// serves its bytes a few at a time.
    /// </summary>
    public class SocketsTests
    {
        private static readonly ISpotSocketsLogger Logger = new SpotSocketsLoggerWrapper(
            (IFileLogger)typeof(BaseProcess).GetField("Logger", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

        private static byte[] HelloBytes()
        {
            return new LauncherPacket(Logger, LauncherPacket.HELLO, "service", Encoding.ASCII.GetBytes("data")).GetBytes();
        }

        [Fact]
        public void CreateFrom_ReadsAPacketWhoseFieldsArriveInPieces()
        {
            var packet = LauncherPacket.CreateFrom(Logger, new PiecewiseSocket(HelloBytes(), 3, SocketError.Success));

            Assert.Equal(LauncherPacket.HELLO, packet.Cmd);
            Assert.Equal("service", packet.FromPeerId);
            Assert.Equal("data", Encoding.ASCII.GetString(packet.Data));
        }

        [Fact]
        public void CreateFrom_OnAPacketCutShort_ThrowsDisconnected()
        {
            var bytes = HelloBytes();
            var socket = new PiecewiseSocket(bytes.Take(bytes.Length - 1).ToArray(), 64, SocketError.Success);

            Assert.Equal("Disconnected", Assert.Throws<Exception>(() => LauncherPacket.CreateFrom(Logger, socket)).Message);
        }

        [Fact]
        public void Run_OnAResetConnection_ClosesTheSocketAndReportsTheDisconnect()
        {
            var socket = new PiecewiseSocket(new byte[0], 64, SocketError.ConnectionReset);
            var listener = new PeerListener();

            new PeerThread(Logger, socket, "installer", listener).Start();

            Assert.True(listener.Disconnected.Wait(5000));
            Assert.True(socket.IsClosed);
        }

        [Fact]
        public void Stop_WhileTheReaderStopsToo_ReportsTheDisconnect()
        {
            var socket = new PiecewiseSocket(new byte[0], 64, null);
            var listener = new PeerListener();
            var peer = new PeerThread(Logger, socket, "installer", listener);
            peer.Start();

            // As the pinger does on a timeout; the closed socket wakes the reader, which stops as well.
            peer.Stop();

            Assert.True(listener.Disconnected.Wait(5000));
        }

        private class PeerListener : IPeerListener
        {
            public readonly ManualResetEventSlim Disconnected = new ManualResetEventSlim();

            public void PeerStatus(PeerThread peer, bool connected)
            {
                if (!connected)
                    Disconnected.Set();
            }

            public void PeerReceive(PeerThread peer, LauncherPacket packet) { }
        }

        /// <summary>
        /// Serves its bytes at most <c>piece</c> at a time, as TCP may deliver them. Once they run
        /// out it waits until it is closed when <c>end</c> is null, returns 0 on Success (the peer
        /// closed the connection) and otherwise throws that error, after which Shutdown fails as on
        /// a reset connection. Close holds the closing thread a moment, as a real close may.
        /// </summary>
        private class PiecewiseSocket : ISocket
        {
            private readonly byte[] _bytes;
            private readonly int _piece;
            private readonly SocketError? _end;
            private readonly ManualResetEventSlim _closed = new ManualResetEventSlim();
            private int _read;

            public PiecewiseSocket(byte[] bytes, int piece, SocketError? end)
            {
                _bytes = bytes;
                _piece = piece;
                _end = end;
            }

            public bool IsClosed => _closed.IsSet;

            public EndPoint RemoteEndPoint => new IPEndPoint(IPAddress.Loopback, 1);

            public EndPoint LocalEndPoint => RemoteEndPoint;

            public bool NoDelay { set { } }

            public int Receive(byte[] buffer)
            {
                int count = Math.Min(Math.Min(buffer.Length, _piece), _bytes.Length - _read);
                if (count == 0 && _end == null)
                    _closed.Wait();
                else if (count == 0 && _end != SocketError.Success)
                    throw new SocketException((int)_end);
                Array.Copy(_bytes, _read, buffer, 0, count);
                _read += count;
                return count;
            }

            public int Send(byte[] buffer) => buffer.Length;

            public void Shutdown(SocketShutdown how)
            {
                if (IsClosed)
                    throw new ObjectDisposedException(typeof(Socket).FullName);
                if (_end != null && _end != SocketError.Success)
                    throw new SocketException((int)SocketError.NotConnected);
            }

            public void Close()
            {
                _closed.Set();
                Thread.Sleep(200);
            }

            public void Connect(IPEndPoint remoteEndpoint) => throw new NotSupportedException();

            public void Bind(IPEndPoint endpointToBind) => throw new NotSupportedException();

            public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, bool optionValue) => throw new NotSupportedException();

            public void Listen(int backlog) => throw new NotSupportedException();

            public SocketAdapter Accept() => throw new NotSupportedException();
        }
    }
}
