namespace Veltelio {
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

  [System.Flags]
  public enum AlarmValidModeTypes {
    AllModes = -1,
    Day = 0,
    Night = 1,
    Away = 2,
    Vacant = 3,
    Evening = 4,
  }

  [System.Flags]
  public enum BlindsModusType {
    Unknown = -1,
    Open = 0,
    Close = 1,
  }

  /// <summary>
  /// No member is 0, so a default value matches no named state; Requested | Changing = 9.
  /// </summary>
  [System.Flags]
  public enum ControllerObjectDataState {
    Requested = 1,
    Received = 2,
    Disconnected = 4,
    Changing = 8,
  }

  /// <summary>
  /// A default-initialised value is 0, which names no type; NotDefined is -1.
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
  /// Options are single bits and combine with |, e.g. Cmd | Api = 6; Unknown (0) means no option is
  /// set.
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
    Dummy = 5,
  }

  /// <summary>
  /// Off is 0, so an unset value reads as Off, not Unknown.
  /// </summary>
  [System.Flags]
  public enum LightMemStatus {
    Unknown = -1,
    On = 1,
    Off = 0,
  }

  /// <summary>
  /// None (0) is what an unset field holds.
  /// </summary>
  public enum MultiplexingClientConnectionState {
    None = 0,
    NotConnected = 1,
    Connecting = 2,
    ConnectedLocal = 3,
    ConnectedRemote = 4,
    ConnectedRemoteNoAhc = 5,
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
}
