/*
 * Watches a MultiplexingControllerClient by attaching handlers to its events in the constructor
 * and keeping them until Unsubscribe is called. Login, command, app-command and sendlog events are
 * passed through protected virtual hooks, which by default forward to an optional
 * IConnectionStateDelegate. Debug messages and socket state changes are written to an optional
 * IConnectionStateRepository. When the primary controller client is not connected, a background
 * controller discovery is started at most about once a minute. Its completion callback moves the
 * primary client to a newly discovered IP address for the project controller's serial number.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Veltelio
{
    /// <summary>
    /// For monitoring connection state of MultiplexingControllerClient
    /// </summary>
    public class ConnectionStateMonitor : IConnectionStateMonitor
    {
        /// <summary>
        /// The client whose events are handled; its ConnectionLastState and PrimaryControllerClient
        /// are also read during handling.
        /// </summary>
        MultiplexingControllerClient _client;
        /// <summary>
        /// Optional; every call made on it is null-conditional, so a null repository turns logging
        /// and uploading into no-ops.
        /// </summary>
        IConnectionStateRepository _repo;
        /// <summary>
        /// Optional receiver for the forwarded callbacks; each hook skips it when null.
        /// </summary>
        IConnectionStateDelegate _stateDelegate;

        /// <summary>
        /// Destructor
        /// </summary>
        ~ConnectionStateMonitor()
        {          
        }

        public ConnectionStateMonitor(MultiplexingControllerClient client, IConnectionStateDelegate stateDelegate = null, IConnectionStateRepository repo = null)
        {
            _client = client;
            _stateDelegate = stateDelegate;
            _repo = repo;

            // Each handler attached here is detached again by Unsubscribe; the debug-message
            // handler is attached through SubscribeToDebugMessages.
            _client.ConnectionStateChanged += OnConnectionStateChanged;
            _client.ConnectionAnnouncement += OnConnectionAnnouncement;
            _client.LoginResponse += OnLoginResponse;
            _client.AppCommandsResponse += OnAppCommandsResponse;
            _client.CommandResponse += OnCommandResponse;
            _client.Sendlog += OnSendlog;
            SubscribeToDebugMessages();
        }

        public void Unsubscribe()
        {
            _client.ConnectionStateChanged -= OnConnectionStateChanged;
            _client.ConnectionAnnouncement -= OnConnectionAnnouncement;
            _client.LoginResponse -= OnLoginResponse;
            _client.AppCommandsResponse -= OnAppCommandsResponse;
            _client.CommandResponse -= OnCommandResponse;
            _client.Sendlog -= OnSendlog;
            UnsubscribeFromDebugMessages();
        }

        /// <summary>
        /// SpuxDiscovery
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task SpuxDiscoveryAsync(int timeout = 15)
        {
            // The timeout is in seconds, 15 by default; when it elapses, the registered callback
            // stops discovery and passes DiscoveryCompletion to the stop call.
            var timeoutCTS = new System.Threading.CancellationTokenSource();
            timeoutCTS.CancelAfter(TimeSpan.FromSeconds(timeout)); // Automatically cancel the token after X seconds
            var completion = new TaskCompletionSource<bool>();
            timeoutCTS.Token.Register(() => { ControllerDiscovery.Global.SpuxDiscoveryStop(DiscoveryCompletion); });

            // The start call runs on a pool thread and receives the repository and the same
            // completion callback; the method resumes once this task or the completion source
            // finishes.
            var t = Task.Factory.StartNew(() => { ControllerDiscovery.Global.SpuxDiscoveryStart(_repo, DiscoveryCompletion); });
            await Task.WhenAny(t, completion.Task);
        }
        

        /// <summary>
        /// Upload Debug Messages to server
        /// </summary>
        public void UploadDebugMessages()
        {
            // Does nothing when no repository was given.
            _repo?.UploadMessages();
        }

        /// <summary>
        /// OpCodeOptions.DebugMessageFromClient
        /// </summary>
        public void SubscribeToDebugMessages()
        {
            // Debug Message From Client event
            _client.DebugMessageFromClientResponse -= OnDebugMessageFromClient;
            // Removing before adding keeps a single subscription even when this runs again after
            // the constructor's call, so each debug message is logged once.
            _client.DebugMessageFromClientResponse += OnDebugMessageFromClient;
        }

        /// <summary>
        /// Unscribe OpCodeOptions.DebugMessageFromClient
        /// </summary>
        public void UnsubscribeFromDebugMessages()
        {
            _client.DebugMessageFromClientResponse -= OnDebugMessageFromClient;
        }

        /// <summary>
        /// Event handler OpCodeOptions.DebugMessageFromClient
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDebugMessageFromClient(object sender, ControllerClient.DebugMessageFromClientEventArgs e)
        {
            // Debug messages are tagged DebugOptions.Cmd, while connection state changes are
            // tagged DebugOptions.Socket.
            _repo?.AddMessage(e.ControllerMessage.ToString(e), DebugOptions.Cmd);
        }

        #region Event callbacks (override to handle in derived class)

        /// <summary>
        /// Upon connection state change
        /// </summary>
        protected virtual void OnClientStateChanged()
        {
            // Each hook in this region only forwards to the delegate; an override that does not
            // call the base version stops that forwarding.
            _stateDelegate?.OnClientStateChanged();
        }

        protected virtual void OnInvalidToken()
        {
            _stateDelegate?.OnInvalidToken();
        }

        protected virtual void OnConnected()
        {
            _stateDelegate?.OnConnected();
        }

        protected virtual void OnAppCommands(ControllerClient.AppCommandsEventArgs e)
        {
            _stateDelegate?.OnAppCommands(e);
        }

        protected virtual void OnCommand(ControllerClient.CommandEventArgs e)
        {
            _stateDelegate?.OnCommandReceived(e);
        }

        /// <summary>
        /// The (sender, e) handler of the same name calls this overload.
        /// </summary>
        protected virtual void OnSendlog(ControllerClient.SendlogEventArgs e)
        {
            _stateDelegate?.OnSendlog(e);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// AppCommands response event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnAppCommandsResponse(object sender, ControllerClient.AppCommandsEventArgs e)
        {
            OnAppCommands(e);
        }

        /// <summary>
        /// Command response event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnCommandResponse(object sender, ControllerClient.CommandEventArgs e)
        {
            OnCommand(e);
        }

        /// <summary>
        /// SendLog response event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnSendlog(object sender, ControllerClient.SendlogEventArgs e)
        {
            OnSendlog(e);
        }

        /// <summary>
        /// Controller Login Event invalid login
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnLoginResponse(object sender, ControllerClient.LoginResponseEventArgs e)
        {
            // Check for invalid login
            var invalidTokenIndex = e.ControllerMessage.Value.IndexOf("invalid-token", StringComparison.CurrentCultureIgnoreCase);
            // IndexOf returns -1 when the text is absent, and the check also needs more than 18
            // characters before the match: a 17-character MAC followed by one separator character.
            // For example, a match at index 30 gives a macIndex of 12, so the MAC is read from
            // characters 12 to 28 and character 29 is skipped.
            if (invalidTokenIndex > 18)
            {
                var macIndex = invalidTokenIndex - 18;                

                // Find controller mac in project

                if (ProjectData.Global.Project?.ProjectControllers != null)
                {
                    var mac = e.ControllerMessage.Value.Substring(macIndex, 17);
                    // Controller Mac Address was found in invalid-token message record
                    if (ProjectData.Global.Project.ProjectControllers.Any(p => p.MacAddress.Equals(mac, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Raised only when the extracted MAC matches a controller in the current
                        // project, ignoring case.
                        OnInvalidToken();
                    }
                }
            }
        }

        /// <summary>
        /// Connection State Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="e"></param>
        void OnConnectionStateChanged(object sender, ControllerClient.ControllerClientConnectionState from, ControllerClient.ControllerClientConnectionState to, Exception e)
        {
            // The sender is cast directly, so an event raised by any other type throws
            // InvalidCastException.
            ControllerClient client = (ControllerClient)sender;

            // The switch uses the multiplexing client's overall last state, not the from/to values
            // of this event.
            switch (_client.ConnectionLastState)
            {
                case MultiplexingClientConnectionState.None:
                case MultiplexingClientConnectionState.NotConnected:
                    break;

                case MultiplexingClientConnectionState.Connecting:
                    break;

                case MultiplexingClientConnectionState.ConnectedLocal:
                case MultiplexingClientConnectionState.ConnectedRemote:
                case MultiplexingClientConnectionState.ConnectedRemoteNoAhc:
                case MultiplexingClientConnectionState.ConnectedBoth:
                    // OnConnected needs both an overall connected state and this particular
                    // controller client being Connected.
                    if (client.ConnectionState == ControllerClient.ControllerClientConnectionState.Connected)
                    {
                        OnConnected();
                    }
                    break;
                default:
                    break;
            }

            // Fires on every state change, whatever branch the switch took.
            OnClientStateChanged();

            // Produces a line such as "host from -> to", with "; Exception: ..." appended only
            // when an exception was passed.
            _repo?.AddMessage(client?.Host + " " + from + " -> " + to + (e!=null ? "; Exception: " + e : ""), DebugOptions.Socket);

            // Attempt discovery when primary controller client is disconnected and last time run greater a minute
            if (
                _client?.PrimaryControllerClient?.Value != null
                && _client?.PrimaryControllerClient?.Value?.ConnectionState != ControllerClient.ControllerClientConnectionState.Connected
            )
            {
                // Minutes since the last pooling must be above 1, so a gap of 90 seconds (1.5)
                // starts discovery but one of 60 seconds (1.0) does not, and nothing starts while
                // pooling is already running.
                if ((DateTime.UtcNow - ControllerDiscovery.LastTimePooledUtc).TotalSeconds / 60 > 1 && !ControllerDiscovery.IsPoolingControllers)
                {
                    // The returned task is not awaited, so the handler returns right away while
                    // discovery runs.
                    SpuxDiscoveryAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Passed to both the start and the stop calls as the discovery callback; it only updates
        /// the primary client's Host and leaves reconnecting to that client.
        /// </summary>
        private void DiscoveryCompletion()
        {
            try
            {
                if (ProjectData.Global.Project?.Controller != null)
                {
                    // Controller Local Ip needs to change
                    if (ProjectData.Global.Project?.Controller.LocalIp != null
                        && _client.PrimaryControllerClient != null
                    )
                    {
                        Controller controller = ProjectData.Global.Project?.Controller;
                        if (_client.PrimaryControllerClient == null)
                            return;

                        var ipAddress = _client.PrimaryControllerClient.Value.Host;
                        // The discovered entries are key/value pairs; when no serial number
                        // matches, FirstOrDefault yields a default pair whose Value is null, which
                        // the next check handles.
                        var newDiscoveryVal = ControllerDiscovery.DiscoveredControllers.FirstOrDefault(s => s.Value.SerialNumber.Equals(controller.SerialNumber, StringComparison.OrdinalIgnoreCase));
                        if (newDiscoveryVal.Value != null && !newDiscoveryVal.Value.IpAddress.Equals(ipAddress, StringComparison.OrdinalIgnoreCase))
                        {
                            // The host is replaced only when the discovered IP differs from the
                            // current host, ignoring case.
                            _client.PrimaryControllerClient.Value.Host = newDiscoveryVal.Value.IpAddress;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged by its message only and is not rethrown into the discovery
                // code.
                _client?.TrafficServerClient?.Value?.ControllerLogger?.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Client state changed
        /// </summary>
        void OnConnectionAnnouncement(object sender, ControllerClient.ConnectionAnnouncementEventArgs e)
        {
            // Announcements notify the hooks only while the overall last state is NotConnected or
            // ConnectedRemote; all other states are ignored.
            switch (_client.ConnectionLastState)
            {
                case MultiplexingClientConnectionState.NotConnected:
                case MultiplexingClientConnectionState.ConnectedRemote:
                    OnClientStateChanged();
                    break;
                default:
                    break;
            }

         
        }

        #endregion
    }
}
