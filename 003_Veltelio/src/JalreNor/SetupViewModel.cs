/*
 * Runs the panel's setup: find a web server through the controllers on the local network, obtain
 * or reuse a device token for it, log in and open the lock page. The constructor resolves a device
 * id and IPv4 address. ServerDiscoveryAsync then runs controller discovery for 15 seconds and
 * hands over to DiscoveryCompletion. DiscoveryCompletion announces the panel to each controller
 * over UDP, collects "http=" replies through ControllerClient events for 10 seconds, then lets the
 * user pick or type a server. LoginAsync handles the token and login, and failures go to OnError,
 * which can schedule a new round with a doubling delay. The static _isDiscoveryBusy flag and
 * SetupSyncRoot lock are shared by all instances and keep rounds from overlapping.
 */
using Veltelio;
using Sockets.Plugin;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using DeviceInfo = Xamarin.Essentials.DeviceInfo;

namespace JalreNor
{
    public class SetupViewModel : BaseViewModel, IConnectionStateRepository
    {
        /// <summary>
        /// Destination UDP port on each controller for the wallpanel announcement; _receiver is
        /// used only to send it.
        /// </summary>
        private int _listenPort = 9777;
        private UdpSocketClient _receiver = new UdpSocketClient();

        /// <summary>
        /// One ControllerClient per controller address for the current round. The key also serves
        /// as the "already announced" check, and the dictionary is emptied at the end of each
        /// round.
        /// </summary>
        private ConcurrentDictionary<string, ControllerClient> _controllerClientDictionary =
            new ConcurrentDictionary<string, ControllerClient>();

        /// <summary>
        /// Server addresses reported by controllers. Adding to it and clearing it at the start of a
        /// round both happen under SetupSyncRoot.
        /// </summary>
        private List<string> _webServersList = new List<string>();
        protected static readonly object SetupSyncRoot = new object();
        /// <summary>
        /// Set from discovery completion until login succeeds, a retry fires or no server is
        /// chosen. Because it is static, a second instance sees it and starts nothing in its
        /// constructor.
        /// </summary>
        protected static bool _isDiscoveryBusy;

        private string _deviceId;
        private string _ipAddress;
        private string _currentState;
        private int _activeRow;
        /// <summary>
        /// Minutes to wait before an automatic retry. OnError doubles it before each wait, and
        /// ViewSetupPageCommand puts it back to 0.5.
        /// </summary>
        private double _retryMinutes = 0.5;
        private bool _isPanelNeverHadToken;
        private string _instructions;

        public SetupViewModel()
        {
            // Another round is still running, so no discovery starts and DeviceId and IPAddress
            // stay unset for this instance.
            if (_isDiscoveryBusy)
            {
                return;
            }

            Task.Run(async () =>
            {
                // A stored id wins; the network scan below fills DeviceId only when none was
                // stored.
                var deviceid =
                    await SecureStorage.GetAsync("deviceid_mac").ConfigureAwait(false);

                DeviceId = deviceid;

                // Ethernet interfaces are tried first and Wi-Fi only if no Ethernet interface is
                // up; other interface types are never used.
                var firstActiveInterface = NetworkInterface.GetAllNetworkInterfaces().OrderBy(intf => intf.NetworkInterfaceType).
                    FirstOrDefault(intf => intf.OperationalStatus == OperationalStatus.Up && 
                                           intf.NetworkInterfaceType == NetworkInterfaceType.Ethernet);

                if (firstActiveInterface == null)
                {
                    firstActiveInterface = NetworkInterface.GetAllNetworkInterfaces().OrderBy(intf => intf.NetworkInterfaceType).
                        FirstOrDefault(intf => intf.OperationalStatus == OperationalStatus.Up && 
                                               intf.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
                }

                if (firstActiveInterface != null)
                {
                    if (string.IsNullOrEmpty(DeviceId))
                    {
                        /// in case of some device do not support MAC Address
                        var address = firstActiveInterface.GetPhysicalAddress();
                        if (address != null)
                            DeviceId = string.Join(":", address.GetAddressBytes().Select(ma => ma.ToString("X2")).ToArray());
                    }

                    var addrList = firstActiveInterface.GetIPProperties().UnicastAddresses;

                    // Each IPv4 address overwrites the previous one, so the last in the list is
                    // kept. IPv6 addresses are ignored.
                    foreach (var ip in addrList)
                    {
                        if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            IPAddress = ip.Address.ToString();
                        }
                    }
                }

                // Discovery starts even when no interface was found; the announcement then carries
                // an empty ip value.
                ServerDiscoveryAsync();
            });
        }
        
        private bool _isDeviceIdVisible = true;

        public string DeviceId
        {
            get { return _deviceId; }
            set
            {
                if (string.Equals(_deviceId, value))
                {
                    return;
                }

                _deviceId = value;
                OnPropertyChanged();
            }
        }

        public string IPAddress
        {
            get { return _ipAddress; }
            set
            {
                if (string.Equals(_ipAddress, value))
                {
                    return;
                }

                _ipAddress = value;
                OnPropertyChanged();
            }
        }

        public string CurrentState
        {
            get { return _currentState; }
            set
            {
                if (string.Equals(_currentState, value))
                {
                    return;
                }

                _currentState = value;
                OnPropertyChanged();
            }
        }

        public bool IsDeviceIdVisible
        {
            get { return _isDeviceIdVisible; }
            set
            {
                if (_isDeviceIdVisible == value)
                {
                    return;
                }

                _isDeviceIdVisible = value;
                OnPropertyChanged(nameof(ViewDeviceIdCommand));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts one discovery round unless one is in progress or controller polling is still
        /// active, and returns at once either way.
        /// </summary>
        private void ServerDiscoveryAsync()
        {
            if (_isDiscoveryBusy || ControllerDiscovery.IsPoolingControllers)
            {
                return;
            }

            // Puts the view back on the first step and clears any earlier error and instructions.
            IsLoading = true;
            IsError = false;
            ActiveRow = 0;
            Instructions = string.Empty;

            // This local token source fires after a fixed 15 seconds and stops discovery with
            // DiscoveryCompletion as the completion callback. It is separate from the shared
            // CancellationTokenSource, so cancelling that one does not cut a running discovery
            // short.
            var cts = new CancellationTokenSource();
            cts.CancelAfter(TimeSpan.FromSeconds(15));
            cts.Token.Register(() =>
            {
                ControllerDiscovery.Global.SpuxDiscoveryStop(DiscoveryCompletion);
            });

            Task.Factory.StartNew(() =>
            {
                ControllerDiscovery.Global.SpuxDiscoveryStart(this);
            });
        }

        /// <summary>
        /// Marks the round busy first, so neither the constructor nor ServerDiscoveryAsync starts
        /// another round while controllers are queried and the user chooses a server.
        /// </summary>
        private void DiscoveryCompletion()
        {
            _isDiscoveryBusy = true;

            // Each round offers only the servers reported during that round.
            lock (SetupSyncRoot)
            {
                _webServersList.Clear();
            }

            BackLog.AddBackLogInfo("DiscoveryCompletion Execute");

            Task.Run(async () =>
            {
                try
                {
                    /* Sent broadcast to each Controller. Controller IP is not 255.255.255.255 */
                    if (ControllerDiscovery.DiscoveredControllers.Values.Count > 0)
                    {
                        // Only addresses without a client in this round's dictionary are announced
                        // to, so each controller gets one client and one message per round.
                        ControllerDiscovery.DiscoveredControllers.Values.ForEach(spux =>
                        {
                            var address = spux.IpAddress;

                            if (!_controllerClientDictionary.ContainsKey(address))
                            {
                                InitControllerClient(address);

                                // The announcement carries device id, IPv4 address and the current
                                // UTC time in RFC 1123 form ("r" format). The UDP send is not
                                // awaited.
                                var message = $"<wallpanel mac={DeviceId} ip={IPAddress} time='{DateTime.UtcNow.ToUniversalTime():r}'>";

                                byte[] response = Encoding.UTF8.GetBytes(message);

                                _receiver?.SendToAsync(response, address, _listenPort);

                                BackLog.AddBackLogDebug($"{message} sent to {address}");
                            }
                        });

                        // Gives controllers 10 seconds to reply through
                        // TcpControllerClient_ServerDiscovered. If the shared token is cancelled,
                        // the delay throws, the catch absorbs it and the round goes straight to
                        // cleanup. With no discovered controllers there is no wait.
                        await Task.Delay(10000, CancellationTokenSource.Token).ConfigureAwait(false);
                    }
                }
                catch (Exception)
                {

                }

                // Every client is detached and disposed and the dictionary emptied, so the next
                // round creates fresh clients and announces to every controller again.
                _controllerClientDictionary.ForEach(cc =>
                {
                    ResetControllerClient(cc.Value);
                });

                _controllerClientDictionary.Clear();

                // The last chosen server, used to prefill the manual entry prompt.
                var oldServer = await SecureStorage.GetAsync("tempserver");

                Device.BeginInvokeOnMainThread(async () =>
                {
                    string server = string.Empty;

                    // A single reported server is used without asking. Several raise a
                    // non-retrying error plus an action sheet whose extra button leads to the
                    // manual prompt. None go straight to the prompt.
                    if (_webServersList.Any())
                    {
                        if (_webServersList.Count == 1)
                        {
                            /* Only one spux is available. Using it*/
                            server = _webServersList.FirstOrDefault();
                        }
                        else
                        {
                            OnError(AppResources.ManyServersFound, false);

                            /* Many Spuxes are available. Choosing server from the list. Supporting ChooseMyOwnSrever option */
                            server = await
                                DisplayActionSheet(AppResources.ChooseServerForUse, AppResources.Cancel,
                                    _webServersList.ToArray(), AppResources.ChooseMyOwnServer);

                            if (server == AppResources.ChooseMyOwnServer)
                            {
                                server = await
                                    DisplayPromptAsync(string.Empty, AppResources.EnterWSUrl, oldServer);
                            }
                        }
                    }
                    else
                    {
                        OnError(AppResources.PanelCouldnotFindWebServer, false);

                        /* WebServers are not found in search packages. Requesting from the user */
                        server = await
                            DisplayPromptAsync(string.Empty, AppResources.EnterWSUrl, oldServer);
                    }

                    // The Cancel button text returned by the action sheet counts as no choice.
                    if (server == AppResources.Cancel)
                    {
                        server = string.Empty;
                    }

                    // A choice is saved as "tempserver" and login runs in the background while
                    // _isDiscoveryBusy stays set. No choice (null or empty) clears the flag and
                    // starts a new round at once.
                    if (!string.IsNullOrEmpty(server))
                    {
                        await SecureStorage.SetAsync("tempserver", server);

                        Task.Run(() => { return LoginAsync(server); });
                    }
                    else
                    {
                        _isDiscoveryBusy = false;

                        ServerDiscoveryAsync();
                    }
                });
            });
        }
        
        /// <summary>
        /// Reuses a stored token when it belongs to the same server, otherwise requests a new one,
        /// then checks the login and moves on to the lock page. Failures end in OnError, and
        /// IsLoading is cleared on every path.
        /// </summary>
        public async Task LoginAsync(string server)
        {

            IsError = false;

            var token = string.Empty;
            var secret = string.Empty;
            var tempServer = string.Empty;

            Token unitytoken = null;

            ActiveRow = 1;

            try
            {
                // If secure storage throws, an error is shown without retry, and the empty
                // defaults make the code below request a new token.
                try
                {
                    tempServer = await SecureStorage.GetAsync("server");
                    token = await SecureStorage.GetAsync("token");
                    secret = await SecureStorage.GetAsync("secret");
                }
                catch (Exception)
                {
                    OnError("Device doesn't support secure storage on device.", false);
                }

                BackLog.AddBackLogInfo($"LOGIN Discovered server: '{server}' Old server: '{tempServer}'");

                // The stored token is reused only when token and secret are both present and were
                // saved for this exact server. Token text that is not a GUID makes new Guid throw
                // into the generic error path.
                if (!string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(secret) && tempServer == server)
                {
                    BackLog.AddBackLogInfo("LOGIN has old token, trying to use it");

                    unitytoken = new Token(server, string.Empty, new Guid(token), secret, string.Empty, "WallPanelG2");
                }
                else 
                {
                    BackLog.AddBackLogInfo("LOGIN NO old token, trying to get a new one");

                    // The device id is sent without colons. The new token is stored with its
                    // server, so a later round with the same server can reuse it.
                    using (var webClient = new Veltelio.WebClient(server, new Veltelio.UnityWebService.Client.VeltelioHttpClient(false, null, null, new HttpClient(), null)))
                    {
                        unitytoken = await webClient.AppTokensClient.GetDeviceModuleToken(server, DeviceId?.Replace(":", string.Empty), Utils.AppVersion(), DependencyService.Get<IDeviceDetails>().DeviceId(), DeviceInfo.VersionString, Device.RuntimePlatform, "WallPanelG2", DeviceInfo.Model);
                    }
                    
                    await DbHelper.RefreshTokenStorage(unitytoken.Id.ToString(), unitytoken.Secret, server);
                }

                if (unitytoken != null)
                {
                    ActiveRow = 2;

                    // The previous client is unsubscribed before it is replaced.
                    App.Client?.Unsubscribe();
                    App.Client = new JalreNorClient(unitytoken);

                    JalreNorClient.IsProjectModified = false;

                    // Holding a token is not enough: a false result leads to a retrying "Project
                    // is not specified" error.
                    var isGoodtoGo = await App.Client.CheckUserLoggedInAsync(new Login(unitytoken));

                    if (isGoodtoGo)
                    {
                        // On success DisposeCancellationToken runs first, then the device id and
                        // IP are saved and the lock page opens on the UI thread. Only after that
                        // is the busy flag cleared.
                        DisposeCancellationToken();

                        await AppData.Global.SetAsync(DeviceId, IPAddress);

                        await Device.InvokeOnMainThreadAsync(() =>
                        {
                            App.NavigateToLockPage();
                        });

                        _isDiscoveryBusy = false;
                    }
                    else
                    {
                        OnError("Project is not specified", true);
                    }
                }
                else
                {

                    OnError("Token is null", true);
                }
            }
            catch (Exception e)
            {
                // The full exception text is kept for ViewErrorCommand.
                ErrorState = e.ToString();

                var message = AppResources.ErrorOccured;

                if (e is Veltelio.UnityWebService.Client.ApiException exception)
                {
                    // A 401 clears the stored token, secret and server. If no token was obtained,
                    // the user gets instructions and a retrying error. If a reused token was
                    // rejected, the code falls through to the generic retrying error, and the next
                    // round requests a new token because storage is now empty.
                    if (exception.StatusCode == 401)
                    {
                        await DbHelper.RefreshTokenStorage(string.Empty, string.Empty, string.Empty);

                        if (unitytoken == null)
                        {
                            Instructions = AppResources.PanelNeverReceivedTokenText;
                            OnError(AppResources.PanelNeverReceivedToken, true);
                            return;
                        }
                    }
                    else if (exception.StatusCode == 400)
                    {
                        // For a 400 the server's response text becomes the shown message; one
                        // specific text shows the already-has-token instructions instead.
                        message = exception.Response;

                        if (message.Contains("Client device already has a token"))
                        {
                            Instructions = AppResources.PanelReceivedTokenLoginFailedText;
                            OnError(AppResources.PanelReceivedTokenLoginFailed, true);
                            return;
                        }
                    }
                }

                OnError(message, true);
            }
            finally
            {
                IsLoading = false;
            }
        }

        /// <summary>
        /// Moves the view to the error row and shows the message. With isRetry the delay doubles
        /// before the wait (0.5 becomes 1 minute, then 2, then 4 on later errors), and a new round
        /// starts afterwards. Without isRetry nothing is rescheduled.
        /// </summary>
        private void OnError(string message, bool isRetry = true)
        {
            ActiveRow = 3;
            CurrentState = message;
            IsError = true;

            if (isRetry)
            {
                RetryMinutes *= 2;

                Task.Run(async () =>
                {
                    try
                    {
                        // Cancelling the shared token during the wait makes the delay throw, so no
                        // new round starts.
                        await Task.Delay(TimeSpan.FromMinutes(RetryMinutes), CancellationTokenSource.Token);

                        _isDiscoveryBusy = false;
                        ServerDiscoveryAsync();
                    }
                    catch (Exception)
                    {
                        BackLog.AddBackLogDebug("OnError Cancelled");
                    }
                });
            }
        }

        /// <summary>
        /// Each read creates a new Command; ErrorState holds the last exception text from
        /// LoginAsync.
        /// </summary>
        public ICommand ViewErrorCommand => new Command(() =>
        {
            DisplayMessage(AppResources.LoginFail, ErrorState);
        });

        public ICommand ViewDeviceIdCommand => new Command(() =>
        {
            IsDeviceIdVisible = !IsDeviceIdVisible;
        });

        /// <summary>
        /// Manual restart, ignored while loading. Otherwise it resets the backoff, clears the busy
        /// flag and starts a new round even if one was in progress.
        /// </summary>
        public ICommand ViewSetupPageCommand => new Command(() =>
        {
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;
            RetryMinutes = 0.5;

            DisposeCancellationToken();

            BackLog.AddBackLogDebug("NavigateToSetupPage");

            _isDiscoveryBusy = false;
            ServerDiscoveryAsync();
            IsLoading = false;
        });

        /// <summary>
        /// Takes the first reply line starting with "http=" and drops carriage returns and the
        /// prefix, e.g. "http=srv1" gives "srv1". A reply without such a line adds nothing.
        /// </summary>
        private void TcpControllerClient_ServerDiscovered(object sender, ControllerClient.LoginResponseEventArgs e)
        {
            BackLog.AddBackLogDebug($"ServerDiscovered {e.ControllerMessage.Value}");

            var answer = e.ControllerMessage.Value.Split(new[] { Environment.NewLine }, System.StringSplitOptions.None).FirstOrDefault(s => s.StartsWith("http="))?.Replace("\r", string.Empty)?.Replace("http=", string.Empty);

            BackLog.AddBackLogDebug($"ServerDiscovered {answer};");

            // The unlocked Contains skips the lock for known entries. It is repeated under the
            // lock because replies from several controllers may arrive concurrently.
            if (!string.IsNullOrEmpty(answer) && !_webServersList.Contains(answer))
            {
                lock (SetupSyncRoot)
                {
                    if (!_webServersList.Contains(answer))
                    {
                        _webServersList.Add(answer);

                    }
                }
            }
        }

        private void TcpControllerClient_ConnectionStateChanged(object sender, ControllerClient.ControllerClientConnectionState from, ControllerClient.ControllerClientConnectionState to, Exception e)
        {
            // Once a controller connection is up, "d_conf" is written to it; other state changes
            // are ignored.
            if (to == ControllerClient.ControllerClientConnectionState.Connected)
            {
                var controllerClient = sender as ControllerClient;
                BackLog.AddBackLogDebug($"Client {controllerClient?.Host} connected, sending d_conf");
                controllerClient?.WriteMessage("d_conf");
            }
        }

        /// <summary>
        /// IConnectionStateRepository members: logging is always allowed and each message goes to
        /// BackLog as info with bitKind ignored, while ClearRepo and UploadMessages do nothing.
        /// </summary>
        public bool IsLogAllowed()
        {
            return true;
        }

        public void ClearRepo()
        {
        }

        public void AddMessage(string message, DebugOptions bitKind)
        {
            BackLog.AddBackLogInfo(message);
        }

        public void UploadMessages()
        {
        }

        /// <summary>
        /// Creates a client for one controller on port 10023 with Windows-1252 text encoding and
        /// attaches both handlers. An existing entry for the same address is replaced.
        /// </summary>
        private void InitControllerClient(string controller)
        {
            BackLog.AddBackLogDebug($"Creating ControllerClient to {controller}");

            var controllerClient = new ControllerClient(controller, new[] { 10023 }, Encoding.GetEncoding(1252), false, new BackLog());

            controllerClient.ConnectionStateChanged += TcpControllerClient_ConnectionStateChanged;
            controllerClient.ServerDiscovered += TcpControllerClient_ServerDiscovered;

            _controllerClientDictionary[controller] = controllerClient;
        }

        /// <summary>
        /// Handlers are removed before disconnecting, so events raised while closing no longer
        /// reach this view model. Exceptions are swallowed, so cleanup of the remaining clients
        /// continues.
        /// </summary>
        private void ResetControllerClient(ControllerClient controllerClient)
        {
            try
            {
                if (controllerClient != null)
                {
                    controllerClient.ConnectionStateChanged -= TcpControllerClient_ConnectionStateChanged;
                    controllerClient.ServerDiscovered -= TcpControllerClient_ServerDiscovered;

                    controllerClient.Disconnect();
                    controllerClient.Dispose();
                    controllerClient = null;
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Highlights the current step: ActiveRow 0 is discovery, 1 token, 2 login check and 3
        /// error. The active row is opaque and the others are at 0.3.
        /// </summary>
        public double FirstRowOpacity
        {
            get { return ActiveRow == 0 ? 1d : 0.3; }
        }

        public double SecondRowOpacity
        {
            get { return ActiveRow == 1 ? 1d : 0.3; }
        }

        public double ThirdRowOpacity
        {
            get { return ActiveRow == 2 ? 1d : 0.3; }
        }

        public double FourthRowOpacity
        {
            get { return ActiveRow == 3 ? 1d : 0.3; }
        }

        public double RetryMinutes
        {
            get { return _retryMinutes; }
            set
            {
                if (_retryMinutes == value)
                {
                    return;
                }

                _retryMinutes = value;
                // IsRetryTooLong also depends on the delay, so it is raised here too.
                OnPropertyChanged(nameof(IsRetryTooLong));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True only on the error row once the delay reaches 2 minutes. That happens from the
        /// second retrying error since the last reset (0.5 to 1, then 2).
        /// </summary>
        public bool IsRetryTooLong
        {
            get
            {
                return RetryMinutes >= 2 && ActiveRow == 3;
            }
        }
        
        public bool IsPanelNeverHadToken
        {
            get { return _isPanelNeverHadToken; }
            set
            {
                if (_isPanelNeverHadToken == value)
                {
                    return;
                }

                _isPanelNeverHadToken = value;
                OnPropertyChanged();
            }
        }

        public string Instructions
        {
            get { return _instructions; }
            set
            {
                if (string.Equals(_instructions, value))
                {
                    return;
                }

                _instructions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises every value derived from the step, so the four opacities and IsRetryTooLong
        /// update together.
        /// </summary>
        public int ActiveRow
        {
            get { return _activeRow; }
            set
            {
                if (_activeRow == value)
                {
                    return;
                }

                _activeRow = value;

                OnPropertyChanged(nameof(FirstRowOpacity));
                OnPropertyChanged(nameof(SecondRowOpacity));
                OnPropertyChanged(nameof(ThirdRowOpacity));
                OnPropertyChanged(nameof(FourthRowOpacity));
                OnPropertyChanged(nameof(IsRetryTooLong));

                OnPropertyChanged();
            }
        }
    }
}
