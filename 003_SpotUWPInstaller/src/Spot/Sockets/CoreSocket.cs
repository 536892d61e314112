/*
 * Declares the socket layer's contracts: a socket wrapper, a server keyed by string peer ids,
 * listeners for peer and server events, a structured logger, and the byte command codes. A caller
 * starts or connects through ISocketServer and registers an ISocketServerListener. That listener
 * then gets connection changes and received LauncherPacket objects for each peer id.
 * ServiceMessages follows this path: it connects as a client, learns the peer id from
 * SocketStatus, and matches replies in SocketReceive by casting the packet's Cmd byte to
 * LauncherServiceCmd.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Spot.Sockets
{
    public interface IPeerListener
    {
        void PeerStatus(PeerThread peer, bool connected);

        void PeerReceive(PeerThread peer, LauncherPacket packet);
    }

    public interface ISocket
    {
        EndPoint RemoteEndPoint { get; }

        EndPoint LocalEndPoint { get; }

        bool NoDelay { set; }

        void Connect(IPEndPoint remoteEndpoint);

        void Close();

        int Receive(byte[] buffer);

        int Send(byte[] buffer);

        void Bind(IPEndPoint endpointToBind);

        void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, bool optionValue);

        void Shutdown(SocketShutdown how);

        void Listen(int backlog);

        /// <summary>
        /// Returns the concrete SocketAdapter rather than ISocket, so code that accepts connections
        /// depends on that class.
        /// </summary>
        SocketAdapter Accept();
    }

    /// <summary>
    /// Each value is the command byte carried in a packet. ServiceMessages casts the received Cmd
    /// straight to this enum and matches SET_SIDELOADMODE (0x3E) and RESTORE_SIDELOADMODE (0x3C).
    /// Changing a value therefore changes which replies are recognised.
    /// </summary>
    public enum LauncherServiceCmd : byte
    {
        UPDATE_LAUNCHER_SERVICE = 0x01,
        RESTORE_SIDELOADMODE = 0x3C,
        SET_SIDELOADMODE = 0x3E,
        CLEAR_APP = 0x42,
        CREATE_USER = 0x43,
        DELETE_USER = 0x44,
        ENABLE_ADMIN = 0x45,
        COPY_FILE = 0x46,
        KEEP_ALIVE = 0x4B,
        REMOVE_FILES = 0x4C,
        REMOVE_FILE = 0x4D,
        REMOVE_FOLDER = 0x4F,
        REBOOT = 0x52,
        SET_LOW_INTEGRITY = 0x53,
        EMPTY_FOLDER = 0x54
    }

    public interface ISocketServer
    {
        void AddListener(ISocketServerListener listener);

        void PausePinger(string peerId, bool pause);

        /// <summary>
        /// Takes a raw command byte; the overload below takes the typed command. Both return a bool
        /// that ServiceMessages does not check.
        /// </summary>
        bool Send(string peerId, byte cmd, byte[] data, bool pause = false);

        bool Send(string peerId, LauncherServiceCmd cmd, byte[] data, bool pause = false);

        void ConnectClient(string peerId, string ip, int port);

        void StartServer();

        void Stop();
    }

    public interface ISocketServerListener
    {
        void ServerStatus(bool ready);

        /// <summary>
        /// ServiceMessages uses this callback to record the current peer id on connect and to
        /// reconnect on disconnect.
        /// </summary>
        void SocketStatus(string peerId, bool connected);

        void SocketReceive(string peerId, LauncherPacket packet);
    }

    public interface ISpotSocketsLogger
    {
        /// <summary>
        /// Returns a logger for a given source type. The wrapper in this program ignores TSource
        /// and returns a logger over the same file.
        /// </summary>
        ISpotSocketsLogger ForContext<TSource>();

        void Debug(string messageTemplate);

        void Debug<T>(string messageTemplate, T propertyValue);

        void Debug<T0, T1>(string messageTemplate, T0 propertyValue0, T1 propertyValue1);

        void Error(string messageTemplate);

        void Error(Exception exception, string messageTemplate);

        void Error<T>(string messageTemplate, T propertyValue);

        void Error<T>(Exception exception, string messageTemplate, T propertyValue);

        void Information(string messageTemplate);

        void Warning(string messageTemplate);

        void Warning<T>(string messageTemplate, T propertyValue);

        void Warning<T0, T1, T2>(string messageTemplate, T0 propertyValue0, T1 propertyValue1, T2 propertyValue2);

        void Warning(Exception exception, string messageTemplate);
    }
}
