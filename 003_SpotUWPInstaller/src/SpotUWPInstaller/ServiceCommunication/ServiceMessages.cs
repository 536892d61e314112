/*
 * Talks to a local launcher service over a loopback socket to switch sideload mode on and to
 * restore it. InitServiceConnection must run first. It reads the service port from the registry
 * and connects as a client, and the nested listener then records the service peer id through
 * SocketStatus. Each send subscribes to a listener event, sends a TEA-encrypted message with the
 * matching command, and waits up to CallTimeout for a reply with the same command. The
 * ServicePeerId field is shared state: the listener writes it on connect and clears it on
 * disconnect, and the sends read it.
 */
using InstallersCommonClasses;
using Microsoft.Win32;
using Spot.Sockets;
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SpotUWPInstaller.ServiceCommunication
{
    class ServiceMessages
    {
        /// <summary>
        /// Key under HKLM that holds the service's listen port.
        /// </summary>
        private const string LauncherKeyPath = @"SOFTWARE\GartaNexTechnologies\Launcher";

        private const string ServicePortValueName = "ListenPort";

        private const string SetSideloadMessage = "SetSideloadMode";

        private const string RestoreSideloadMessage = "RestoreSideloadMode";

        /// <summary>
        /// The reply wait, in milliseconds (30 seconds), after which a send method returns false.
        /// </summary>
        private const int CallTimeout = 30000;

        private readonly TEA _tea;

        /// <summary>
        /// Null until the listener reports a connection and again after a disconnect. Sends pass
        /// whatever value it holds at that moment.
        /// </summary>
        private string ServicePeerId = null;

        private readonly ISocketServer _sockets;

        private readonly ServiceListener _serviceListener;

        /// <summary>
        /// Zero means no port has been read yet. DetectPort fills it once, and reconnects reuse it.
        /// </summary>
        private int _currentPort;

        /// <summary>
        /// The listener receives this instance so it can update ServicePeerId and call Reconnect.
        /// No connection is opened until InitServiceConnection runs. TEA needs a key of at least 16
        /// ASCII bytes and uses only the first 16.
        /// </summary>
        public ServiceMessages()
        {
            _tea = new TEA("Please enter here your installer code");
            _serviceListener = new ServiceListener(this);
            _sockets = new SocketServer(new SpotSocketsLoggerWrapper(BaseProcess.Logger), _serviceListener);
        }

        public void Reconnect()
        {
            InitServiceConnection();
        }

        public void InitServiceConnection()
        {
            DetectPort();
            var hostIP = IPAddress.Loopback;
            string peerId = Guid.NewGuid().ToString();
            _sockets.ConnectClient("App-" + peerId, hostIP.ToString(), _currentPort);
        }

        /// <summary>
        /// Exceptions from stopping are logged, first the message and then the full text, and are
        /// not passed up.
        /// </summary>
        public void Stop()
        {
            try
            {
                _sockets.Stop();
            }
            catch (Exception e)
            {
                BaseProcess.Logger.WriteLog(e.Message + Environment.NewLine, true);
                BaseProcess.Logger.WriteLog($"Full Stacktrace: {e}", true);
            }
        }

        private void DetectPort()
        {
            // obtain service port once
            if (_currentPort != 0) return;

            // The default registry view is tried first. The 64-bit view is the fallback, for the
            // case where a 32-bit process's default view is redirected and lacks the key.
            using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var servicePortKey = Registry.LocalMachine.OpenSubKey(LauncherKeyPath, false) ??
                                       baseKey.OpenSubKey(LauncherKeyPath, false);

            var controlPort = servicePortKey?.GetValue(ServicePortValueName);
            // A missing key or value is logged and a plain Exception is thrown. _currentPort stays
            // 0, so the next call reads the registry again.
            if (controlPort == null)
            {
                BaseProcess.Logger.WriteLog("Cannot retrieve Launcher service port number", true);
                throw new Exception();
            }

            // Converting through ToString accepts both a DWORD and a numeric string: 5050 or
            // "5050" gives 5050. Non-numeric text throws FormatException.
            _currentPort = Convert.ToInt32(controlPort.ToString());
        }

        /// <summary>
        /// Runs on the thread pool. The handler is attached before Send, so a reply arriving
        /// immediately still sets the event. The return value of Send is not used; the result
        /// depends only on whether the event fires within CallTimeout.
        /// </summary>
        public Task<bool> SendSetSideloadMode()
        {
            return Task.Run(() =>
            {
                using AutoResetEvent sideloadModeSetEvent = new AutoResetEvent(false);
                EventHandler handler = (o, e) => { sideloadModeSetEvent.Set(); };
                _serviceListener.OnSideloadModeSet += handler;
                _sockets.Send(ServicePeerId, LauncherServiceCmd.SET_SIDELOADMODE,
                    _tea.Encrypt(SetSideloadMessage), true);
                // True if the listener saw a SET_SIDELOADMODE reply within 30 seconds, false on
                // timeout.
                var isSet = sideloadModeSetEvent.WaitOne(CallTimeout);
                // Detached before the using block disposes the event, so a late reply cannot
                // signal a disposed handle.
                _serviceListener.OnSideloadModeSet -= handler;
                return isSet;
            });
        }

        /// <summary>
        /// Works the same way as SendSetSideloadMode, but sends RESTORE_SIDELOADMODE and waits on
        /// the restored event.
        /// </summary>
        public Task<bool> SendRestoreSideloadMode()
        {
            return Task.Run(() =>
            {
                using AutoResetEvent sideloadModeRestoredEvent = new AutoResetEvent(false);
                EventHandler handler = (o, e) => { sideloadModeRestoredEvent.Set(); };
                _serviceListener.OnSideloadModeRestored += handler;
                _sockets.Send(ServicePeerId, LauncherServiceCmd.RESTORE_SIDELOADMODE,
                    _tea.Encrypt(RestoreSideloadMessage), true);
                var isRestored = sideloadModeRestoredEvent.WaitOne(CallTimeout);
                _serviceListener.OnSideloadModeRestored -= handler;
                return isRestored;
            });
        }

        #region Private Classes

        /// <summary>
        /// Turns socket callbacks into events for the waiting send methods, and keeps the owner's
        /// ServicePeerId up to date.
        /// </summary>
        private class ServiceListener : ISocketServerListener
        {
            public event EventHandler OnSideloadModeSet;
            public event EventHandler OnSideloadModeRestored;

            private readonly ServiceMessages _serviceMessages;

            public ServiceListener(ServiceMessages serviceMessages)
            {
                _serviceMessages = serviceMessages;
            }

            // Not needed
            public void ServerStatus(bool ready)
            {
            }

            /// <summary>
            /// Decodes the payload as UTF-8 JSON into SocketCmdResult and splits Content on '$'. It
            /// then raises an event only for the two sideload commands; any other command is
            /// ignored. The event fires whatever Status holds and whichever peer sent the packet. A
            /// parse failure is caught and logged, so no event fires and the waiting sender times
            /// out.
            /// </summary>
            public void SocketReceive(string peerId, LauncherPacket packet)
            {
                try
                {
                    var json = Encoding.UTF8.GetString(packet.Data);
                    var parsedResult = DeserializeData(json);
                    var args = parsedResult.Content.Split('$');
                    var cmd = (LauncherServiceCmd)packet.Cmd;
                    switch (cmd)
                    {
                        case LauncherServiceCmd.SET_SIDELOADMODE:
                            OnSideloadModeSet?.Invoke(this, null);
                            break;
                        case LauncherServiceCmd.RESTORE_SIDELOADMODE:
                            OnSideloadModeRestored?.Invoke(this, null);
                            break;
                    }
                }
                catch (Exception e)
                {
                    BaseProcess.Logger.WriteLog(e.Message + Environment.NewLine, true);
                    BaseProcess.Logger.WriteLog($"Full Stacktrace: {e}", true);
                }
            }

            /// <summary>
            /// The empty instance only supplies the target type to DataContractJsonSerializer. For
            /// example, {"Status":"ok","Content":"a$b"} gives Content "a$b". A payload that does
            /// not match throws, and SocketReceive catches it.
            /// </summary>
            public SocketCmdResult DeserializeData(string json)
            {
                var result = new SocketCmdResult();
                using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                {
                    result = new DataContractJsonSerializer(result.GetType()).ReadObject(ms) as SocketCmdResult;
                }

                return result;
            }

            /// <summary>
            /// On connect, the reported peer id becomes the target for later sends. On disconnect
            /// the id is cleared and a new connection is started at once, with a new peer id and
            /// the cached port.
            /// </summary>
            public void SocketStatus(string peerId, bool connected)
            {
                if (connected)
                {
                    _serviceMessages.ServicePeerId = peerId;
                    return;
                }

                _serviceMessages.ServicePeerId = null;
                _serviceMessages.Reconnect();
            }
            /// <summary>
            /// The JSON keys must be exactly "Status" and "Content" to map onto these fields.
            /// </summary>
            [DataContract]
            internal class SocketCmdResult
            {
                [DataMember]
                public string Status = string.Empty;
                [DataMember]
                public string Content = string.Empty;
            }
        }

        #endregion
    }
}
