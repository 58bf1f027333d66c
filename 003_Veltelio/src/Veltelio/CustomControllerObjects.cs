/*
 * Defines controller objects for heat pumps, lights, custom macro tiles and a radio tuner, plus
 * small configuration holders. Each device holds ControllerAction references that get their client
 * through SetObjectRepository. Each device reads its state from the raw Values array and maps
 * numeric codes to enums, falling back to Unknown, -1 or NaN. The scene, fan, cool/heat and
 * tuner-channel commands store the target in a private _changingTo and set the Changing data-state
 * flag before awaiting the action, so ImmediateStatus reports the target at once. If the action
 * fails, both are restored and the exception is rethrown. MacroControllerObjectAction fetches its
 * image over HTTP using token credentials.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Veltelio {
    /// <summary>
    /// Top-level heat pump. Its own Values give the active scene, while the thermostat, fan,
    /// cool/heat sub-objects and the memory objects are separate controller objects assigned by the
    /// caller.
    /// </summary>
    public class HeatingPump : ControllerObject {
        public HeatingPump(Int64 id, String name = null, String friendlyName = null) : base(id, name, friendlyName) { }

        public HeatingPumpThermostat HeatingPumpThermostat { get; set; }
        public HeatingPumpFan HeatingPumpFan { get; set; }
        public HeatingPumpCoolHeat HeatingPumpCoolHeat { get; set; }
        public ThermostatScheduler ThermostatScheduler { get; set; }
        public ControllerAction ComfortAction { get; set; }
        public ControllerAction SavingAction { get; set; }
        public ControllerAction SaveSettingAction { get; set; }
        public ControllerAction OffAction { get; set; }
        public SetControllerAction SetHpTempScAction { get; set; }
        public SetControllerAction SetHpCoolHeatScAction { get; set; }
        public SetControllerAction SetHpFanScAction { get; set; }
        public ControllerObject HpTempScMemory { get; set; }
        public ControllerObject HpCoolHeatScMemory { get; set; }
        public ControllerObject HpFanScMemory { get; set; }

        /// <summary>
        /// Gives the client to each non-null action property. Sub-objects such as HeatingPumpFan
        /// are not reached here; they are left to their own SetObjectRepository.
        /// </summary>
        public override void SetObjectRepository(IObjects client) {
            if (ComfortAction != null) {
                ComfortAction.Client = client;
            }
            if (SavingAction != null) {
                SavingAction.Client = client;
            }
            if (SaveSettingAction != null) {
                SaveSettingAction.Client = client;
            }
            if (OffAction != null) {
                OffAction.Client = client;
            }
            if (SetHpTempScAction != null) {
                SetHpTempScAction.Client = client;
            }
            if (SetHpCoolHeatScAction != null) {
                SetHpCoolHeatScAction.Client = client;
            }
            if (SetHpFanScAction != null) {
                SetHpFanScAction.Client = client;
            }
        }

        /// <summary>
        /// Decodes the scene only when exactly one Double is present; any other payload shape gives
        /// Unknown.
        /// </summary>
        public HeatingPumpSceneType Status {
            get {
                if (Values?.Length == 1 && Values[0] is Double) {
                    return GetHeatingPumpSceneTypeFromRawValue((Double)Values[0]);
                }
                return HeatingPumpSceneType.Unknown;
            }
        }

        /// <summary>
        /// The cast truncates toward zero, so 1.9 maps to Saving and -0.5 maps to Comfort. Codes 2
        /// and 3 both mean Off, and every other integer gives Unknown. SaveSetting is never
        /// produced here.
        /// </summary>
        private static HeatingPumpSceneType GetHeatingPumpSceneTypeFromRawValue(Double rawValue) {
            switch ((Int32)rawValue) {
                case 0:
                    return HeatingPumpSceneType.Comfort;
                case 1:
                    return HeatingPumpSceneType.Saving;
                case 3:
                    return HeatingPumpSceneType.Off;
                case 2:
                    return HeatingPumpSceneType.Off;
                default:
                    return HeatingPumpSceneType.Unknown;
            }
        }

        /// <summary>
        /// Target scene of the latest command. It matters only while the Changing flag is set and
        /// keeps its last value afterwards.
        /// </summary>
        private HeatingPumpSceneType _changingTo;

        /// <summary>
        /// Returns the requested scene while a command is in flight, so it can be shown before the
        /// controller reports back. Without the flag it falls back to the decoded Status.
        /// </summary>
        public HeatingPumpSceneType ImmediateStatus {
            get {
                if (DataState.HasFlag(ControllerObjectDataState.Changing)) {
                    return _changingTo;
                }
                return Status;
            }
        }

        /// <summary>
        /// Sets the target and the flag before the await, so ImmediateStatus switches at once. A
        /// null ComfortAction throws inside the try, so that case is also rolled back and rethrown.
        /// On success the flag stays set; this class never clears it.
        /// </summary>
        public async Task ComfortAsync() {
            var oldChangingTo = _changingTo;
            _changingTo = HeatingPumpSceneType.Comfort;
            DataState |= ControllerObjectDataState.Changing;
            try {
                await ComfortAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Same pattern as ComfortAsync, with Saving as the target.
        /// </summary>
        public async Task SavingAsync() {
            var oldChangingTo = _changingTo;
            _changingTo = HeatingPumpSceneType.Saving;
            DataState |= ControllerObjectDataState.Changing;
            try {
                await SavingAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Same pattern, with Off as the target; Status reports Off for raw codes 2 and 3.
        /// </summary>
        public async Task OffAsync() {
            var oldChangingTo = _changingTo;
            _changingTo = HeatingPumpSceneType.Off;
            DataState |= ControllerObjectDataState.Changing;
            try {
                await OffAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Same pattern, but Status never decodes SaveSetting. While the flag is set,
        /// ImmediateStatus and Status therefore report different values.
        /// </summary>
        public async Task SaveSettingAsync() {
            var oldChangingTo = _changingTo;
            _changingTo = HeatingPumpSceneType.SaveSetting;
            DataState |= ControllerObjectDataState.Changing;
            try {
                await SaveSettingAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Any failure, including a null action, is passed on to the caller. The first argument
        /// picks the scene: Comfort 0, Saving 1, anything
        /// else -1.
        /// </summary>
        public async Task SetHpTempScActionAsync(HeatingPumpSettingsSceneType type, Double temperature) {
            try {
                await SetHpTempScAction.InvokeAsync(GetRawValueFromHeatingPumpSettingsSceneType(type), temperature).ConfigureAwait(false);
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Sends the scene code and passes fanType through unchanged. No changing state is
        /// recorded, and the catch only rethrows.
        /// </summary>
        public async Task SetHpFanScActionAsync(HeatingPumpSettingsSceneType type, Int32 fanType) {
            try {
                await SetHpFanScAction.InvokeAsync(GetRawValueFromHeatingPumpSettingsSceneType(type), fanType).ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// Works like SetHpFanScActionAsync, passing the cool/heat code through unchanged.
        /// </summary>
        public async Task SetHpCoolHeatScActionAsync(HeatingPumpSettingsSceneType type, Int32 coolHeatType) {
            try {
                await SetHpCoolHeatScAction.InvokeAsync(GetRawValueFromHeatingPumpSettingsSceneType(type), coolHeatType).ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// Supplies the first argument for all three SetHp methods.
        /// </summary>
        internal static Int32 GetRawValueFromHeatingPumpSettingsSceneType(HeatingPumpSettingsSceneType type) {
            switch (type) {
                case HeatingPumpSettingsSceneType.Comfort:
                    return 0;
                case HeatingPumpSettingsSceneType.Saving:
                    return 1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Maps Auto, Low and High to 0, 1 and 2, and anything else to -1. HeatingPumpFan has a
        /// public method with the same name whose fallback is 0 instead.
        /// </summary>
        internal static Int32 GetRawValueFromHeatingPumpFanType(HeatingPumpFanType type) {
            switch (type) {
                case HeatingPumpFanType.Auto:
                    return 0;
                case HeatingPumpFanType.Low:
                    return 1;
                case HeatingPumpFanType.High:
                    return 2;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Maps Cool to 0, Heat to 1 and anything else to -1; the method with the same name on
        /// HeatingPumpCoolHeat falls back to 0.
        /// </summary>
        internal static Int32 GetRawValueFromHeatingPumpCoolHeatType(HeatingPumpCoolHeatType type) {
            switch (type) {
                case HeatingPumpCoolHeatType.Cool:
                    return 0;
                case HeatingPumpCoolHeatType.Heat:
                    return 1;
                default:
                    return -1;
            }
        }
    }




    /// <summary>
    /// Heat pump thermostat, always built as an inside temperature sensor, with set, increment and
    /// decrement actions.
    /// </summary>
    public class HeatingPumpThermostat : TemperatureSensor {
        public HeatingPumpThermostat(Int64 id, String name = null, String friendlyName = null) : base(TemperatureSensorType.Inside, id, name, friendlyName) { }

        public SetControllerAction SetAction { get; set; }

        public ControllerAction IncAction { get; set; }

        public ControllerAction DecAction { get; set; }

        /// <summary>
        /// Stored for callers to read; SetAsync does not compare its value against MinTemperature
        /// or MaxTemperature.
        /// </summary>
        public Double MinTemperature { get; set; }

        public Double MaxTemperature { get; set; }

        /// <summary>
        /// Passes the value straight to SetAction. A null action or a failed invoke reaches the
        /// caller unchanged.
        /// </summary>
        public async Task SetAsync(Double value) {
            try {
                await SetAction.InvokeAsync(value).ConfigureAwait(false);
            } catch {
                throw;
            }
        }

        public async Task IncAsync() {
            try {
                await IncAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }

        public async Task DecAsync() {
            try {
                await DecAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }

        public override void SetObjectRepository(IObjects client) {
            if (IncAction != null) {
                IncAction.Client = client;
            }
            if (DecAction != null) {
                DecAction.Client = client;
            }
            if (SetAction != null) {
                SetAction.Client = client;
            }
        }

        /// <summary>
        /// Unlike the other readers here, accepts one or more values and uses only the first. An
        /// empty payload or a non-Double first value yields NaN.
        /// </summary>
        public override Double Temperature {
            get {
                if (Values?.Length > 0 && Values[0] is Double)
                    return (Double)Values[0];
                return Double.NaN;
            }
        }
    }




    /// <summary>
    /// Heat pump fan speed, switched by three separate actions and read back from its single raw
    /// value.
    /// </summary>
    public class HeatingPumpFan : ControllerObject {
        public HeatingPumpFan(Int64 id, String name = null, String friendlyName = null) : base(id, name, friendlyName) { }

        public ControllerAction AutoAction { get; set; }

        public ControllerAction LowAction { get; set; }

        public ControllerAction HighAction { get; set; }

        public override void SetObjectRepository(IObjects client) {
            if (AutoAction != null) {
                AutoAction.Client = client;
            }
            if (LowAction != null) {
                LowAction.Client = client;
            }
            if (HighAction != null) {
                HighAction.Client = client;
            }
        }

        public HeatingPumpFanType Status {
            get {
                if (Values?.Length == 1 && Values[0] is Double) {
                    return GetHeatingPumpFanTypeFromRawValue((Double)Values[0]);
                }
                return HeatingPumpFanType.Unknown;
            }
        }

        /// <summary>
        /// Truncates like the HeatingPump decoder: 2.7 gives High, and 3 or more gives Unknown.
        /// </summary>
        internal static HeatingPumpFanType GetHeatingPumpFanTypeFromRawValue(Double rawValue) {
            switch ((Int32)rawValue) {
                case 0:
                    return HeatingPumpFanType.Auto;
                case 1:
                    return HeatingPumpFanType.Low;
                case 2:
                    return HeatingPumpFanType.High;
                default:
                    return HeatingPumpFanType.Unknown;
            }
        }

        /// <summary>
        /// Reverses the decoder for known values; Unknown or any other value becomes 0, the Auto
        /// code.
        /// </summary>
        public static int GetRawValueFromHeatingPumpFanType(HeatingPumpFanType type) {
            switch (type) {
                case HeatingPumpFanType.Auto: return 0;
                case HeatingPumpFanType.Low: return 1;
                case HeatingPumpFanType.High: return 2;
                default: return 0;
            }
        }

        private HeatingPumpFanType _changingTo;

        public HeatingPumpFanType ImmediateStatus {
            get {
                if (DataState.HasFlag(ControllerObjectDataState.Changing)) {
                    return _changingTo;
                }
                return Status;
            }
        }

        /// <summary>
        /// Sets the target before the await so ImmediateStatus reports Auto immediately. Any throw,
        /// including one from a null AutoAction, restores the previous target and clears the flag
        /// before rethrowing.
        /// </summary>
        public async Task AutoAsync() {
            var oldChangingTo = _changingTo;
            _changingTo = HeatingPumpFanType.Auto;
            DataState |= ControllerObjectDataState.Changing;
            try {
                await AutoAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Same pattern as AutoAsync, with Low as the target.
        /// </summary>
        public async Task LowAsync() {
            var oldChangingTo = _changingTo;
            _changingTo = HeatingPumpFanType.Low;
            DataState |= ControllerObjectDataState.Changing;
            try {
                await LowAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Same pattern as AutoAsync, with High as the target.
        /// </summary>
        public async Task HighAsync() {
            var oldChangingTo = _changingTo;
            _changingTo = HeatingPumpFanType.High;
            DataState |= ControllerObjectDataState.Changing;
            try {
                await HighAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }
    }





    /// <summary>
    /// Heat pump cooling/heating switch, using the same status and pending-change pattern as
    /// HeatingPumpFan.
    /// </summary>
    public class HeatingPumpCoolHeat : ControllerObject {
        public HeatingPumpCoolHeat(Int64 id, String name = null, String friendlyName = null) : base(id, name, friendlyName) { }

        public ControllerAction CoolAction { get; set; }

        public ControllerAction HeatAction { get; set; }

        public override void SetObjectRepository(IObjects client) {
            if (CoolAction != null) {
                CoolAction.Client = client;
            }
            if (HeatAction != null) {
                HeatAction.Client = client;
            }
        }

        public HeatingPumpCoolHeatType Status {
            get {
                if (Values?.Length == 1 && Values[0] is Double) {
                    return GetHeatingPumpCoolHeatTypeFromRawValue((Double)Values[0]);
                }
                return HeatingPumpCoolHeatType.Unknown;
            }
        }

        /// <summary>
        /// After truncation, 0 gives Cool and 1 gives Heat; for example, 1.5 gives Heat and 2 gives
        /// Unknown.
        /// </summary>
        internal static HeatingPumpCoolHeatType GetHeatingPumpCoolHeatTypeFromRawValue(Double rawValue) {
            switch ((Int32)rawValue) {
                case 0:
                    return HeatingPumpCoolHeatType.Cool;
                case 1:
                    return HeatingPumpCoolHeatType.Heat;
                default:
                    return HeatingPumpCoolHeatType.Unknown;
            }
        }

        /// <summary>
        /// Unknown maps to 0, the Cool code, rather than to a separate error value.
        /// </summary>
        public static int GetRawValueFromHeatingPumpCoolHeatType(HeatingPumpCoolHeatType type) {
            switch (type) {
                case HeatingPumpCoolHeatType.Cool: return 0;
                case HeatingPumpCoolHeatType.Heat: return 1;
                default: return 0;
            }
        }

        private HeatingPumpCoolHeatType _changingTo;

        public HeatingPumpCoolHeatType ImmediateStatus {
            get {
                if (DataState.HasFlag(ControllerObjectDataState.Changing)) {
                    return _changingTo;
                }
                return Status;
            }
        }

        /// <summary>
        /// Stores Cool as the target and sets the flag before invoking; a failure rolls both back
        /// and rethrows.
        /// </summary>
        public async Task CoolAsync() {
            var oldChangingTo = _changingTo;
            _changingTo = HeatingPumpCoolHeatType.Cool;
            DataState |= ControllerObjectDataState.Changing;
            try {
                await CoolAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Same pattern as CoolAsync, with Heat as the target.
        /// </summary>
        public async Task HeatAsync() {
            var oldChangingTo = _changingTo;
            _changingTo = HeatingPumpCoolHeatType.Heat;
            DataState |= ControllerObjectDataState.Changing;
            try {
                await HeatAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }
    }

    /// <summary>
    /// Light memory object whose set action is created in its constructor instead of being assigned
    /// by a caller.
    /// </summary>
    public class LightMem : ControllerObject {

        public SetControllerAction SetMemoryAction { get; set; }

        public LightMem(Int64 id, String name = null, String friendlyName = null) : base(id, name, friendlyName) {
            // Binds the new action to this object's id and Name; the literal name string is passed
            // as written.
            SetMemoryAction = new SetControllerAction(-1, "RAA_set_light_mem", Name, id);
        }

        /// <summary>
        /// Empty override, so SetMemoryAction is not given a client here.
        /// </summary>
        public override void SetObjectRepository(IObjects client) { }

        /// <summary>
        /// With exactly one Double, 0 means Off and any other value means On. NaN also counts as
        /// On, because NaN == 0 is false. Other payloads give Unknown.
        /// </summary>
        public LightMemStatus Status {
            get {
                if (Values?.Length == 1 && Values[0] is Double) {
                    if ((Double)Values[0] == 0) {
                        return LightMemStatus.Off;
                    }
                    else {
                        return LightMemStatus.On;
                    }

                }
                return LightMemStatus.Unknown;
            }
        }

        /// <summary>
        /// Returns a new list of the values when there are exactly four. Only the first value is
        /// type-checked, so a non-Double among the other three makes the cast throw
        /// InvalidCastException. Any other count gives null.
        /// </summary>
        public System.Collections.Generic.List<Double> LightMemScenes {
            get {
                if (Values?.Length == 4 && Values[0] is Double) {
                    return new System.Collections.Generic.List<Double> { (Double)Values[0], (Double)Values[1], (Double)Values[2], (Double)Values[3] };
                }
                return null;
            }
        }

        /// <summary>
        /// No pending-change tracking for this type; it always equals Status.
        /// </summary>
        public LightMemStatus ImmediateStatus {
            get {
                return Status;
            }
        }
    }

    /// <summary>
    /// Light whose scene memory is a separate LightMem assigned by the caller.
    /// </summary>
    public class GenericLight : ControllerObject {
        public GenericLight(Int64 id, String name = null, String friendlyName = null) : base(id, name, friendlyName) { }

        public LightMem Scenes { get; set; }
    }

    /// <summary>
    /// Macro tile with on, off and set actions, each invoked directly without recording a pending
    /// state.
    /// </summary>
    public class CustomTileMacro : ControllerObject {
        public CustomTileMacro(Int64 id, String name = null, String friendlyName = null) : base(id, name, friendlyName) { }

        public ControllerAction ActionOn { get; set; }

        public ControllerAction ActionOff { get; set; }

        public SetControllerAction SetAction { get; set; }

        public override void SetObjectRepository(IObjects client) {
            if (ActionOn != null) {
                ActionOn.Client = client;
            }
            if (ActionOff != null) {
                ActionOff.Client = client;
            }
            if (SetAction != null) {
                SetAction.Client = client;
            }
        }

        /// <summary>
        /// The catch only rethrows, so every failure, including a null ActionOn, reaches the
        /// caller.
        /// </summary>
        public async Task ActionOnAsync() {
            try {
                await ActionOn.InvokeAsync().ConfigureAwait(false);
            } catch {
                throw;
            }
        }

        public async Task ActionOffAsync() {
            try {
                await ActionOff.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// Passes the value to SetAction unchanged; no range check is applied here.
        /// </summary>
        public async Task SetActionAsync(Double value) {
            try {
                await SetAction.InvokeAsync(value).ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }
    }




    /// <summary>
    /// Groups a device's SIP and telemetry settings; both are null until assigned.
    /// </summary>
    public class DeviceConfig {
        public SipDevice SipDevice { get; set; }
        public TelemetryConfig TelemetryConfig { get; set; }
    }

    public sealed class TelemetryConfig {
        public TelemetryConfig(string componentName, string instrumentationKey) {
            ComponentName = componentName;
            InstrumentationKey = instrumentationKey;
        }

        public string ComponentName { get; set; }
        public string InstrumentationKey { get; set; }
    }

    public sealed class SipDevice {
        /// <summary>
        /// Transport defaults to UDP. The port is kept as a string and is not parsed or validated
        /// here.
        /// </summary>
        public SipDevice(string deviceName, string deviceSecret, string sipServerHost, string sipServerPort, UnityWebService.Client.SipTransport transport = UnityWebService.Client.SipTransport.Udp) {
            DeviceName = deviceName;
            DeviceSecret = deviceSecret;
            SipServerHost = sipServerHost;
            SipServerPort = sipServerPort;
            Transport = transport;
        }

        public string DeviceName { get; set; }
        public string DeviceSecret { get; set; }
        public string SipServerHost { get; set; }
        public string SipServerPort { get; set; }
        public UnityWebService.Client.SipTransport Transport { get; set; }
    }





    /// <summary>
    /// Action whose base type is always ActionType.On. It also carries the image file name and zone
    /// name used for a macro tile.
    /// </summary>
    public class MacroControllerObjectAction : ControllerObjectAction {
        public MacroControllerObjectAction(Int64 id, String name, String friendlyName, String imageName, string zoneName) : base(ActionType.On, id, name, friendlyName) {
            ImageName = imageName;
            ZoneName = zoneName;
        }

        public String ImageName { get; set; }
        public string ZoneName { get; set; }


        /// <summary>
        /// Downloads this macro's image from the project's files on token.Hostname. A non-success
        /// status throws HttpResponseException carrying the response. On success the response
        /// itself is returned, so disposing it is up to the caller.
        /// </summary>
        public async Task<System.Net.Http.HttpResponseMessage> GetImageAsync(Token token, String projectId) {

            System.Net.Http.HttpClient httpclient = new System.Net.Http.HttpClient();
            try {
                // The Authorization header uses the scheme Token, with the Base64 form of the
                // UTF-8 text made of the token id, a colon and the token secret.
                httpclient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Token", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(token.Id.ToString() + ":" + token.Secret)));

                var httpResponse = await httpclient.GetAsync("https://" + token.Hostname + "/api/v1/projects/" + projectId + "/files/" + ImageName).ConfigureAwait(false);

                if (!httpResponse.IsSuccessStatusCode) {
                    throw new HttpResponseException(httpResponse);
                }

                return httpResponse;
            }
            finally {
                httpclient.Dispose();
            }
        }
    }

    /// <summary>
    /// Radio tuner. Channel presets are a list of actions indexed by position, and channel and
    /// volume are read from two separate controller objects.
    /// </summary>
    public class Tuner : ControllerObject {
        public Tuner(Int64 id, String name = null, String friendlyName = null) : base(id, name, friendlyName) {
            // Starts with an empty channel list, so SetObjectRepository can iterate before any
            // channels are added.
            TunerChannels = new System.Collections.Generic.List<ControllerAction>();
        }

        public System.Collections.Generic.List<ControllerAction> TunerChannels { get; set; }
        public SetControllerAction SetTunerVolumeAction { get; set; }
        public ControllerAction ChDecAction { get; set; }
        public ControllerAction ChIncAction { get; set; }
        public ControllerAction StartAction { get; set; }
        public ControllerAction StopAction { get; set; }
        public ControllerAction VolDec { get; set; }
        public ControllerAction VolInc { get; set; }
        public ControllerObject TunerVolume { get; set; }
        public ControllerObject CurrentChannel { get; set; }

        /// <summary>
        /// Gives the client to each non-null action and to every channel entry. Entries are not
        /// null-checked, so a null entry in TunerChannels throws NullReferenceException.
        /// </summary>
        public override void SetObjectRepository(IObjects client) {
            if (SetTunerVolumeAction != null) {
                SetTunerVolumeAction.Client = client;
            }
            if (ChDecAction != null) {
                ChDecAction.Client = client;
            }
            if (ChIncAction != null) {
                ChIncAction.Client = client;
            }
            if (StartAction != null) {
                StartAction.Client = client;
            }
            if (StopAction != null) {
                StopAction.Client = client;
            }
            if (VolDec != null) {
                VolDec.Client = client;
            }
            if (VolInc != null) {
                VolInc.Client = client;
            }
            if (TunerChannels != null && TunerChannels.Count > 0) {
                for (var i = 0; i < TunerChannels.Count; i++) {
                    TunerChannels[i].Client = client;
                }
            }
        }

        /// <summary>
        /// Returns -1 when CurrentChannel is missing or doesn't hold exactly one Double; otherwise
        /// returns that raw value.
        /// </summary>
        public Double CurrentTunerChannel {
            get {
                if (CurrentChannel?.Values?.Length == 1 && CurrentChannel.Values[0] is Double) {
                    return (Double)CurrentChannel.Values[0];
                }
                return -1;
            }
        }

        /// <summary>
        /// Reads the volume object the same way, with -1 when no value is available.
        /// </summary>
        public Double CurrentTunerVolume {
            get {
                if (TunerVolume?.Values?.Length == 1 && TunerVolume.Values[0] is Double) {
                    return (Double)TunerVolume.Values[0];
                }
                return -1;
            }
        }

        /// <summary>
        /// Holds the requested channel index, stored as a Double, while a TunerChannelAsync call is
        /// pending.
        /// </summary>
        private Double _changingTo;

        /// <summary>
        /// While changing, returns the requested list index; otherwise returns the raw value read
        /// from CurrentChannel.
        /// </summary>
        public Double ImmediateStatus {
            get {
                if (DataState.HasFlag(ControllerObjectDataState.Changing)) {
                    return _changingTo;
                }
                return CurrentTunerChannel;
            }
        }

        /// <summary>
        /// Rejects values outside 0 to 100 inclusive before invoking: 100 passes and 100.5 throws
        /// System.Exception. NaN passes the check because both comparisons are false.
        /// </summary>
        public async Task SetTunerVolumeActionAsync(Double value) {
            if (value < 0 || value > 100) {
                throw new System.Exception("Volume must be between 0 and 100");
            }
            try {
                await SetTunerVolumeAction.InvokeAsync(value).ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// The index is also used as the pending status. An out-of-range index, such as 5 on a
        /// three-channel list, makes the indexer throw ArgumentOutOfRangeException inside the try.
        /// The target and flag are then rolled back before the exception propagates.
        /// </summary>
        public async Task TunerChannelAsync(Int32 index) {
            var oldChangingTo = _changingTo;
            _changingTo = index;
            DataState |= ControllerObjectDataState.Changing;

            try {
                await TunerChannels[index].InvokeAsync().ConfigureAwait(false);
            }
            catch {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Channel step commands record no pending state, so ImmediateStatus keeps showing the
        /// reported channel.
        /// </summary>
        public async Task ChDecActionAsync() {
            try {
                await ChDecAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }

        public async Task ChIncActionAsync() {
            try {
                await ChIncAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }

        public async Task StartActionAsync() {
            try {
                await StartAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }

        public async Task StopActionAsync() {
            try {
                await StopAction.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }

        /// <summary>
        /// Unlike the other commands, any exception here is swallowed, including one from a null
        /// VolDec, so the returned task always completes without error.
        /// </summary>
        public async Task VolDecAsync() {
            try {
                await VolDec.InvokeAsync().ConfigureAwait(false);
            }
            catch { }
        }

        /// <summary>
        /// Failures are rethrown here, unlike in VolDecAsync.
        /// </summary>
        public async Task VolIncAsync() {
            try {
                await VolInc.InvokeAsync().ConfigureAwait(false);
            }
            catch {
                throw;
            }
        }
    }
}
