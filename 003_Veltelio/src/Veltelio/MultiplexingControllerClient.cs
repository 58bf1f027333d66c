/*
 * Combines a connection to a local controller and a connection to a traffic server into one
 * controller client, so callers can register objects, send commands and receive events without
 * knowing which link carries them. Both underlying clients share one ControllerObjectsRepository,
 * and that repository sends its outgoing messages through WriteMessageAsync. WriteMessageAsync and
 * the other writers pick the local controller when it is connected and fall back to the traffic
 * server otherwise. This instance re-raises events from either client. Every connection change of
 * either client is folded into a coarse ConnectionLastState, which depends on the client type and
 * a reconnect counter. Some commands, such as the log upload and echoall, go to the local
 * controller only.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Polly;
using Veltelio.ControllerLogger;
using Veltelio.UnityWebService.Client;
using Veltelio.Util;

namespace Veltelio
{
    /// <summary>
    ///     Erweitert den Controllerclient um zusätzliche Funktionalität.
    /// </summary>
    public class MultiplexingControllerClient : IControllerClient
    {
        /// <summary>
        /// Signature of the static ConnectionLastStateChange event; the sender is the instance
        /// whose ConnectionLastState was assigned.
        /// </summary>
        public delegate void ConnectionLastStateEventHandler(object sender,
            ConnectionLastStateEventArgs e);

        /// <summary>
        /// Set in both constructor branches, from the argument or from a newly created internal
        /// logger, and handed on to the controller client built by InitializePrimaryController.
        /// </summary>
        public IControllerLogger ControllerLogger;

        /// <summary>
        /// Holds the traffic server connection; the second lambda given to the Boxer in the
        /// constructor wires each client stored here to this instance's repository and event
        /// handlers.
        /// </summary>
        public Boxer<TrafficServerClient> TrafficServerClient;

        /// <summary>
        /// Holds the connection to the local controller; it holds no client until one is passed to
        /// the constructor or InitializePrimaryController runs, which is why every reader uses
        /// null-conditional access on Value.
        /// </summary>
        public Boxer<ControllerClient> PrimaryControllerClient;

        /// <summary>
        /// Shared by both clients, so registered objects and their subscriptions are kept once,
        /// whichever link is currently active.
        /// </summary>
        private readonly ControllerObjectsRepository _objectsRepository;

        /// <summary>
        ///     Wird true, sobald einmal ein ProfileError vom Controller empfangen wurde.
        /// </summary>
        private bool _profileErrorReported;

        /// <summary>
        /// Counts consecutive state changes in which both links are connecting or reconnecting;
        /// from the second such change in a row NotConnected is reported, and any change that
        /// reaches a connected state resets it to zero.
        /// </summary>
        private int _reconnectToDisconnectCounter;

        /// <summary>
        /// Backing field of ConnectionLastState; it is written only through the property, so every
        /// change raises the static event.
        /// </summary>
        private MultiplexingClientConnectionState _connectionLastState;

        /// <summary>
        /// Selects the rules SetLastStateChanged applies: HealthCare and WallPanelG2 have their own
        /// branches, and all other types share the default ones.
        /// </summary>
        private ClientType _clientType;

        /// <summary>
        /// Starts as true, so a traffic server connection reports ConnectedRemoteNoAhc until a
        /// connection announcement with the text "ahc connected" arrives.
        /// </summary>
        public bool IsAhcDisconnected { get; set; } = true;

        /// <summary>
        ///     Initializes a new instance of the <see cref="MultiplexingControllerClient" /> class.
        /// </summary>
        /// <param name="trafficServerClient">
        ///     The client, which connects to the trafficserver instance.
        /// </param>
        /// <param name="primaryControllerClient">
        ///     The client, which connects to the local wago controller.
        /// </param>
        /// <param name="isReadOnly">A value which defines whether or not the client should be readonly.</param>
        public MultiplexingControllerClient(ClientType clientType,
            TrafficServerClient trafficServerClient,
            ControllerClient primaryControllerClient = null, bool isReadOnly = false,
            bool isSendCmdToControllerOnly = false, IControllerLogger controllerLogger = null)
        {
            _clientType = clientType;
            // Without an external logger an internal one is created here, so the start message is
            // logged in either case.
            if (controllerLogger == null)
            {
                ControllerLogger = new ControllerLoggerImplementation();
                ControllerLogger.LogInfo(GetType().Name + "Client started with internal Logger");
            }
            else
            {
                ControllerLogger = controllerLogger;
                ControllerLogger.LogInfo(GetType().Name + " started with external Logger");
            }

            // IsReadOnly has to be assigned before the repository is built below, because the
            // repository receives a copy of the bool at construction; later changes to IsReadOnly
            // do not reach it.
            IsReadOnly = isReadOnly;
            IsSendCmdToControllerOnly = isSendCmdToControllerOnly;
            // The second lambda marks the client as not the controller, points it at the shared
            // repository, subscribes the forwarding handlers and sets FlushQueueOnReconnect. It
            // reads _objectsRepository when it runs, not when it is created. A client must
            // therefore be assigned only after the repository exists, as the constructor does
            // below.
            TrafficServerClient = new Boxer<TrafficServerClient>(value => value, value =>
            {
                if (value != null)
                {
                    value.IsController = false;
                    value.Objects = _objectsRepository;
                    value.ConnectionStateChanged +=
                        TrafficServerClientConnectionStateChanged;
                    value.ProfileError += OnProfileError;
                    value.ConnectionAnnouncement += OnConnectionAnnouncement;
                    value.DeviceDiscovery += OnDeviceDiscovery;
                    value.HueResponseAnnouncement += OnHueResponseAnnouncement;
                    value.LoginResponseAnnouncement += OnLoginResponseAnnouncement;
                    value.ErrorResponseAnnouncement += OnErrorResponseAnnouncement;
                    // Only the traffic server client has its debug messages forwarded; the primary
                    // client forwards Sendlog and CommandReceived instead.
                    value.DebugMessageFromClient += OnDebugMessageFromClient;
                    value.AppCommandsAnnouncement += OnAppCommandsAnnouncement;

                    value.FlushQueueOnReconnect = true;
                }

                return value;
            });

            // Same wiring as for the traffic server client, except that IsController is set to
            // true and Sendlog and CommandReceived are forwarded instead of debug messages.
            PrimaryControllerClient = new Boxer<ControllerClient>(value => value, value =>
            {
                if (value != null)
                {
                    value.IsController = true;
                    value.Objects = _objectsRepository;

                    value.ConnectionStateChanged +=
                        PrimaryControllerClientConnectionStateChanged;
                    value.ProfileError += OnProfileError;
                    value.ConnectionAnnouncement += OnConnectionAnnouncement;
                    value.DeviceDiscovery += OnDeviceDiscovery;

                    value.HueResponseAnnouncement += OnHueResponseAnnouncement;
                    value.LoginResponseAnnouncement += OnLoginResponseAnnouncement;
                    value.ErrorResponseAnnouncement += OnErrorResponseAnnouncement;
                    value.AppCommandsAnnouncement += OnAppCommandsAnnouncement;

                    value.Sendlog += OnSendlog;
                    value.CommandReceived += OnCommandReceived;

                    value.FlushQueueOnReconnect = true;
                }

                return value;
            });

            // Every message the repository produces goes through WriteMessageAsync, so object
            // registration, subscriptions and commands follow the same routing as raw messages.
            _objectsRepository = new ControllerObjectsRepository(async s => await WriteMessageAsync(s),
                IsReadOnly);
            // When the global project data rehashes, all subscriptions held by the repository are
            // dropped.
            ProjectData.Global.Rehashing += (sender, args) => _objectsRepository.UnsubscribeAll();

            // Assigned only now, after the repository exists, so the wiring lambda gives the
            // client a non-null repository. The primary client is optional and is stored only when
            // one is given; otherwise InitializePrimaryController can supply it later.
            TrafficServerClient.Value = trafficServerClient;

            if (primaryControllerClient != null)
            {
                PrimaryControllerClient.Value = primaryControllerClient;
            }
        }
        /// <summary>
        /// Forwarded with the underlying client as sender, unlike the other forwarded events, which
        /// pass this instance.
        /// </summary>
        public event ControllerClient.ControllerClientConnectionStateChangedEventHandler ConnectionStateChanged;

        public event AlarmEventHandler AlarmTriggered;
        public event AlarmEventHandler AlarmCancelled;
        public event AlarmEventHandler AlarmCountdownAborted;
        public event AlarmEventHandler AlarmCountdown;

        /// <summary>
        /// Raised at most once until the combined connection state stops being Connected; see
        /// OnProfileError.
        /// </summary>
        public event ControllerClient.ProfileErrorEventHandler ProfileError;
        public event ControllerClient.ConnectionAnnouncementEventHandler ConnectionAnnouncement;
        public event ControllerClient.DeviceDiscoveryEventHandler DeviceDiscovery;
        public event ControllerClient.HueResponseEventHandler HueResponse;
        public event ControllerClient.LoginResponseEventHandler LoginResponse;
        public event ControllerClient.ErrorResponseEventHandler ErrorResponse;

        public event ControllerClient.DebugMessageFromClientEventHandler
            DebugMessageFromClientResponse;

        public event ControllerClient.AppCommandsEventHandler AppCommandsResponse;
        public event ControllerClient.SendlogEventHandler Sendlog;
        public event ControllerClient.CommandEventHandler CommandResponse;

        public bool IsReadOnly { get; set; }
        public bool IsSendCmdToControllerOnly { get; set; }

        /// <summary>
        /// Static, so a subscriber receives last-state changes from every instance and tells them
        /// apart by the sender.
        /// </summary>
        public static event ConnectionLastStateEventHandler ConnectionLastStateChange;

        public MultiplexingClientConnectionState ConnectionLastState
        {
            get => _connectionLastState;
            // Raises the event on every assignment, even when the value does not change.
            // SetLastStateChanged may assign more than once in one call, so subscribers can see an
            // intermediate value, such as ConnectedLocal followed by ConnectedBoth.
            set
            {
                _connectionLastState = value;
                ConnectionLastStateChange?.Invoke(this, new ConnectionLastStateEventArgs(_connectionLastState));
            }
        }


        /// <summary>
        ///     Der aktive ControllerClient um die Controller-Objekte anzusteuern. Im Normalfall ist es immer das komplette
        ///     Multiplexing.
        /// </summary>
        public ControllerClient ActiveControllerClientForObjects
        {
            // Prefers the local controller when it is connected, then a connected traffic server.
            // When neither is connected it returns the primary client, which is null if none was
            // assigned.
            get
            {
                if (PrimaryControllerClient == null) return TrafficServerClient.Value;
                if (PrimaryControllerClient?.Value?.ConnectionState ==
                    ControllerClient.ControllerClientConnectionState.Connected)
                    return PrimaryControllerClient.Value;
                if (TrafficServerClient?.Value?.ConnectionState ==
                    ControllerClient.ControllerClientConnectionState.Connected)
                    return TrafficServerClient.Value;
                return PrimaryControllerClient.Value;
            }
        }

        /// <summary>
        ///     The connection state.
        /// </summary>
        public ControllerClient.ControllerClientConnectionState ConnectionState
        {
            // With no primary client the traffic server's state is reported, or Disconnected when
            // that client is missing too; with no traffic server the primary's state is used the
            // same way. With both present the result is whichever state has the larger underlying
            // integer, and GetValueOrDefault maps a missing state to the enum's zero value.
            get
            {
                if (PrimaryControllerClient?.Value == null || PrimaryControllerClient == null)
                    return TrafficServerClient?.Value?.ConnectionState ??
                           ControllerClient.ControllerClientConnectionState.Disconnected;

                return TrafficServerClient == null || TrafficServerClient?.Value == null
                    ? PrimaryControllerClient?.Value?.ConnectionState ??
                      ControllerClient.ControllerClientConnectionState.Disconnected
                    : (ControllerClient.ControllerClientConnectionState)Math.Max(
                        (int)
                        (TrafficServerClient?.Value?.ConnectionState).GetValueOrDefault(),
                        (int)
                        (PrimaryControllerClient?.Value?.ConnectionState).GetValueOrDefault());
            }
        }

        /// <summary>
        /// Builds a new primary client from the global project's controller settings and stores it
        /// through the Boxer, which wires it like a client passed to the constructor. The public IP
        /// is used whenever it holds any non-whitespace text, otherwise the local IP; port 10023
        /// and the Windows-1252 code page are fixed here.
        /// </summary>
        public void InitializePrimaryController()
        {
            PrimaryControllerClient.Value =
                new ControllerClient(
                    string.IsNullOrWhiteSpace(ProjectData.Global.Project.Controller.PublicIp)
                        ? ProjectData.Global.Project.Controller.LocalIp
                        : ProjectData.Global.Project.Controller.PublicIp,
                    new[] { 10023 }, System.Text.Encoding.GetEncoding(1252),
                    false, ControllerLogger, null);
        }

        /// <summary>
        /// The flag is shared by both clients, so a profile error from either link is forwarded
        /// only once. Both connection-state handlers clear the flag whenever the combined state is
        /// not Connected, which lets the next error through.
        /// </summary>
        private void OnProfileError(object sender, ControllerClient.ProfileErrorEventArgs e)
        {
            if (_profileErrorReported) return;

            _profileErrorReported = true;
            ProfileError?.Invoke(this, e);
        }

        private void OnConnectionAnnouncement(object sender,
            ControllerClient.ConnectionAnnouncementEventArgs e)
        {
            // IsAhcDisconnected and the last state are updated before subscribers hear the
            // announcement, so their handlers already see the new values.
            SetIsAhcDisconnected(this, e);
            ConnectionAnnouncement?.Invoke(this, e);
        }

        /// <summary>
        /// Called with this instance as sender, so sender1 is this instance. The text "ahc
        /// connected" (case-insensitive, current culture) clears IsAhcDisconnected and upgrades
        /// ConnectedRemoteNoAhc to ConnectedRemote, leaving any other state as it is. Any other
        /// text yields ConnectedLocal while the local controller is connected, with
        /// IsAhcDisconnected unchanged. Otherwise it sets IsAhcDisconnected and reports
        /// NotConnected.
        /// </summary>
        private void SetIsAhcDisconnected(object sender,
            ControllerClient.ConnectionAnnouncementEventArgs e)
        {
            var sender1 = (MultiplexingControllerClient)sender;
            if (e.ControllerMessage.Value.Equals("ahc connected",
                StringComparison.CurrentCultureIgnoreCase))
            {
                IsAhcDisconnected = false;
                if (ConnectionLastState == MultiplexingClientConnectionState.ConnectedRemoteNoAhc)
                    ConnectionLastState = MultiplexingClientConnectionState.ConnectedRemote;
            }
            else
            {
                if (sender1?.PrimaryControllerClient?.Value?.ConnectionState ==
                    ControllerClient.ControllerClientConnectionState.Connected)
                    ConnectionLastState = MultiplexingClientConnectionState.ConnectedLocal;
                else
                {
                    IsAhcDisconnected = true;
                    ConnectionLastState = MultiplexingClientConnectionState.NotConnected;
                }
            }
        }

        /// <summary>
        /// This handler and the ones below re-raise each event from either client with this
        /// instance as sender, so subscribers do not see which link produced it.
        /// </summary>
        private void OnDeviceDiscovery(object sender,
            ControllerClient.DeviceDiscoveryEventArgs e)
        {
            DeviceDiscovery?.Invoke(this, e);
        }

        private void OnSendlog(object sender, ControllerClient.SendlogEventArgs e)
        {
            Sendlog?.Invoke(this, e);
        }

        private void OnCommandReceived(object sender, ControllerClient.CommandEventArgs e)
        {
            CommandResponse?.Invoke(this, e);
        }

        private void OnAppCommandsAnnouncement(object sender,
            ControllerClient.AppCommandsEventArgs e)
        {
            AppCommandsResponse?.Invoke(this, e);
        }

        private void OnHueResponseAnnouncement(object sender,
            ControllerClient.HueResponseEventArgs e)
        {
            HueResponse?.Invoke(this, e);
        }

        private void OnLoginResponseAnnouncement(object sender,
            ControllerClient.LoginResponseEventArgs e)
        {
            LoginResponse?.Invoke(this, e);
        }

        private void OnErrorResponseAnnouncement(object sender,
            ControllerClient.ErrorResponseEventArgs e)
        {
            ErrorResponse?.Invoke(this, e);
        }

        private void OnDebugMessageFromClient(object sender,
            ControllerClient.DebugMessageFromClientEventArgs e)
        {
            DebugMessageFromClientResponse?.Invoke(this, e);
        }

        /// <summary>
        /// Tells the repository the new state of the link that changed, not the combined state. It
        /// then clears the profile-error flag unless the combined state is Connected, and finally
        /// updates the last state and forwards the change.
        /// </summary>
        private void PrimaryControllerClientConnectionStateChanged(object sender,
            ControllerClient.ControllerClientConnectionState from,
            ControllerClient.ControllerClientConnectionState to, Exception e)
        {
            _objectsRepository.OnConnectionStateChanged(to);

            if (ConnectionState != ControllerClient.ControllerClientConnectionState.Connected)
                _profileErrorReported = false;

            OnConnectionStateChanged(sender, from, to, e);
        }

        /// <summary>
        /// Does the same as the primary handler, for the traffic server link.
        /// </summary>
        private void TrafficServerClientConnectionStateChanged(object sender,
            ControllerClient.ControllerClientConnectionState from,
            ControllerClient.ControllerClientConnectionState to, Exception e)
        {
            _objectsRepository.OnConnectionStateChanged(to);

            if (ConnectionState != ControllerClient.ControllerClientConnectionState.Connected)
                _profileErrorReported = false;

            OnConnectionStateChanged(sender, from, to, e);
        }

        /// <summary>
        ///     Raises the <see cref="ControllerClient.ConnectionStateChanged" /> event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="from">The <see cref="ControllerClient.ControllerClientConnectionState" /> changed from.</param>
        /// <param name="to">The <see cref="ControllerClient.ControllerClientConnectionState" /> changed to.</param>
        /// <param name="e">The exception (if any).</param>
        protected virtual void OnConnectionStateChanged(object sender,
            ControllerClient.ControllerClientConnectionState from,
            ControllerClient.ControllerClientConnectionState to, Exception e)
        {
            // The last state is updated before ConnectionStateChanged fires, so subscribers to
            // that event already read the new ConnectionLastState.
            SetLastStateChanged(sender, from, to, e);
            ConnectionStateChanged?.Invoke(sender, from, to, e);
        }

        /// <summary>
        /// Derives ConnectionLastState from the sender's state and the current states of both
        /// links. The sender is cast to ControllerClient, so it has to be one of the two wrapped
        /// clients.
        /// </summary>
        private void SetLastStateChanged(object sender,
            ControllerClient.ControllerClientConnectionState from,
            ControllerClient.ControllerClientConnectionState to, Exception e)
        {
            // The sender is now connected: the local link takes precedence over the remote one,
            // and the remote value depends on IsAhcDisconnected.
            if (((ControllerClient)sender).ConnectionState ==
                ControllerClient.ControllerClientConnectionState.Connected)
            {
                if (PrimaryControllerClient?.Value?.ConnectionState ==
                    ControllerClient.ControllerClientConnectionState.Connected)
                {
                    ConnectionLastState = MultiplexingClientConnectionState.ConnectedLocal;
                }
                else
                {
                    if (TrafficServerClient?.Value?.ConnectionState ==
                        ControllerClient.ControllerClientConnectionState.Connected)
                        ConnectionLastState = IsAhcDisconnected
                            ? MultiplexingClientConnectionState.ConnectedRemoteNoAhc
                            : MultiplexingClientConnectionState.ConnectedRemote;
                }

                // A WallPanelG2 counts as connected only when both links are up. Otherwise the
                // value set above is replaced by NotConnected, which raises the event a second
                // time.
                if (_clientType == ClientType.WallPanelG2)
                    if (PrimaryControllerClient?.Value?.ConnectionState ==
                        ControllerClient.ControllerClientConnectionState.Connected
                        && TrafficServerClient?.Value?.ConnectionState ==
                        ControllerClient.ControllerClientConnectionState.Connected)
                        ConnectionLastState = MultiplexingClientConnectionState.ConnectedBoth;
                    else
                        ConnectionLastState = MultiplexingClientConnectionState.NotConnected;

                // Any sender that reaches a connected state ends a run of reconnect attempts.
                _reconnectToDisconnectCounter = 0;
            }
            else
            {
                // Both links are trying to connect, and a missing primary counts as trying. The
                // first such change sets Connecting, with the counter at 1. The second sets
                // Connecting and then NotConnected, with the counter at 2. That repeats until the
                // counter passes 30 and is reset to 0, after which the next change again reports
                // only Connecting.
                if ((PrimaryControllerClient?.Value == null ||
                     PrimaryControllerClient?.Value?.ConnectionState ==
                     ControllerClient.ControllerClientConnectionState.Connecting ||
                     PrimaryControllerClient?.Value?.ConnectionState ==
                     ControllerClient.ControllerClientConnectionState.Reconnecting)
                    && (TrafficServerClient?.Value?.ConnectionState ==
                        ControllerClient.ControllerClientConnectionState.Connecting
                        || TrafficServerClient?.Value?.ConnectionState ==
                        ControllerClient.ControllerClientConnectionState.Reconnecting))
                {
                    ConnectionLastState = MultiplexingClientConnectionState.Connecting;
                    _reconnectToDisconnectCounter++;
                    if (_reconnectToDisconnectCounter > 1)
                        ConnectionLastState = MultiplexingClientConnectionState.NotConnected;
                    if (_reconnectToDisconnectCounter > 30)
                        _reconnectToDisconnectCounter = 0;
                }
                else
                {
                    // The remote link is up while the local one is missing or still connecting, so
                    // ConnectedRemote or ConnectedRemoteNoAhc is reported. A WallPanelG2 reports
                    // NotConnected right after, because it needs both links.
                    if ((PrimaryControllerClient?.Value == null ||
                         PrimaryControllerClient?.Value?.ConnectionState ==
                         ControllerClient.ControllerClientConnectionState.Connecting ||
                         PrimaryControllerClient?.Value?.ConnectionState ==
                         ControllerClient.ControllerClientConnectionState.Reconnecting)
                        && TrafficServerClient?.Value?.ConnectionState ==
                        ControllerClient.ControllerClientConnectionState.Connected)
                    {
                        ConnectionLastState = IsAhcDisconnected
                            ? MultiplexingClientConnectionState.ConnectedRemoteNoAhc
                            : MultiplexingClientConnectionState.ConnectedRemote;
                        _reconnectToDisconnectCounter = 0;
                        if (_clientType != ClientType.WallPanelG2)
                            return;
                        ConnectionLastState = MultiplexingClientConnectionState.NotConnected;
                        return;
                    }

                    // A disconnected link is judged by client type. HealthCare reports
                    // NotConnected only when the traffic server is down, and WallPanelG2 when
                    // either link is down. Other types report it only when the traffic server is
                    // down and the local controller is down or missing. When the applicable
                    // condition fails, the last state keeps its previous value.
                    if (PrimaryControllerClient?.Value?.ConnectionState ==
                        ControllerClient.ControllerClientConnectionState.Disconnected
                        || TrafficServerClient?.Value?.ConnectionState ==
                        ControllerClient.ControllerClientConnectionState.Disconnected)
                        switch (_clientType)
                        {
                            case ClientType.HealthCare:
                                if (TrafficServerClient?.Value?.ConnectionState ==
                                    ControllerClient.ControllerClientConnectionState.Disconnected)
                                {
                                    ConnectionLastState =
                                        MultiplexingClientConnectionState.NotConnected;
                                    _reconnectToDisconnectCounter = 0;
                                    return;
                                }

                                break;
                            case ClientType.WallPanelG2:
                                if (PrimaryControllerClient?.Value?.ConnectionState ==
                                    ControllerClient.ControllerClientConnectionState.Disconnected
                                    || TrafficServerClient?.Value?.ConnectionState ==
                                    ControllerClient.ControllerClientConnectionState.Disconnected)
                                {
                                    ConnectionLastState =
                                        MultiplexingClientConnectionState.NotConnected;
                                    _reconnectToDisconnectCounter = 0;
                                }

                                break;
                            default:
                                if ((PrimaryControllerClient?.Value == null
                                     || PrimaryControllerClient?.Value?.ConnectionState ==
                                     ControllerClient
                                         .ControllerClientConnectionState.Disconnected)
                                    && TrafficServerClient?.Value?.ConnectionState ==
                                    ControllerClient
                                        .ControllerClientConnectionState.Disconnected)
                                {
                                    ConnectionLastState =
                                        MultiplexingClientConnectionState.NotConnected;
                                    _reconnectToDisconnectCounter = 0;
                                }

                                break;
                        }
                    else
                        if (PrimaryControllerClient?.Value?.ConnectionState ==
                            ControllerClient.ControllerClientConnectionState.Connected)
                        {
                            // Reached when neither link is disconnected and none of the earlier
                            // cases matched, for example the local controller connected while the
                            // traffic server reconnects. A WallPanelG2 then drops to NotConnected
                            // unless its traffic server is connected. If the primary is not
                            // connected either, the last state keeps its previous value.
                            ConnectionLastState =
                                MultiplexingClientConnectionState.ConnectedLocal;
                            _reconnectToDisconnectCounter = 0;
                            if (_clientType == ClientType.WallPanelG2)
                                if (TrafficServerClient?.Value?.ConnectionState !=
                                    ControllerClient.ControllerClientConnectionState.Connected)
                                    ConnectionLastState =
                                        MultiplexingClientConnectionState.NotConnected;
                        }
                }
            }
        }

        #region Settable properties & IsReadOnly & IsSendCmdToControllerOnly

        public void Connect()
        {
        }

        /// <summary>
        ///     Disconnects from the traffic and primary controller.
        /// </summary>
        public void Disconnect()
        {
            // Traffic server first, then the local controller; a Boxer with no client is skipped.
            TrafficServerClient.Value?.Disconnect();
            PrimaryControllerClient.Value?.Disconnect();
        }

        /// <summary>
        ///     Reconnects to the traffic and primary controller.
        /// </summary>
        public void Reconnect()
        {
            // Same order and null handling as Disconnect.
            TrafficServerClient.Value?.Reconnect();
            PrimaryControllerClient.Value?.Reconnect();
        }

        #endregion

        #region Object Management

        /// <summary>
        ///     Registers the specified controller object. Fires register command over the network and requests status updates. So
        ///     the object can be used instantly.
        /// </summary>
        /// <param name="obj">The instance.</param>
        public void RegisterObject(ControllerObject obj)
        {
            // Delegates to the shared repository, whose network writes go out through
            // WriteMessageAsync.
            _objectsRepository.RegisterObject(obj);
        }

        /// <summary>
        ///     Registers and subscribes the given object over the network.
        /// </summary>
        /// <param name="obj">The instance.</param>
        /// <param name="isUseStatus">Flag, if the realtime objects status should be used.</param>
        public async Task RegisterAndSubscribeToObjectAsync(ControllerObject obj,
            bool isUseStatus = false)
        {
            // A null object is ignored, and the returned task completes without touching the
            // repository.
            if (obj == null) return;
            await _objectsRepository.RegisterAndSubscribeToObjectAsync(obj, isUseStatus);
        }

        /// <summary>
        ///     Registers and subscribes the given object over the network.
        /// </summary>
        /// <param name="objects">The instance.</param>
        public async Task RegisterAndSubscribeToObjectsAsync(IEnumerable<ControllerObject> objects)
        {
            await _objectsRepository.RegisterAndSubscribeToObjectsAsync(objects);
        }

        /// <summary>
        ///     Unsubscribes over the network from all registered objects.
        /// </summary>
        public void UnsubscribeAll()
        {
            _objectsRepository.UnsubscribeAll();
        }

        #endregion

        #region Raw Messaging

        /// <summary>
        ///     Writes the message to the controller or, if it is not connected, to the trafficserver.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The task object.</returns>
        public async Task WriteMessageAsync(string message)
        {
            // The message is queued before this returns, so messages written one after the other
            // (a set_value and the new_state that acts on it) keep their order.
            if (PrimaryControllerClient != null)
            {
                // The local controller is used when it is connected or when
                // IsSendCmdToControllerOnly is set. In the latter case the message is handed to
                // the primary client whatever its state, and nothing is written if no primary
                // client exists. Otherwise the traffic server gets it, and nothing is written if
                // that slot is empty.
                if (PrimaryControllerClient?.Value?.ConnectionState ==
                    ControllerClient.ControllerClientConnectionState.Connected
                    || IsSendCmdToControllerOnly)
                {
                    PrimaryControllerClient?.Value?.WriteMessage(message, true);
                }
                else
                {
                    TrafficServerClient?.Value?.WriteMessage(message, true);
                }
            }
            else
            {
                TrafficServerClient?.Value?.WriteMessage(message, true);
            }
        }

        /// <summary>
        /// Uploads log lines to the local controller as a file. It sends fwopen with a name built
        /// from the MAC address without colons and the current UTC time, then numbered fwrite64
        /// chunks, then fwclose. Nothing is sent unless the local controller is connected or
        /// IsSendCmdToControllerOnly is set, and there is no traffic server fallback.
        /// </summary>
        public async Task SendLogCCAsync(string macAddress, IEnumerable<string> logMessages)
        {
            // Task.Yield hands control back to the caller before any encoding or writing starts.
            await Task.Yield();

            if (PrimaryControllerClient != null)
            {
                if (PrimaryControllerClient?.Value?.ConnectionState ==
                    ControllerClient.ControllerClientConnectionState.Connected
                    || IsSendCmdToControllerOnly)
                {
                    var currentUtcTimeAsString =
                        DateTime.UtcNow.ToString("yyyy_MM_dd_HHmmss");
                    PrimaryControllerClient?.Value?.WriteMessage(
                        "fwopen /tmp/touch_" + macAddress.Replace(":", "") + "_" +
                        currentUtcTimeAsString + ".txt", true);
                    var messageCounter = 0;
                    foreach (var logMessage in logMessages)
                    {
                        var messageSliceStart = 0;
                        // Each line gets a newline appended and is converted with ASCII encoding,
                        // which replaces characters outside ASCII with '?'. Even an empty line
                        // yields the newline bytes and so at least one chunk.
                        var asciiMessage = System.Text.Encoding.ASCII.GetBytes(logMessage +
                                                                               Environment
                                                                                   .NewLine);
                        while (messageSliceStart < asciiMessage.Length)
                        {
                            // Slices are at most 500 bytes, and the last one takes the remainder.
                            // For 1203 bytes, starts 0 and 500 take 500 each. Start 1000 exceeds
                            // 1203 - 500 = 703 and takes 203, and the loop ends at 1203.
                            var lenghtdSlicedMessage = 500; // length of slized message to send
                            if (messageSliceStart >
                                asciiMessage.Length - 500)
                                lenghtdSlicedMessage = asciiMessage.Length -
                                                       messageSliceStart;
                            // The counter runs across all lines instead of restarting per line, so
                            // chunk numbers are unique within the file. Chunks are written with
                            // false as the second argument, while fwopen and fwclose use true.
                            PrimaryControllerClient?.Value?.WriteMessage("fwrite64 " +
                                                                         messageCounter.ToString
                                                                             () + " " +
                                                                         Convert.ToBase64String
                                                                         (asciiMessage,
                                                                             messageSliceStart,
                                                                             lenghtdSlicedMessage), false);
                            messageCounter += 1;
                            messageSliceStart += lenghtdSlicedMessage;
                        }
                    }

                    // Sent once after all chunks, closing the file opened above.
                    PrimaryControllerClient?.Value?.WriteMessage("fwclose", true);
                }
            }
        }

        /// <summary>
        /// Sends the message between double quotes as an echoall command. It goes to the local
        /// controller only, under the same condition as the log upload; otherwise nothing is sent.
        /// </summary>
        public async Task EchoAllCCAsync(string message)
        {
            await Task.Yield();

            if (PrimaryControllerClient != null)
            {
                if (PrimaryControllerClient?.Value?.ConnectionState ==
                    ControllerClient.ControllerClientConnectionState.Connected
                    || IsSendCmdToControllerOnly)
                {
                    PrimaryControllerClient?.Value?.WriteMessage("echoall \"" + message +
                                                                 "\"", true);
                }
            }
        }

        /// <summary>
        ///     Writes the message to only this the trafficserver
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The task object.</returns>
        public async Task WriteMessageTSAsync(string message)
        {
            // Always targets the traffic server, whatever the local controller's state; nothing is
            // written if the slot holds no client.
            await Task.Yield();
            TrafficServerClient?.Value?.WriteMessage(message, true);
        }


        /// <summary>
        ///     Writes the messages to the controller or, if it is not connected, to the trafficserver.
        /// </summary>
        /// <param name="messages">The message.</param>
        /// <returns>The task object.</returns>
        public async Task WriteMessagesAsync(IEnumerable<string> messages)
        {
            // Routes the whole batch to one link: the local controller only when it is connected,
            // otherwise the traffic server. Unlike WriteMessageAsync, this method does not consult
            // IsSendCmdToControllerOnly.
            await Task.Yield();

            if (PrimaryControllerClient != null)
            {
                if (PrimaryControllerClient?.Value?.ConnectionState ==
                    ControllerClient.ControllerClientConnectionState.Connected)
                    PrimaryControllerClient?.Value?.WriteMessages(messages);
                else
                    TrafficServerClient?.Value?.WriteMessages(messages);
            }
            else
            {
                TrafficServerClient?.Value?.WriteMessages(messages);
            }
        }

        #endregion

        #region Invoking Actions/State

        /// <summary>
        ///     Invokes the specified action over the network.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="arguments">The parameters.</param>
        public async Task InvokeAsync(ControllerAction action, params object[] arguments)
        {
            // The repository builds the command and sends it through WriteMessageAsync;
            // ConfigureAwait(false) lets the continuation run without the captured synchronization
            // context.
            await _objectsRepository.InvokeAsync(action, arguments).ConfigureAwait(false);
        }

        /// <summary>
        ///     Invokes the specified action over the network.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="state">The state.</param>
        public async Task InvokeStateAsync(ControllerAction action, int state)
        {
            await _objectsRepository.InvokeStateAsync(action, state).ConfigureAwait(false);
        }

        #endregion

        #region Scheduler Functions

        /// <summary>
        /// Scheduler slot writes pass straight to the repository, so they use the same routing as
        /// other object commands.
        /// </summary>
        public async Task SetThermostatSchedulerSlotAsync(ThermostatSchedulerSlot slot,
            ThermostatModusType type, WeekDays weekDays, TimeSpan timeAfterMidnight, bool isOccupied)
        {
            await _objectsRepository.SetThermostatSchedulerSlotAsync(slot, type, weekDays,
                timeAfterMidnight, isOccupied).ConfigureAwait(false);
        }

        public async Task SetLightSchedulerSlotAsync(LightSchedulerSlot slot,
            RoomLightModusType type, WeekDays weekDays, TimeSpan timeAfterMidnight, bool isOccupied)
        {
            await _objectsRepository.SetLightSchedulerSlotAsync(slot, type, weekDays,
                timeAfterMidnight, isOccupied).ConfigureAwait(false);
        }

        public async Task SetUniversalSchedulerSlotAsync(UniversalSchedulerSlot slot,
            IModusType type, WeekDays weekDays, TimeSpan timeAfterMidnight, bool isOccupied)
        {
            await _objectsRepository.SetUniversalSchedulerSlotAsync(slot, type, weekDays,
                timeAfterMidnight, isOccupied).ConfigureAwait(false);
        }

        #endregion

        /// <summary>
        /// The enable and Sonos calls below are also direct pass-throughs to the repository.
        /// </summary>
        public async Task SetEnableAsync(ControllerObject obj, bool value)
        {
            await _objectsRepository.SetEnableAsync(obj, value).ConfigureAwait(false);
        }

        public async Task SetEnableSonosDiscoveryAsync(bool value)
        {
            await _objectsRepository.SetEnableSonosDiscoveryAsync(value).ConfigureAwait(false);
        }

        public async Task ShowSonosModulesAsync()
        {
            await _objectsRepository.ShowSonosModulesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Carries the value that was assigned to ConnectionLastState when the event was raised.
        /// </summary>
        public class ConnectionLastStateEventArgs : EventArgs
        {
            public ConnectionLastStateEventArgs(MultiplexingClientConnectionState connectionState)
            {
                ConnectionState = connectionState;
            }

            /// <summary>
            /// The protected setter keeps the value fixed for outside code once the constructor has
            /// set it.
            /// </summary>
            public MultiplexingClientConnectionState ConnectionState { get; protected set; }
        }
    }
}
