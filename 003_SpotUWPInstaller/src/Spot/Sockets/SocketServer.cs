/*
 * Accepts incoming TCP connections on a port chosen by the operating system and opens outgoing
 * ones, running a PeerThread for each. Identified peers are kept in a dictionary keyed by peer id.
 * The server is the IPeerListener for its PeerThreads: their status changes update the dictionary,
 * and these changes, received packets and server readiness go to every registered
 * ISocketServerListener. StartServer runs the accept loop on a background task. Stop closes the
 * listening socket to break that loop, stops every peer and clears the dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Spot.Sockets
{
    public class SocketServer : IPeerListener, ISocketServer
    {
        private readonly ISpotSocketsLogger log;

        private Task ServerBackgroundTask;

        private CancellationTokenSource ResolveCancellationTokenSource;

        private ISocket ServerSocket;
        private readonly SocketFactory SocketFactory;
        private readonly PeerThreadFactory PeerThreadFactory;

        /// <summary>
        /// Set from the bound socket once the accept loop starts; it stays 0 until then.
        /// </summary>
        public int Port;
        private readonly string LocalPeerId;
        private readonly List<ISocketServerListener> ListenersList;

        /// <summary>
        /// Entries are added only through PeerStatus, so a connection appears here only once its
        /// peer id is known.
        /// </summary>
        private readonly ConcurrentDictionary<string, PeerThread> ConnectedPeersDict;

        /// <summary>
        /// Each server gets a fresh random GUID as the local peer id it stamps on outgoing packets.
        /// </summary>
        public SocketServer(ISpotSocketsLogger logger, ISocketServerListener listener) : this(logger, listener, Guid.NewGuid().ToString(), new SocketFactory(), new PeerThreadFactory(), new ConcurrentDictionary<string, PeerThread>()) { }

        public SocketServer(ISpotSocketsLogger logger, ISocketServerListener listener, string localPeerId, SocketFactory socketFactory, PeerThreadFactory peerThreadFactory, ConcurrentDictionary<string, PeerThread> connectedPeersDict)
        {
            log = logger.ForContext<SocketServer>();
            LocalPeerId = localPeerId;
            SocketFactory = socketFactory;
            PeerThreadFactory = peerThreadFactory;
            ConnectedPeersDict = connectedPeersDict;
            ListenersList = new List<ISocketServerListener> { listener };
        }

        /// <summary>
        /// Duplicates are only warned about, so a listener added twice receives every event twice.
        /// </summary>
        public void AddListener(ISocketServerListener listener)
        {
            if (ListenersList.Contains(listener))
            {
                log.Warning("Adding a listener that already exists");
            }
            ListenersList.Add(listener);
        }

        /// <summary>
        /// Returns false for an empty id, an unknown peer or a failed send. The pause flag is
        /// applied before sending. A false flag with no earlier pause still restarts that peer's
        /// pinger, because PausePinger treats a count of 0 as an edge.
        /// </summary>
        public virtual bool Send(string peerId, byte cmd, byte[] data, bool pause = false)
        {
            if (string.IsNullOrEmpty(peerId))
            {
                log.Error("[Send] Does not exists an valid peerId:{PeerId}", peerId);
                return false;
            }

            PeerThread peerThread;
            ConnectedPeersDict.TryGetValue(peerId, out peerThread);

            if (peerThread == null)
            {
                log.Error("[Send] Does not exists a peer with peerId:{PeerId}", peerId);
                return false;
            }

            peerThread.PausePinger(pause);
            return peerThread.Send(cmd, data);
        }

        public virtual bool Send(string peerId, LauncherServiceCmd cmd, byte[] data, bool pause = false)
        {
            return Send(peerId, (byte)cmd, data, pause);
        }

        public void PausePinger(string peerId, bool pause)
        {
            if (string.IsNullOrEmpty(peerId))
            {
                log.Error("[PausePinger] Does not exists an valid peerId:{PeerId}", peerId);
                return;
            }

            PeerThread peerThread;
            ConnectedPeersDict.TryGetValue(peerId, out peerThread);
            if (peerThread == null)
            {
                log.Error("[PausePinger] Does not exists a peer with peerId:{PeerId}", peerId);
                return;
            }

            peerThread.PausePinger(pause);
        }

        /// <summary>
        /// Ids already in the dictionary are skipped. Otherwise the method connects synchronously
        /// through the factory, starts the read loop and sends HELLO, and HELLO registers the peer
        /// through PeerStatus.
        /// </summary>
        public virtual void ConnectClient(string peerId, string ip, int port)
        {
            PeerThread peerThread;
            ConnectedPeersDict.TryGetValue(peerId, out peerThread);
            if (peerThread != null)
            {
                log.Warning("We've already connected by the same techId, discarding. peerId:{PeerId}, IP:{IP}:{Port}", peerId, ip, port);
                return;
            }
            var peer = PeerThreadFactory.GetPeerThread(log, LocalPeerId, peerId, ip, port, this);
            peer.Start();
            peer.SendHello();
        }

        /// <summary>
        /// Starts the accept loop. Further calls only log a warning while a token source exists.
        /// </summary>
        public virtual void StartServer()
        {
            CancellationToken token;
            if (ResolveCancellationTokenSource == null)
            {
                ResolveCancellationTokenSource = new CancellationTokenSource();
                token = ResolveCancellationTokenSource.Token;
                ServerBackgroundTask = Task.Factory.StartNew(() => { ServerThread(token); }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                log.Warning("Started!");
            }
            else
            {
                log.Warning("Starting but already started!");
            }
        }

        public virtual void Stop()
        {
            if (ServerSocket != null)
            {
                ServerSocket.Close(); // to force error on socket.accept and finish cancel task
            }

            if (ResolveCancellationTokenSource == null)
            {
                log.Warning("Stopping something not started!");
                return;
            }
            else
            {
                ResolveCancellationTokenSource.Cancel();
                ResolveCancellationTokenSource.Dispose();
                ResolveCancellationTokenSource = null;
            }

            // Every stored peer is stopped and each listener is told of its disconnect before the
            // dictionary is cleared.
            foreach (var peer in ConnectedPeersDict.Values)
            {
                peer.Stop();
                if (ListenersList.Count == 0)
                {
                    log.Error("Stopping peer and there's no listener for the stop.");
                    continue;
                }
                foreach (var listener in ListenersList)
                {
                    listener.SocketStatus(peer.PeerId, false);
                }
            }
            ConnectedPeersDict.Clear();
            ServerStatusChanged(false);
        }

        private void ServerThread(CancellationToken token)
        {
            try
            {
                // Port 0 lets the operating system choose a free port, which is then read back
                // into Port.
                ServerSocket = SocketFactory.GetServerSocket(0);
                Port = ((IPEndPoint)ServerSocket.LocalEndPoint).Port;
                // The backlog allows 2 pending connections. Accept is called again right after
                // each connection is handed off.
                ServerSocket.Listen(2);
                ServerStatusChanged(true);

                log.Debug("READY!, Listening for connections..");
                while (!token.IsCancellationRequested)
                {
                    if (ServerSocket == null)
                    {
                        log.Error("Server socket was null! breaking");
                        break;
                    }

                    // Blocks until a client connects. Closing ServerSocket in Stop makes this
                    // throw, which ends the loop.
                    ISocket clientSocket = ServerSocket.Accept();

                    log.Debug("New client connected: {ClientSocket}", clientSocket);

                    clientSocket.NoDelay = true;

                    // The accepted peer is not registered yet. It joins the dictionary only when
                    // its read loop sees its peer id.
                    PeerThreadFactory.GetPeerThread(log, clientSocket, LocalPeerId, this).Start();
                }
            }
            catch (Exception e)
            {
                // Exit reasons are matched by message text, and any other exception is logged.
                if (e.Message.Equals("Socket closed"))
                {
                    log.Warning("Socket closed");
                }
                else if (!e.Message.Equals("Test finished"))
                {
                    log.Warning("Finished by exception!", e);
                }
            }
            finally
            {
                // Shutdown on a socket that Stop has already closed throws
                // ObjectDisposedException, which is ignored here.
                try
                {
                    if (ServerSocket != null)
                    {
                        ServerSocket.Shutdown(SocketShutdown.Both);
                        ServerSocket.Close();
                    }
                }
                catch (ObjectDisposedException) { }
            }
            // Runs after the loop ends for any reason. If Stop has already run, the token source
            // is null, so this call closes the socket again, logs a warning and returns.
            Stop();
        }

        /// <summary>
        /// Keeps the dictionary in step with each PeerThread. A connected status adds the peer when
        /// its id is new, and a disconnected status removes it. Duplicate adds and unknown
        /// disconnects only log, and listeners are notified in every case.
        /// </summary>
        public void PeerStatus(PeerThread peer, bool connected)
        {
            log.Debug("Adding as {Status} new peer {PeerDetails}", connected, peer.ToString());
            PeerThread oldPeer;
            ConnectedPeersDict.TryGetValue(peer.PeerId, out oldPeer);

            if (connected)
            {
                if (oldPeer == null)
                {
                    ConnectedPeersDict[peer.PeerId] = peer;
                } else
                {
                    log.Warning("Receiving a new connected status from a PeerThread we've already on the list. Disconnect is missing?");
                }
            }
            else
            {
                if (oldPeer == null)
                {
                    log.Warning("We haven't a PeerThread but receiving a disconnect :O");
                }
                else
                {
                    ConnectedPeersDict.TryRemove(peer.PeerId, out var removedPeer);
                    if (removedPeer == null)
                    {
                        log.Error("Removing an entry on peerThreadList but is not on ConnectedDict, makes not sense at all!");
                    }
                }
            }

            if (ListenersList.Count == 0)
            {
                log.Error("Receiving status change from one peer but there's no listener for it.");
                return;
            }
            foreach (var l in ListenersList)
            {
                l.SocketStatus(peer.PeerId, connected);
            }
        }

        /// <summary>
        /// Forwards each data packet to all listeners along with the sender's peer id. PING and
        /// PONG packets do not arrive here because PeerThread consumes them.
        /// </summary>
        public void PeerReceive(PeerThread peer, LauncherPacket packet)
        {
            log.Debug("Receiving packet! from: {PeerId}: {Packet}", peer.PeerId, packet);

            if (ListenersList.Count == 0)
            {
                log.Error("Receiving data from one peer but there's no listener for it.");
                return;
            }

            foreach (var l in ListenersList)
            {
                l.SocketReceive(peer.PeerId, packet);
            }
        }

        /// <summary>
        /// Reports readiness to listeners: true once the socket is bound and listening, false from
        /// Stop.
        /// </summary>
        public void ServerStatusChanged(bool ready)
        {
            if (ListenersList.Count == 0)
            {
                log.Warning("Server have changed its status but there's no listener for it.");
                return;
            }
            foreach (var l in ListenersList)
            {
                l.ServerStatus(ready);
            }
        }
    }
}
