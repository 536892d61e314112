/*
 * Manages one TCP connection to a peer. A long-running task reads packets in a loop, answers
 * keep-alive pings and hands data packets to the IPeerListener callback. A separate pinger task
 * sends a PING and closes the connection unless something resets it within the timeout. The peer
 * id is known up front for outgoing connections and learned from the first identified packet for
 * accepted ones. Stop closes the socket, which breaks the blocked read, and the loop then reports
 * the peer disconnected.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Spot.Sockets
{
    public class PeerThread
    {
        private readonly ISpotSocketsLogger log;
        /// <summary>
        /// This is fixed to true, so every ResetPinger call starts a new pinger and the read loop
        /// consumes PING and PONG packets.
        /// </summary>
        private readonly static bool USE_PINGER = true;
        /// <summary>
        /// The timeout is in milliseconds. The pinger waits half of it (5000 ms) before sending
        /// PING and the other half before giving up.
        /// </summary>
        public readonly static long PINGER_TIMEOUT = 10000;

        /// <summary>
        /// These separate locks guard the pause counter, socket teardown and pinger replacement.
        /// All three are reached from the read task, from pinger tasks and from outside callers.
        /// </summary>
        private readonly object _pausePingerCountLock = new object();
        private readonly object _stopLock = new object();
        private readonly object _pingerLock = new object();

        private CancellationTokenSource PeerThreadCancellationTokenSource;
        public string PeerId { get; private set; }
        public readonly string IP;
        private readonly string LocalPeerId;
        private ISocket ClientSocket;

        private readonly IPeerListener Callback;

        /// <summary>
        /// Counts nested pause requests. The pinger is toggled only when this count moves between 0
        /// and 1.
        /// </summary>
        private int _pausePingerCount = 0;
        private CancellationTokenSource PingerCancellationTokenSource;
        public bool PingerPaused { get; private set; }

        /// <summary>
        /// From Socket Accept
        /// </summary>
        public PeerThread(ISpotSocketsLogger logger, ISocket socket, string localPeerId, IPeerListener callback)
        {
            log = logger.ForContext<PeerThread>();
            ClientSocket = socket;
            Callback = callback;
            // The socket must already be connected because RemoteEndPoint is read here. PeerId
            // stays null until the peer identifies itself.
            IP = ((System.Net.IPEndPoint)ClientSocket.RemoteEndPoint).Address.ToString();
            LocalPeerId = localPeerId;
        }

        /// <summary>
        /// From outside
        /// </summary>
        public PeerThread(ISpotSocketsLogger logger, string localPeerId, string peerId, string ipString, int port, IPeerListener callback) : this(logger, new SocketFactory(), localPeerId, peerId, ipString, port, callback)
        {            
        }

        public PeerThread(ISpotSocketsLogger logger, SocketFactory socketFactory, string localPeerId, string peerId, string ipString, int port, IPeerListener callback)
        {
            log = logger.ForContext<PeerThread>();
            // The connection is made synchronously here, so parse or connect errors surface as
            // exceptions from this constructor.
            ClientSocket = socketFactory.GetClientSocket(ipString, port);
            Callback = callback;
            IP = ((System.Net.IPEndPoint)ClientSocket.RemoteEndPoint).Address.ToString();
            LocalPeerId = localPeerId;
            PeerId = peerId;
        }

        /// <summary>
        /// Handles nested pause and resume. A call with true increments the count and a call with
        /// false decrements it; PingerPaused flips and the pinger restarts only at the 0 edge. For
        /// example, two pauses then one resume leave the count at 1 and the pinger paused, and a
        /// second resume unpauses it. A resume at count 0 keeps the count at 0 but still clears
        /// PingerPaused and restarts the pinger.
        /// </summary>
        public void PausePinger(bool pause = false)
        {
            lock (_pausePingerCountLock)
            {
                log.Debug($"PausePinger stopping ping from timing out {pause} {_pausePingerCount}");
                bool shouldTogglePause = false;
                if (pause)
                {
                    shouldTogglePause = _pausePingerCount == 0;
                    _pausePingerCount++;
                }
                else
                {
                    if (_pausePingerCount > 0)
                    {
                        _pausePingerCount--;
                    }
                    shouldTogglePause = _pausePingerCount == 0;
                }

                if (shouldTogglePause)
                {
                    PingerPaused = pause;
                    ResetPinger();
                }
            }
        }

        /// <summary>
        /// Sends one packet stamped with the local peer id. Any exception is logged and reported as
        /// false instead of being thrown.
        /// </summary>
        public bool Send(byte cmd, byte[] data)
        {
            try
            {
                var packet = new LauncherPacket(log, cmd, LocalPeerId, data);
                var packetBytes = packet.GetBytes();
                ClientSocket.Send(packetBytes);
                return true;
            }
            catch (Exception e)
            {
                log.Error(e, "Exception Sending bytes..{message}", e.Message);
            }
            return false;
        }

        /// <summary>
        /// Can run more than once: from the read loop's finally, from a pinger timeout, or from
        /// outside. The socket and the token source are set to null inside the lock, so later calls
        /// skip them.
        /// </summary>
        public void Stop()
        {
            log.Information("Connection ends, disposing..");

            lock (_stopLock)
            {
                if (ClientSocket != null)
                {
                    try
                    {
                        // Shutdown can throw SocketException on a socket that is already
                        // disconnected. The error is ignored so that Close still runs.
                        ClientSocket.Shutdown(SocketShutdown.Both);
                    }
                    catch (SocketException) { }
                    ClientSocket.Close();
                    ClientSocket = null;
                }

                if (PeerThreadCancellationTokenSource == null)
                {
                    log.Warning("Stopping something not started!");
                }
                else
                {
                    // Cancelling only sets the flag the read loop checks between packets. Closing
                    // the socket above is what ends a Receive that is blocked.
                    PeerThreadCancellationTokenSource.Cancel();
                    PeerThreadCancellationTokenSource.Dispose();
                    PeerThreadCancellationTokenSource = null;
                }
            }
        }

        /// <summary>
        /// Starts the read loop. Further calls only log a warning while a token source exists.
        /// </summary>
        public void Start()
        {
            CancellationToken token;
            if (PeerThreadCancellationTokenSource == null)
            {
                PeerThreadCancellationTokenSource = new CancellationTokenSource();
                token = PeerThreadCancellationTokenSource.Token;
                // LongRunning asks the scheduler for a dedicated thread for this blocking loop
                // instead of a pool thread.
                Task.Factory.StartNew(() => { Run(token); }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
                log.Warning("Started!");
            }
            else
            {
                log.Warning("Starting but already started!");
            }
        }

        private void Run(CancellationToken token)
        {
            try
            {
                log.Warning("Going to read the stuff!!");
                while (!token.IsCancellationRequested)
                {
                    // Blocks until a full packet arrives. A closed or short read throws, which
                    // ends the loop through the catch below.
                    LauncherPacket packet = LauncherPacket.CreateFrom(log, ClientSocket);
                    // An accepted connection learns its peer id from the first packet that carries
                    // one. Only then is the peer reported connected and the pinger started.
                    if (PeerId == null)
                    {
                        PeerId = packet.FromPeerId;
                        if (PeerId != null)
                        {
                            ResetPinger();
                            Callback.PeerStatus(this, true);
                        }
                    }

                    if (USE_PINGER)
                    {
                        // Keep-alive packets are handled here and do not reach the callback. A
                        // PING is echoed as a PONG with the same payload, and a PONG restarts the
                        // timeout window.
                        if (LauncherPacket.PING == packet.Cmd)
                        {
                            SendPONG(packet.Data);
                            continue;
                        }
                        else if (LauncherPacket.PONG == packet.Cmd)
                        {
                            ResetPinger();
                            continue;
                        }
                    }


                    // Only packets that carry data from an identified peer reach the callback.
                    // Each such packet also counts as a sign of life: it either removes one pause
                    // level or restarts the pinger.
                    if (PeerId != null && packet.Data.Length > 0)
                    {
                        if (PingerPaused)
                        {
                            PausePinger(false);
                        }
                        else
                        {
                            ResetPinger();
                        }
                        Callback.PeerReceive(this, packet);
                    }
                }
            }
            catch (Exception e)
            {
                // Exit reasons are matched by message text. A "Socket closed" exit returns without
                // the warning, and the finally block still runs.
                if (e.Message.Equals("Socket closed"))
                {
                    log.Warning("Socket closed");
                    return;
                }
                else if (!e.Message.Equals("Test finished"))
                {
                    log.Warning(e, "Finished by exception!");
                }
            }
            finally
            {
                // However the loop ends, the socket is closed and the listener is told the peer
                // disconnected.
                Stop();
                Callback.PeerStatus(this, false);
            }
        }

        /// <summary>
        /// Used for outgoing connections. It starts the read loop if needed and sends an empty
        /// HELLO; on success it reports the peer connected and starts the pinger.
        /// </summary>
        public bool SendHello()
        {
            if (PeerThreadCancellationTokenSource == null)
            {
                log.Warning("The thread hasn't started before calling sendHello(), starting it..");
                Start();
            }

            if (Send(LauncherPacket.HELLO, new byte[0]))
            {
                Callback.PeerStatus(this, true);
                ResetPinger();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Runs one keep-alive round. After 5000 ms it sends a PING whose payload is the current
        /// Unix time in seconds as ASCII. After another 5000 ms it stops the connection unless the
        /// pinger is paused or the round was cancelled. A PONG or a data packet calls ResetPinger,
        /// which cancels this token, so the pending Delay throws and the round ends.
        /// </summary>
        private async Task Pinger(CancellationToken token)
        {
            await Task.Delay((int)PINGER_TIMEOUT / 2, token);
            var elapsedString = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds().ToString();
            SendPING(System.Text.Encoding.ASCII.GetBytes(elapsedString));
            await Task.Delay((int)PINGER_TIMEOUT / 2, token);
            // While paused, the round still sends a PING but does not stop the connection. It only
            // logs and ends, leaving no pinger running until the next reset.
            if (!PingerPaused && !token.IsCancellationRequested)
            {
                log.Warning($"No PONG was received. {PeerId} was disconnected by timeout! (after {PINGER_TIMEOUT} millis)");
                Stop();
            }
            else if (PingerPaused)
            {
                log.Warning($"No PONG was received. {PeerId} but Pinger was paused! (after {PINGER_TIMEOUT} millis)");
            }
        }

        /// <summary>
        /// Cancels any running pinger and starts a new one, so each reset restarts the full 10000
        /// ms window.
        /// </summary>
        private void ResetPinger()
        {
            if (!USE_PINGER) return;
            lock (_pingerLock)
            {
                if (PingerCancellationTokenSource != null)
                {
                    PingerCancellationTokenSource.Cancel();
                    PingerCancellationTokenSource.Dispose();
                    PingerCancellationTokenSource = null;
                }
                PingerCancellationTokenSource = new CancellationTokenSource();
                var token = PingerCancellationTokenSource.Token;
                Task.Factory.StartNew(async () => { await Pinger(token); }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            }
        }

        private bool SendPONG(byte[] mark)
        {
            try
            {
                var packet = new LauncherPacket(log, LauncherPacket.PONG, LocalPeerId, mark);
                var data = packet.GetBytes();
                ClientSocket.Send(data);
                return true;
            }
            catch (Exception e)
            {
                log.Error(e, "Exception Sending PONG..");
            }
            return false;
        }

        private bool SendPING(byte[] mark)
        {
            try
            {
                var packet = new LauncherPacket(log, LauncherPacket.PING, LocalPeerId, mark);
                var data = packet.GetBytes();
                ClientSocket.Send(data);
                return true;
            }
            catch (Exception e)
            {
                log.Error(e, "Exception Sending PING..");
            }
            return false;
        }

        public override string ToString()
        {
            return "[peer:\"" + PeerId +
            "\" IP:\"" + IP + "\"]";
        }
    }
}
