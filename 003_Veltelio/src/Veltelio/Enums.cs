/*
 * Defines the shared value sets for controller objects, rooms, alarms, heating, blinds,
 * connections and updates. Types marked Flags whose non-zero members are single bits
 * (ControllerObjectDataState, DebugOptions, HouseModusType, ThermostatModusType, WeekDays) can be
 * combined bitwise and tested with HasFlag. The other types carry sequential numbers. Several
 * types use -1 or -2 for Unknown, so a zero-initialised field of those types holds a real member
 * rather than Unknown.
 */
namespace Veltelio {
  /// <summary>
  /// Unknown is -1, so an unset field defaults to AllOff (0). The values 0 to 6 match
  /// RoomLightModusType member for member.
  /// </summary>
  [System.Flags]
  public enum AirFlowModusType {
    Unknown = -1,
    AllOff = 0,
    AllOn = 1,
    Normal = 2,
    Dimmed = 3,
    Night = 4,
    Away = 5,
    CustomScene = 6,
  }

  /// <summary>
  /// Both sentinels are negative, so default(AlarmValidModeTypes) is Day. AllModes (-1) is a value
  /// of its own, not an OR of the modes.
  /// </summary>
  [System.Flags]
  public enum AlarmValidModeTypes {
    Unknown = -2,
    AllModes = -1,
    Day = 0,
    Night = 1,
    Away = 2,
    Vacant = 3,
    Evening = 4,
    AlwaysInvalid = 5,
  }

  /// <summary>
  /// Each state is one bit, so an object can be Received | Changing = 2 + 8 = 10 at once; test a
  /// state with HasFlag rather than equality.
  /// </summary>
  [System.Flags]
  public enum ControllerObjectDataState {
    Requested = 1,
    Received = 2,
    Disconnected = 4,
    Changing = 8,
    Invalidated = 16,
    NeedManuallyGet = 32,
  }

  /// <summary>
  /// The numbers run from 1 to 36 with no 0 member, so a zero-initialised value names no type;
  /// NotDefined is -1.
  /// </summary>
  public enum ControllerObjectType {
    NotDefined = -1,
    Text = 1,
    Switch = 2,
    Picture = 3,
    Timer = 4,
    Remote = 5,
    PushSwitch = 6,
    Thermostat = 7,
    Relay = 8,
    Display = 9,
    TemperatureSensor = 10,
    Input = 11,
    Email = 12,
    Delay = 13,
    InfraredOutput = 14,
    PageLink = 15,
    RS232Output = 16,
    HttpPost = 17,
    MessageInput = 18,
    IPPhone = 19,
    RS232Input = 20,
    Dimmer = 21,
    Sound = 22,
    Memory = 23,
    Socket = 24,
    Macro = 25,
    Match = 26,
    PinCode = 27,
    IO = 28,
    Buffer = 29,
    Db = 30,
    MemoryString = 31,
    SmsOutput = 32,
    Alarm = 33,
    ExternalThermostat = 34,
    SystemEvent = 35,
    AnalogRelay = 36,
  }

  /// <summary>
  /// Options combine as bits: Active | Api | Socket is 1 + 4 + 16 = 21, and Unknown (0) means no
  /// option is set.
  /// </summary>
  [System.Flags]
  public enum DebugOptions {
    Unknown = 0,
    Active = 1,
    Cmd = 2,
    Api = 4,
    Sip = 8,
    Socket = 16,
    App = 32,
    Live = 64,
    Logo = 128,
  }

  /// <summary>
  /// Each mode is its own bit, so Out | Away = 4 + 8 = 12 holds two modes at once.
  /// </summary>
  [System.Flags]
  public enum HouseModusType {
    Unknown = 0,
    In = 1,
    Night = 2,
    Out = 4,
    Away = 8,
    Vacation = 16,
  }

  [System.Flags]
  public enum HouseThermostatModusType {
    Unknown = 0,
    Comfort = 1,
    Saving = 2,
    FrostProtection = 4,
    /// <summary>
    /// Dummy equals Comfort | FrostProtection (1 | 4 = 5), so that combination formats and compares
    /// as Dummy.
    /// </summary>
    Dummy = 5,
  }

  /// <summary>
  /// Off is 0, so an unset LightMemStatus reads Off, not Unknown (-1).
  /// </summary>
  [System.Flags]
  public enum LightMemStatus {
    Unknown = -1,
    On = 1,
    Off = 0,
  }

  public enum MultiplexingClientConnectionState {
    None = 0,
    NotConnected = 1,
    Connecting = 2,
    ConnectedLocal = 3,
    ConnectedRemote = 4,
    ConnectedRemoteNoAhc = 5,
    /// <summary>
    /// ConnectedBoth is the single value 6, not ConnectedLocal | ConnectedRemote, which would be 7;
    /// this type has no Flags attribute.
    /// </summary>
    ConnectedBoth = 6,
  }

  [System.Flags]
  public enum OnOffSwitchStatus {
    Unknown = 0,
    On = 1,
    Off = 2,
  }

  [System.Flags]
  public enum RoomLightModusType {
    Unknown = -1,
    AllOff = 0,
    AllOn = 1,
    Normal = 2,
    Dimmed = 3,
    Night = 4,
    Away = 5,
    CustomScene = 6,
  }

  [System.Flags]
  public enum ThermostatModusType {
    Unknown = 0,
    Comfort = 1,
    Saving = 2,
    FrostProtection = 4,
  }

  public enum ActionType {
    On = 0,
  }

  public enum AlarmSeverity {
    Informative = 0,
    Success = 1,
    Low = 2,
    Medium = 3,
    High = 4,
    Critical = 5,
  }

  /// <summary>
  /// Set from the alarm function's name (AlarmUtils.GetAlarmTypeByFunctionName).
  /// </summary>
  public enum AlarmType {
    Unknown = 0,
    NormalAlarmState = 1,
    PatientSignalAlarmState = 2,
    PatientSignalAlarmPresent = 3,
    PatientSignalAlarmNormal = 4,
    PatientSignalAlarmEmergency = 5,
    PatientSignalAlarmAssistance = 6,
  }

  public enum ApiFunctionType {
    Unknown = 0,
  }

  public enum BinaryInputType {
    Unknown = 0,
  }

  /// <summary>
  /// Unknown is -1, so an unset BlindsState reads Close (0).
  /// </summary>
  public enum BlindsState {
    Unknown = -1,
    Close = 0,
    Open = 1,
    Down = 2,
    Up = 3,
    Stop = 4,
  }

  public enum BlindsType {
    Simple = 0,
  }

  public enum CarChargerType {
    Unknown = -1,
  }

  public enum ChargeOnType {
    Unknown = -1,
  }

  public enum ControllerClientDisconnectedReason {
    Unknown = 0,
  }

  /// <summary>
  /// Chosen by the MAC address prefix (ControllerFirmware.GetControllerTypeByMac).
  /// </summary>
  public enum ControllerType {
    OTHER = 0,
    X1 = 1,
    RPI = 2,
    SC1 = 3,
  }

  public enum EventResponibility {
    Unknown = 0,
  }

  public enum GuiType {
    Unknown = 0,
  }

  public enum HeatModusSettingStatus {
    Unknown = -1,
  }

  /// <summary>
  /// The heating-pump cool/heat, fan and scene enums all use Unknown = -1, so their defaults are
  /// Cool, Auto and Comfort (0).
  /// </summary>
  public enum HeatingPumpCoolHeatType {
    Unknown = -1,
    Cool = 0,
    Heat = 1,
  }

  public enum HeatingPumpFanType {
    Unknown = -1,
    Auto = 0,
    Low = 1,
    High = 2,
  }

  public enum HeatingPumpSceneType {
    Unknown = -1,
    Comfort = 0,
    Saving = 1,
    Off = 2,
    SaveSetting = 3,
  }

  public enum HeatingPumpSettingsSceneType {
    Comfort = 0,
    Saving = 1,
  }

  public enum HueParseResult {
    SomethingWrong = 0,
    PressLinkButton = 1,
    SuccessUserId = 2,
    SuccessGroups = 3,
    SuccessScenes = 4,
  }

  public enum LightModusSettingStatus {
    Unknown = -1,
  }

  public enum ModusSettingType {
    Unknown = 0,
  }

  public enum OnOffSwitchType {
    Unknown = 0,
  }

  /// <summary>
  /// The room state's value on the controller.
  /// </summary>
  public enum PanelState {
    Unknown = 0,
    Visit = 1,
    DoNotDisturb = 2,
    Cleaning = 3,
    Contagion = 4,
  }

  public enum TemperatureSensorType {
    Unknown = 0,
    Inside = 1,
  }

  public enum UpdateStatus {
    NotStarted = 0,
    ControllerOnline = 1,
    Error = 2,
    FirmwareGracePeriodElapsed = 3,
    RebuildingProject = 4,
    Updated = 5,
    UpdatingFirmware = 6,
    UpdatingFirmwareFailure = 7,
    UpdatingFirmwareSuccess = 8,
  }

  public enum UserSiteZoneType {
    Unknown = 0,
  }

  public enum WeatherForecastSymbol {
    Unknown = 0,
  }

  /// <summary>
  /// Bits of the scheduler slot's day mask (the slot value shifted right by 20).
  /// </summary>
  [System.Flags]
  public enum WeekDays {
    /// <summary>
    /// Monday to Friday is 1 + 2 + 4 + 8 + 16 = 31 and the whole week is 127; a day is in a mask
    /// when (mask &amp; day) != 0.
    /// </summary>
    Monday = 1,
    Tuesday = 2,
    Wednesday = 4,
    Thursday = 8,
    Friday = 16,
    Saturday = 32,
    Sunday = 64,
  }

  public enum ZoneSubType {
    Unknown = 0,
  }

  public enum ZoneType {
    Root = 0,
    Area = 1,
    Residence = 2,
    SubZone = 3,
  }
}
