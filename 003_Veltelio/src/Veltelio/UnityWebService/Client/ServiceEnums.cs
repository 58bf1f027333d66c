namespace Veltelio.UnityWebService.Client {
  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
  public enum Availability {
    Available = 0,
    Vacation = 1,
    Present = 2,
    Away = 3,
  }

  [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
  public enum ClientType {
    Unknown = 0,
    Obsolete1 = 1,
    HealthCare = 2,
    SmartlyPanel = 3,
    AlarmBoard = 4,
    Sau = 5,
    Obsolete6 = 6,
    Veltelio = 7,
    Obsolete8 = 8,
    IpsGateway = 9,
    VideoSupervision = 10,
    XSetup = 11,
    Obsolete12 = 12,
    ProjectPortal = 13,
    AdminPortal = 14,
    Obsolete15 = 15,
    WelfarePortal = 16,
    Studio = 17,
    Spux = 18,
    RuleEngine = 19,
    Obsolete20 = 20,
    Obsolete21 = 21,
    SocialCareAlarm = 22,
    Family = 23,
    WallPanelG2 = 24,
    HealthFacilityServer = 25,
    AlarmBoardG2 = 26,
    ResidencePlusApp = 27,
    SmartlyHaApp = 28,
    VeltelioHaPanelApp = 29,
    SmartlyHaPanelApp = 30,
    ActiveApp = 31,
  }
}
