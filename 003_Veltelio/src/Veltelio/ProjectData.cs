/*
 * Holds the app's shared project state behind a lazily created singleton and refreshes it through
 * RehashAsync. RehashAsync fetches the token's projects for SiteId, picks one through
 * SelectProject, loads its details when it has no controller objects, and raises rehash events
 * around the work. A static WebClient is shared by all instances and rebuilt whenever the token's
 * host changes, with static access going through one lock. Rehashes run one at a time and may
 * first wait for a new profile, a wait that NewProfileAsync ends early. It also builds the battery
 * and non-battery device lists for a status report, merging devices that share a serial number.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;
using Veltelio.UnityWebService.Client;
using System.Reflection;
using System.Threading;
using Polly;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Globalization;

namespace Veltelio
{
    public class ProjectData
    {
        #region Static members
        /// <summary>
        /// Used only by MakeDateTimeFormat, so formatted times do not follow the device's current
        /// culture.
        /// </summary>
        private CultureInfo _culture = CultureInfo.CreateSpecificCulture("en-US");
        /// <summary>
        /// Taken by the Global accessors and the WebClient getter, so the singleton and the shared
        /// client are created and swapped under one lock.
        /// </summary>
        static Object DataLock = new Object();

        /// <summary>
        /// The first read creates a default instance. The setter can install another instance,
        /// including a derived one that overrides the virtual hooks below.
        /// </summary>
        public static ProjectData Global
        {
            get
            {
                lock (DataLock)
                {
                    if (_data == null)
                        _data = new ProjectData();

                    return _data;
                }
            }
            set
            {
                lock (DataLock)
                {
                    _data = value;
                }
            }
        }
        #endregion

        #region Properties
        public Token Token { get; set; }
        public Project Project { get; internal set; }

        public Func<ProjectModifiedEventArgs, Task<Project>> ReloadProjectOutsideFunc { get; set; }

        public bool DontReloadProjectOnRehash { get; set; } = false;
        public bool HasToWaitForNewProfile { get; set; } = false;

        // DateTime where project was modified.
        public DateTime ProjectModifiedTimestamp
        {
            // Falls back to the loaded project's timestamp until a value is set explicitly.
            // Reading it with no explicit value and a null Project throws.
            get => _projectModifiedTimestamp ?? Project.ProjectModifiedTimestamp;
            set => _projectModifiedTimestamp = value;
        }
        public string SiteId { get; set; } = "self";

        public Guid? ProjectZoneId { get; set; }

        private static IConnectionStateRepository _logger;
        public static IConnectionStateRepository Logger
        {
            get => _logger;
            set => _logger = value;
        }

        /// <summary>
        /// Built from Global's token host, not this instance's, and reused while that host stays
        /// the same. With no token, whatever client already exists is returned, possibly null.
        /// </summary>
        public static WebClient WebClient
        {
            get
            {
                lock (DataLock)
                {
                    if (Global.Token != null)
                    {
                        if (_webClient == null || _webClient.IsHostChanged(Global.Token.Hostname))
                        {
                            // The old client's pending requests are cancelled and it is disposed
                            // before a client for the new host replaces it.
                            WebClientDispose();
                            _webClient = new WebClient(Global.Token.Hostname, logger: Logger);
                        }
                    }
                    return _webClient;
                }
            }
        }
        #endregion

        #region Public static methods
        /// <summary>
        /// Clearing the field makes the next WebClient read build a fresh client. This method takes
        /// no lock itself, and the getter calls it while already holding DataLock.
        /// </summary>
        public static void WebClientDispose()
        {
            if (_webClient != null)
            {
                _webClient.CancelRequests();
                _webClient.Dispose();
                _webClient = null;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// The default picks the project whose Id matches the current Project. It reads Project.Id
        /// for each candidate, so a null Project with a non-empty list throws, and RehashAsync
        /// reports that as a failed rehash.
        /// </summary>
        protected virtual Project SelectProject(List<Project> projects)
        {
            return projects.FirstOrDefault(p => p.Id == Project.Id);
        }

        /// <summary>
        /// Uses the static field directly rather than the WebClient getter, so it does nothing
        /// until that getter has created a client.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateDeviceStatuses()
        {
            if (Project != null && _webClient != null)
            {
                await _webClient.GetDevicesAsync(Token, Project);
            }
        }

        /// <summary>
        /// Hook for derived classes. It runs after the new Project is assigned and while the rehash
        /// semaphore is still held.
        /// </summary>
        protected virtual async Task ProjectSpecificRehash()
        {
            await Task.Yield();
        }

        /// <summary>
        /// After the optional delay (3 gives 3000 ms), cancels any pending WaitForNewProfile so a
        /// rehash blocked on it continues.
        /// </summary>
        public async Task NewProfileAsync(ControllerMessage message, int secsToAwait = 0)
        {
            if (secsToAwait > 0)
            {
                await Task.Delay(secsToAwait * 1000);
            }
            _newProfileCancellationToken?.Cancel();
        }
        #endregion

        #region Event support
        public event ProjectModifiedEventHandler ProjectModified;
        public event ProjectModifiedEventHandler Rehashing;
        public event ProjectModifiedEventHandler RehashingCompleted;
        public event ProjectModifiedEventHandler FirstRehashingCompleted;
        public event EventHandler ClientDeviceConfigModified;
        public event ZoneModifiedEventHandler ClientDeviceZoneModified;
        public event SubscriptionExpiredEventHandler SubscriptionExpired;
        public event RehashingFailedEventHandler RehashingFailed;

        public async Task RehashAsync(ProjectModifiedEventArgs e)
        {
            if (Token == null)
            {
                Logger?.AddMessage($"RehashAsync: Token is null", DebugOptions.App);
                return;
            }
            // The wait happens before the semaphore is taken, and the flag is cleared only after
            // the wait ends.
            if (HasToWaitForNewProfile)
            {
                await WaitForNewProfile();
                HasToWaitForNewProfile = false;
            }
            // Only one rehash runs at a time. The finally block releases the semaphore on every
            // path after this point.
            await _rehashSync.WaitAsync();
            try
            {

                var timer = new Stopwatch();
                timer.Start();

                // Raised inside the semaphore before any loading. With DontReloadProjectOnRehash
                // set, only Rehashing and RehashingCompleted fire and Project stays unchanged.
                OnRehashing(e);
                Logger?.AddMessage($"OnRehashing", DebugOptions.App);
                if (!DontReloadProjectOnRehash)
                {

                    Project project;
                    try
                    {
                        // Any failure from here to the details fetch is logged and reported as
                        // RehashingFailed, including when no project matches. The finally block
                        // then still raises RehashingCompleted, so listeners see Failed followed
                        // by Completed.
                        var projects = await Token.GetProjectsAsync(siteId: SiteId);

                        project = SelectProject(projects);
                        if (project == null)
                        {
                            Logger?.AddMessage($"RehashAsync: Default Project is null", DebugOptions.App);
                            throw new Exception("Project not found");
                        }

                        // A separate client is made here instead of using the shared static
                        // WebClient.
                        var webClient = new WebClient(Token.Hostname, logger: Logger);

                        // Details are requested only for a project whose controller objects are
                        // empty, and the call's return value is not kept.
                        if (project.ControllerObjects.Count == 0)
                        {
                            await webClient.GetProjectDetailsAsync(Token, project);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger?.AddMessage($"OnRehashingFailed: " + ex.Message, DebugOptions.App);
                        OnRehashingFailed(e, ex);
                        return;
                    }

                    // Project changes only after a successful fetch, so a failed rehash leaves the
                    // previous project in place.
                    this.Project = project;

                    await ProjectSpecificRehash();

                    Logger?.AddMessage($"OnRehashingCompleted", DebugOptions.App);
                    timer.Stop();
                    // Duration is in milliseconds. It is measured from before the Rehashing event
                    // through ProjectSpecificRehash.
                    Telemetry.Write(new Telemetry
                    {
                        TelemetryType = TelemetryType.Event,
                        Title = "RehashingProject",
                        ComponentName = Token.ClientType,
                        ApplicationVersion = GetType().GetTypeInfo().Assembly.GetName().Version.ToString(),
                        SeverityLevel = TraceSeverityLevel.Information,
                        Metrics = new Dictionary<string, double>
                        {
                            { "Duration", timer.ElapsedMilliseconds }
                        },
                        Properties = new Dictionary<string, string>
                        {
                            { "Project name", Project.Name },
                            { "Project Id", Project.Id.ToString() },
                            { "Operation Id", e.OperationId }
                        }
                    });
                }
            }
            finally
            {
                // Runs on every path inside the try, including failure and the no-reload case. The
                // first call on this instance also raises FirstRehashingCompleted.
                OnRehashingCompleted(e);
                _rehashSync.Release();
            }
        }

        /// <summary>
        /// Waits up to 300000 ms, five minutes, unless cancelled.
        /// </summary>
        private async Task WaitForNewProfile()
        {
            // Cancelling the previous source ends any earlier waiter at once, so only the latest
            // caller keeps sleeping.
            _newProfileCancellationToken?.Cancel();
            _newProfileCancellationToken = new CancellationTokenSource();
            try
            {
                // Cancellation makes the delay throw, and the catch below turns that into an early
                // return.
                await Task.Delay(300000, _newProfileCancellationToken.Token);
            }
            catch (Exception)
            {
                // Waiting ends early when a new profile arrives
            }
        }

        /// <summary>
        /// Returns -1 when there is no controller and 0 when the expiry is null. Otherwise the
        /// whole days left are truncated and clamped at zero: 2.7 days gives 2, and -1.5 gives -1
        /// and then 0.
        /// </summary>
        public int GetDaysToExpiryForSelectedProject()
        {
            if (Project?.Controller != null)
                return Math.Max(0, (int?)(Project.Controller.LicenseExpireTimeLocal - DateTime.Now)?.TotalDays ?? 0);
            else
                return -1;
        }

        protected virtual void OnRehashing(ProjectModifiedEventArgs e)
        {
            Rehashing?.Invoke(this, e);
        }

        /// <summary>
        /// The first-rehash flag belongs to the instance, so an instance assigned to Global later
        /// gets its own first notification.
        /// </summary>
        protected virtual void OnRehashingCompleted(ProjectModifiedEventArgs e)
        {
            if (!_hasRehashedBefore)
            {
                _hasRehashedBefore = true;
                FirstRehashingCompleted?.Invoke(this, e);
            }

            RehashingCompleted?.Invoke(this, e);
        }

        protected virtual void OnRehashingFailed(ProjectModifiedEventArgs e, Exception exception)
        {
            RehashingFailed?.Invoke(this, new RehashingFailedEventArgs(e, exception));
        }

        public void SignalProjectModified(ProjectModifiedEventArgs e)
        {
            // These Signal methods raise their events with a null sender, while the rehash events
            // pass this instance.
            ProjectModified?.Invoke(null, e);
        }

        public void SignalSubscriptionExpired(SubscriptionExpiredEventArgs e)
        {
            SubscriptionExpired?.Invoke(null, e);
        }

        /// <summary>
        /// Token and Project are read null-conditionally, so this works before any project has
        /// loaded.
        /// </summary>
        public void SignalClientDeviceConfigModified(string operationId)
        {
            ClientDeviceConfigModified?.Invoke(null, EventArgs.Empty);
            Telemetry.Write(new Telemetry
            {
                TelemetryType = TelemetryType.Event,
                Title = "ClientDeviceConfigModified",
                ComponentName = Token?.ClientType,
                ApplicationVersion = GetType().GetTypeInfo().Assembly.GetName().Version.ToString(),
                SeverityLevel = TraceSeverityLevel.Information,
                Properties = new Dictionary<string, string>
                {
                    { "Project name", Project?.Name },
                    { "Project Id", Project?.Id.ToString() },
                    { "Operation Id", operationId }
                }
            });
        }

        /// <summary>
        /// Unlike the config variant, this reads Token.ClientType directly and needs a non-null
        /// Token.
        /// </summary>
        public void SignalClientDeviceZoneModified(ZoneModifiedEventArgs e)
        {
            ClientDeviceZoneModified?.Invoke(null, e);
            Telemetry.Write(new Telemetry
            {
                TelemetryType = TelemetryType.Event,
                Title = "DeviceZoneModified",
                ComponentName = Token.ClientType,
                ApplicationVersion = GetType().GetTypeInfo().Assembly.GetName().Version.ToString(),
                SeverityLevel = TraceSeverityLevel.Information,
                Properties = new Dictionary<string, string>
                {
                    { "Zone Id", e.ZoneId.ToString() },
                    { "ModifiedtimeUtc", e.TimeStamp.ToString() },
                    { "ZoneChangeType", e.ZoneChangeType.ToString() },
                    { "Operation Id", e.OperationId }
                }
            });
        }
        #endregion

        #region Logic
        public Dictionary<string, List<DeviceItem>> GetDevicesForStatusReport()
        {
            // Fixed once so every MakeDateTimeFormat call in this report compares against the same
            // UTC moment.
            DateNow = DateTime.UtcNow;

            var resultList = new Dictionary<string, List<DeviceItem>>();
            // Reads Global.Project, not this instance's. Only visible zones are kept, sorted by
            // DisplaySortOrder, and devices whose zone is hidden or absent are dropped at the
            // index check below.
            var zonesResult = Global.Project.Zones.Where(z => z.Value.IsVisible).OrderBy(z => z.Value.DisplaySortOrder).ToList();

            // The device list comes from the JSON stored on the project, not from a network call.
            var devicesResult = GetDevicesResponse.FromJson(Global.Project?.DevicesSerialization);
            var deviceItems = new List<DeviceItem>();

            var acceptedTech = new[] { DeviceTech.XComfort, DeviceTech.ZWave, DeviceTech.ZigBee };

            // Keeps XComfort, ZWave and ZigBee devices whose names do not start with "Gr:" in any
            // case, and leaves out XComfort twelve-channel devices.
            foreach (var device in devicesResult.Devices.Where(d => acceptedTech.Contains(d.Tech)
                                                                    && !d.Name.StartsWith("Gr:", StringComparison.OrdinalIgnoreCase)
                                                                    && !(d.Tech == DeviceTech.XComfort && d.Type == DeviceType.TwelveChannel)).ToList())
            {
                var foundZoneIndex = zonesResult.FindIndex(z => z.Key == device.ZoneId);
                if (foundZoneIndex != -1)
                {
                    var zone = zonesResult[foundZoneIndex];
                    deviceItems.Add(new DeviceItem
                    {
                        DeviceName = device.Name,
                        Serial = device.Serial,
                        Tech = device.Tech,
                        DeviceType = device.Type,
                        Zone = zone.Value,
                        ZoneName = zone.Value.Name,
                        BatteryPercent = device.BatteryPercent,
                        LastContactTimeUtcFormatted = MakeDateTimeFormat(device.LastContactTimeUtc),
                        LastContactTimeUtc = device.LastContactTimeUtc
                    });
                }
            }

            var devicesWithNoSerial = deviceItems.Where(d => string.IsNullOrEmpty(d.Serial)).ToList();

            // Entries with the same serial are grouped so that each group yields at most two
            // report items.
            var devicesGroupedBySerial = deviceItems.Where(d => !string.IsNullOrEmpty(d.Serial)).GroupBy(g => g.Serial).ToList();

            var filteredDeviceList = new List<DeviceItem>();

            foreach (var devicesGroup in devicesGroupedBySerial)
            {
                // A thermostat stands for its whole group and is renamed, and any temperature
                // sensors in that group are then not reported.
                var thermostat = devicesGroup.FirstOrDefault(g => g.DeviceType == DeviceType.Thermostat);
                if (thermostat != null)
                {
                    thermostat.IsCombined = false;
                    thermostat.DeviceName = "Room controller";
                    filteredDeviceList.Add(thermostat);
                }
                if (thermostat == null)
                {
                    // With no thermostat, a single sensor is kept as is. Several are merged into
                    // one item: names "A" and "B" in zones "Kitchen" and "Hall" become "A | B" and
                    // "Kitchen | Hall", with the first sensor's contact time and battery. The
                    // merged item has no Zone set.
                    var tempSensors = devicesGroup.Where(g => g.DeviceType == DeviceType.TempSensor).ToList();
                    var firstSensor = tempSensors.FirstOrDefault();

                    if (tempSensors.Count == 1)
                    {
                        filteredDeviceList.Add(firstSensor);
                    }
                    else if (tempSensors.Count > 1)
                    {
                        filteredDeviceList.Add(new DeviceItem
                        {
                            IsCombined = true,
                            DeviceType = firstSensor.DeviceType,
                            Serial = firstSensor.Serial,
                            Tech = firstSensor.Tech,
                            DeviceName = string.Join(" | ", tempSensors.Select(d => d.DeviceName)),
                            ZoneName = string.Join(" | ", tempSensors.Select(d => d.ZoneName)),
                            LastContactTimeUtc = firstSensor.LastContactTimeUtc,
                            LastContactTimeUtcFormatted = MakeDateTimeFormat(firstSensor.LastContactTimeUtc),
                            BatteryPercent = firstSensor.BatteryPercent
                        });
                    }
                }

                // Select the first device that is not a switch, temperature sensor or thermostat
                var aRandomDevice = devicesGroup.FirstOrDefault(g => g.DeviceType != DeviceType.Switch
                                                                     && g.DeviceType != DeviceType.TempSensor
                                                                     && g.DeviceType != DeviceType.Thermostat);
                // A group can add this one item as well, so switches in serial groups are never
                // reported.
                if (aRandomDevice != null)
                    filteredDeviceList.Add(aRandomDevice);
            }

            // Devices without a serial are added without merging, switches included.
            filteredDeviceList.AddRange(devicesWithNoSerial);

            // Items with a battery reading come first, lowest percentage first, and the battery
            // list keeps this order.
            filteredDeviceList = filteredDeviceList.OrderByDescending(d => d.BatteryPercent.HasValue).ThenBy(d => d.BatteryPercent).ToList();

            // Both lists require a last-contact time, so items without one appear in neither.
            resultList.Add("battery", filteredDeviceList.Where(d => d.BatteryPercent.HasValue && d.LastContactTimeUtc.HasValue).ToList());
            // Items with no battery reading are sorted with the most recent contact first.
            resultList.Add("power", filteredDeviceList.Where(d => !d.BatteryPercent.HasValue && d.LastContactTimeUtc.HasValue).OrderByDescending(d => d.LastContactTimeUtc).ToList());
            return resultList;
        }

        public string MakeDateTimeFormat(DateTime? datetime)
        {
            // A missing value gives an empty string rather than null.
            if (!datetime.HasValue)
                return string.Empty;

            // Only year and day of year are compared with DateNow. A time from the same day shows
            // "HH:mm", one from the same year shows "HH:mm dd.MM", and anything older shows the
            // full year.
            var format = "HH:mm dd.MM.yyyy";
            if (datetime.Value.Year == DateNow.Year)
            {
                format = datetime.Value.DayOfYear == DateNow.DayOfYear ? "HH:mm" : "HH:mm dd.MM";
            }

            return datetime?.ToString(format, _culture.DateTimeFormat);
        }
        #endregion

        #region Data
        private static ProjectData _data = null;
        /// <summary>
        /// Replaced by each WaitForNewProfile call and cancelled by NewProfileAsync.
        /// </summary>
        private CancellationTokenSource _newProfileCancellationToken;
        /// <summary>
        /// Set only by GetDevicesForStatusReport. MakeDateTimeFormat called before that compares
        /// against the default DateTime.
        /// </summary>
        DateTime DateNow;

        /// <summary>
        /// Static, so every ProjectData instance shares this client. Accessed through the WebClient
        /// getter and cleared by WebClientDispose.
        /// </summary>
        static WebClient _webClient;
        private DateTime? _projectModifiedTimestamp;
        private bool _hasRehashedBefore = false;
        /// <summary>
        /// Has a single slot, which keeps RehashAsync calls on this instance strictly sequential.
        /// </summary>
        private readonly SemaphoreSlim _rehashSync = new SemaphoreSlim(1);
        #endregion
    }
}
