using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltelio;
using Veltelio.Commands;
using Veltelio.UnityWebService.Client;
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// The panel's links to its controller: the local controller and the traffic server, joined in
    /// one multiplexing client that a connection monitor watches. It subscribes the zone's
    /// controller objects from the loaded project, and those the screens add, and asks their state
    /// again whenever a link comes up, since what is sent before a link is connected is dropped.
    /// The commands the controller sends the panel go to the app's command invoker.
    /// </summary>
    public class ControllerClientManager : IConnectionStateDelegate
    {
        private readonly HashSet<ControllerObject> _subscribedObjects = new HashSet<ControllerObject>();
        private readonly ConnectionStateMonitor _connectionStateMonitor;
        private readonly ICommandInvoker _commandInvoker;
        private Task _registering = Task.CompletedTask;

        public ControllerClientManager(string hostname)
        {
            var project = ProjectData.Global.Project;
            var zoneId = AppData.Global.Login.ZoneId;
            BackLog.AddBackLogInfo($"Connecting zone {zoneId} of project {project.Name} ({hostname})");

            ZoneObjects = project.Zones.TryGetValue(zoneId, out var zone) ? zone.ControllerObjects.ToList() : new List<ControllerObject>();

            var logger = new BackLog();
            var trafficServerClient = new TrafficServerClient(project.Controller?.TrafficServerHostAddress, true, ClientType.WallPanelG2,
                ProjectData.Global.Token, zoneId, logger);
            Client = new MultiplexingControllerClient(ClientType.WallPanelG2, trafficServerClient, controllerLogger: logger);
            Client.InitializePrimaryController();
            _commandInvoker = new AppCommandInvoker(logger, Client);
            _connectionStateMonitor = new ConnectionStateMonitor(Client, this);
            _ = SubscribeAsync(ZoneObjects);

            ProjectData.Global.RehashingCompleted += OnRehashingCompleted;
        }

        public MultiplexingControllerClient Client { get; }

        public List<ControllerObject> ZoneObjects { get; }

        #region Zone objects

        public List<Alarm> Alarms => ZoneObjects.OfType<Alarm>().Where(alarm => alarm.AlarmType == AlarmType.NormalAlarmState).ToList();

        public Alarm PatientSignalAlarm => FindAlarm(AlarmType.PatientSignalAlarmState);

        public Alarm PresentFunction => FindAlarm(AlarmType.PatientSignalAlarmPresent);

        public Alarm NormalFunction => FindAlarm(AlarmType.PatientSignalAlarmNormal);

        public Alarm EmergencyFunction => FindAlarm(AlarmType.PatientSignalAlarmEmergency);

        public Alarm AssistanceFunction => FindAlarm(AlarmType.PatientSignalAlarmAssistance);

        public RoomState RoomState => ZoneObjects.OfType<RoomState>().FirstOrDefault();

        public RoomLightModus RoomLight => ZoneObjects.OfType<RoomLightModus>().FirstOrDefault();

        public Blinds Blind => ZoneObjects.OfType<Blinds>().FirstOrDefault();

        public AirFlowModus AirFlowModus => ZoneObjects.OfType<AirFlowModus>().FirstOrDefault();

        public Thermostat Thermostat => ZoneObjects.OfType<Thermostat>().FirstOrDefault();

        public ThermostatModusSettings ThermostatModusSettings => ZoneObjects.OfType<ThermostatModusSettings>().FirstOrDefault();

        public IEnumerable<Dimmer> Dimmers => ZoneObjects.OfType<Dimmer>();

        public IEnumerable<OnOffSwitch> OnOffSwitchs => ZoneObjects.OfType<OnOffSwitch>();

        public DefaultSetting DefaultSetting => ZoneObjects.OfType<DefaultSetting>().FirstOrDefault();

        private Alarm FindAlarm(AlarmType alarmType)
        {
            return ZoneObjects.OfType<Alarm>().FirstOrDefault(alarm => alarm.AlarmType == alarmType);
        }

        #endregion

        /// <summary>
        /// Subscribes the objects now and after every reconnect; null entries are skipped.
        /// </summary>
        public Task SubscribeAsync(IEnumerable<ControllerObject> objects)
        {
            var added = objects.Where(controllerObject => controllerObject != null).ToList();
            lock (_subscribedObjects)
            {
                _subscribedObjects.UnionWith(added);
                return Register(() => Client.RegisterAndSubscribeToObjectsAsync(added));
            }
        }

        /// <summary>
        /// Runs the registrations one after another on the thread pool, since the client's sets of
        /// objects take one writer at a time. Called under the lock of the subscribed objects.
        /// </summary>
        private Task Register(Func<Task> registration)
        {
            return _registering = _registering.ContinueWith(_ => registration(), TaskScheduler.Default).Unwrap();
        }

        public void Unsubscribe()
        {
            ProjectData.Global.RehashingCompleted -= OnRehashingCompleted;
            _connectionStateMonitor.Unsubscribe();
            Client.UnsubscribeAll();
            Client.Disconnect();
        }

        /// <summary>
        /// The project or the panel's configuration changed: the app starts again from the splash
        /// page, keeping the saved login. The clean-up runs on the main thread, so it cannot run in
        /// the middle of a page's start.
        /// </summary>
        public void RehashingCompleted()
        {
            Device.BeginInvokeOnMainThread(() => _ = App.CleanAppVars(false, true));
        }

        private void OnRehashingCompleted(object sender, ProjectModifiedEventArgs e)
        {
            // The next login check reports the rehashed project.
            JalreNorClient.IsProjectModified = true;
            RehashingCompleted();
        }

        #region IConnectionStateDelegate

        public void OnConnected()
        {
            lock (_subscribedObjects)
            {
                var objects = _subscribedObjects.ToList();
                // Each object's state is asked again without emptying the client's sets, which the
                // other link may be reading.
                _ = Register(async () =>
                {
                    foreach (var controllerObject in objects)
                    {
                        await Client.RegisterAndSubscribeToObjectAsync(controllerObject);
                    }
                });
            }
        }

        public void OnInvalidToken()
        {
            _ = App.NavidateToLogin(true);
        }

        public void OnClientStateChanged()
        {
            BackLog.AddBackLogDebug("Controller links: " + Client.ConnectionLastState);
        }

        public void OnAppCommands(ControllerClient.AppCommandsEventArgs e)
        {
            BackLog.AddBackLogDebug("App command: " + e.ControllerMessage?.Value);
        }

        public void OnSendlog(ControllerClient.SendlogEventArgs e)
        {
            BackLog.AddBackLogDebug("Send log: " + e.ControllerMessage?.Value);
        }

        public Task OnCommandReceived(ControllerClient.CommandEventArgs e)
        {
            BackLog.AddBackLogDebug("Command: " + e.CommandType);
            switch (e.CommandType)
            {
                case CommandType.UpdateProject:
                    _commandInvoker.OnUpdateProject();
                    break;
                case CommandType.UpdatePanelInfo:
                    _commandInvoker.OnUpdatePanelInfo();
                    break;
                case CommandType.UpdateZoneInfo:
                    _commandInvoker.OnUpdateZoneInfo();
                    break;
                case CommandType.QuitApp:
                    _commandInvoker.OnQuitApp();
                    break;
                case CommandType.SendFatalLog:
                    _commandInvoker.OnSendFatalLog(e.Id, BackLog.BackLogList.ToArray());
                    break;
                case CommandType.DebugLog:
                    _commandInvoker.OnDebugLog(e.Parameter == "1");
                    break;
                case CommandType.ShowMessage:
                    _commandInvoker.OnShowMessage(e.Parameter);
                    break;
                case CommandType.LogState:
                    _commandInvoker.OnLogState(e.Id, BackLog.BackLogList.ToArray());
                    break;
                case CommandType.WriteLogLine:
                    _commandInvoker.OnWriteLogLine(e.Parameter);
                    break;
                case CommandType.GetStatus:
                    _commandInvoker.OnGetStatus(e.Parameter);
                    break;
                case CommandType.UpdateSoftware:
                    _commandInvoker.OnUpdateSoftware(e.Parameter);
                    break;
            }
            return Task.CompletedTask;
        }

        #endregion
    }
}
