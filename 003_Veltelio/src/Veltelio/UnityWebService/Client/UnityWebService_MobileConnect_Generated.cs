/*
 * Declares plain data classes that a client and a web service exchange as JSON, covering messages
 * with position data, call setup, logging and telemetry, status reports, selections, push
 * registration, configuration, SIP registration, software updates, events and device details. The
 * classes hold no logic, and each property maps to one JSON key through a Newtonsoft.Json
 * attribute, so editing a key string changes the wire format. Properties marked DisallowNull may
 * be missing from incoming JSON but may not be JSON null, while Default ones accept both. With
 * NullValueHandling.Ignore, nullable and reference properties that hold null are left out when
 * written, but non-nullable value types are always written. Several classes nest others; for
 * example, the configuration response holds push, alarm, SIP and telemetry sections.
 */
namespace Veltelio.UnityWebService.Client {

    using System = global::System;

    /// <summary>
    /// Groups a message type, an optional position and two UTC timestamps with a battery value. The
    /// two DateTime properties cannot be null, so they are always serialized, as DateTime.MinValue
    /// when never set, and their Required annotation always passes validation. The property type
    /// does not force DateTimeKind.Utc; it keeps whatever Kind is assigned.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SafemateMessage  {
        /// <summary>Given type of message</summary>
        [Newtonsoft.Json.JsonPropertyAttribute("MessageType", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public MessageType MessageType { get; set; }
    
        /// <summary>Optional clients GPS latitude</summary>
        [Newtonsoft.Json.JsonPropertyAttribute("PosGpsLat", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? PosGpsLat { get; set; }
    
        /// <summary>Optional clients GPS longitude</summary>
        [Newtonsoft.Json.JsonPropertyAttribute("PosGpsLong", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double? PosGpsLong { get; set; }
    
        /// <summary>Time of GPS measurement in UTC</summary>
        [Newtonsoft.Json.JsonPropertyAttribute("GpsFixTimestampUtc", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.DateTime GpsFixTimestampUtc { get; set; }
    
        /// <summary>Time of Alarm measurement in UTC</summary>
        [Newtonsoft.Json.JsonPropertyAttribute("AlarmTimestampUtc", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.DateTime AlarmTimestampUtc { get; set; }
    
        /// <summary>
        /// Non-nullable int with no declared range or unit. It is written as 0 when never set, and
        /// it stays 0 when the key is missing on read, so an absent value and a zero reading look
        /// the same.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("BatteryStatus", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int BatteryStatus { get; set; }
    
    }
    
    /// <summary>
    /// Response to a call request, with an identifier that is always present in the object and an
    /// optional address string.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class CreateCallResponse  {
        /// <summary>
        /// Guid is a value type, so the Required annotation cannot fail. If the key is missing on
        /// read, the property keeps the default Guid value instead of raising an error.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("CallId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.Guid CallId { get; set; }
    
        /// <summary>
        /// A missing key and an explicit JSON null both leave this null, and a null value is not
        /// written back out.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("CallStreamUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string CallStreamUrl { get; set; }
    
    }
    
    /// <summary>
    /// Every property is nullable, so only the ones that were set reach the JSON. For example,
    /// setting only PhoneNumber to "123" and EnableVideoOut to true writes
    /// {"PhoneNumber":"123","EnableVideoOut":true}, and an untouched instance writes {}.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class CreateCallRequest  {
        /// <summary>
        /// Plain string with no format or length check declared here.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("PhoneNumber", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PhoneNumber { get; set; }
    
        /// <summary>
        /// Nullable enum. Its JSON form (number or name) depends on the serializer's enum settings,
        /// which this class does not set.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("CallType", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public CallConnectType? CallType { get; set; }
    
        /// <summary>
        /// Optional identifier, omitted from the JSON while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("TargetId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? TargetId { get; set; }
    
        /// <summary>
        /// Nullable enum, omitted while null. The property shares its name with its enum type, so
        /// inside this class the bare name refers to the property.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("CallCategory", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public CallCategory? CallCategory { get; set; }
    
        /// <summary>
        /// Optional transport choice, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Transport", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AudioVideoTransport? Transport { get; set; }
    
        /// <summary>
        /// Optional image mode, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("VideoOutMode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ImageMode? VideoOutMode { get; set; }
    
        /// <summary>
        /// Has three states: null omits the key, while false is written explicitly. Leaving the
        /// property unset and setting it to false therefore produce different JSON.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("EnableVideoOut", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableVideoOut { get; set; }
    
        /// <summary>
        /// Same three-state behaviour as EnableVideoOut, applied to audio.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("EnableAudioOut", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? EnableAudioOut { get; set; }
    
        /// <summary>
        /// With no TimeSpan converter attached, Newtonsoft.Json writes this in the constant string
        /// format; for example, 90 seconds becomes "00:01:30".
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("MaxDuration", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.TimeSpan? MaxDuration { get; set; }
    
    }
    
    /// <summary>
    /// Three free-text fields, all optional. Level is a plain string rather than an enum, so no set
    /// of allowed values is enforced here.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class CreateLogEntryRequest  {
        /// <summary>
        /// Any string is accepted, including null, which drops the key from the JSON.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Level", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Level { get; set; }
    
        /// <summary>
        /// No length limit is declared, unlike the telemetry requests.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Message", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Message { get; set; }
    
        /// <summary>
        /// Optional extra text, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Details", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Details { get; set; }

    }

    /// <summary>
    /// The Required and StringLength limits in this class are DataAnnotations. They are checked
    /// only when a validator is run over the object; Newtonsoft.Json ignores them when serializing.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class CreateEventTelemetryRequest  {
        /// <summary>
        /// Validation passes only for 1 to 128 characters. Null fails Required, an empty string
        /// fails MinimumLength, and a 129-character title fails the maximum. On read, a JSON null
        /// is rejected because of DisallowNull.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Title", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(128, MinimumLength = 1)]
        public string Title { get; set; }
    
        /// <summary>
        /// Up to 1500 characters. A null value passes StringLength validation and is left out of
        /// the JSON.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Details", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(1500)]
        public string Details { get; set; }
    
        /// <summary>
        /// Written as a JSON object of string pairs, for example {"screen":"home"}. No limit on the
        /// number or size of entries is declared.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Properties", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.IDictionary<string, string> Properties { get; set; }

    }

    /// <summary>
    /// Follows the same rules as the event telemetry request, with Name in place of Title and an
    /// optional Uri.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class CreatePageViewTelemetryRequest  {
        /// <summary>
        /// Must be 1 to 128 characters to pass validation. On read, a JSON null is rejected while a
        /// missing key is allowed.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Name", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.StringLength(128, MinimumLength = 1)]
        public string Name { get; set; }
    
        /// <summary>
        /// Limited only by length (256 characters). Nothing here checks that the text is a
        /// well-formed URI.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Uri", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.StringLength(256)]
        public string Uri { get; set; }
    
        /// <summary>
        /// Optional string map, written as a JSON object and omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Properties", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.IDictionary<string, string> Properties { get; set; }

    }

    /// <summary>
    /// Every field is optional, so a report carries only the values that were set. For example, a
    /// report with only DeviceIsCharging and DeviceBatteryPercent produces a JSON object with just
    /// those two keys.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ReportStatusRequest  {
        /// <summary>
        /// Three states: null omits the key, while true and false are written.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("DeviceIsCharging", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? DeviceIsCharging { get; set; }
    
        /// <summary>
        /// No range is declared, so values outside 0 to 100 are not rejected by this class.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("DeviceBatteryPercent", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int? DeviceBatteryPercent { get; set; }
    
        /// <summary>
        /// Free-form version text; no version format is checked here.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ClientVersion", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ClientVersion { get; set; }
    
        /// <summary>
        /// Optional identifier, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ClientShowingGuiId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? ClientShowingGuiId { get; set; }
    
        /// <summary>
        /// Plain string; no address format is checked here.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("DeviceLocalIp", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DeviceLocalIp { get; set; }
    
        /// <summary>
        /// Optional network name, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("DeviceWifiNetwork", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DeviceWifiNetwork { get; set; }
    
        /// <summary>
        /// Nested object that is omitted while null. When set, both coordinates are always written,
        /// because GpsLocation uses non-nullable doubles.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("DeviceGpsPosition", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public GpsLocation DeviceGpsPosition { get; set; }
    
        /// <summary>
        /// Free-form text, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("DeviceOsVersion", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DeviceOsVersion { get; set; }

    }

    /// <summary>
    /// A coordinate pair made of non-nullable doubles with no declared range. A key missing on read
    /// leaves 0, which cannot be told apart from a real zero coordinate.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class GpsLocation  {
        /// <summary>
        /// Missing on read leaves 0.0, and a JSON null is rejected. No bound such as -90 to 90 is
        /// checked here.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Latitude", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double Latitude { get; set; }
    
        /// <summary>
        /// Same rules as Latitude. No bound such as -180 to 180 is checked here.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Longitude", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public double Longitude { get; set; }

    }

    /// <summary>
    /// Both identifiers are optional, and a missing key or JSON null leaves each one null.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class GetGuiSelectionResponse  {
        /// <summary>
        /// Null when the response carries no value for it.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("GuiId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? GuiId { get; set; }
    
        /// <summary>
        /// Independent of GuiId; either can be set without the other.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ProjectId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? ProjectId { get; set; }
    
    }
    
    /// <summary>
    /// Optional site plus an optional list of group identifiers.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class UpdateSiteSelection  {
        /// <summary>
        /// Omitted from the JSON while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("SiteId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? SiteId { get; set; }
    
        /// <summary>
        /// A null list omits the key, while an empty list writes [], so the two produce different
        /// JSON.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("SelectedUserGroups", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.List<System.Guid> SelectedUserGroups { get; set; }

    }

    /// <summary>
    /// Pairs a channel kind with an optional handle string.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class ClientPushRegistration  {
        /// <summary>
        /// Non-nullable enum that is always written, as the enum's default member when never set.
        /// On read, a JSON null is rejected.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("PushChannelType", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public PushChannelType PushChannelType { get; set; }
    
        /// <summary>
        /// Optional handle, omitted while null; no format is checked here.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Handle", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Handle { get; set; }

    }

    /// <summary>
    /// Every section is optional, and a section missing on read stays null, so each nested object
    /// needs a null check before use.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class GetClientConfigurationResponse  {
        /// <summary>
        /// Nullable enum, null when the key is absent.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("UpdateMode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public ConfigurationUpdateMode? UpdateMode { get; set; }
    
        /// <summary>
        /// Nested section, null when absent.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("PushNotificationConfig", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public PushNotificationConfig PushNotificationConfig { get; set; }
    
        /// <summary>
        /// Nested section. When present, it may still hold a null list.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("AlarmConfig", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AlarmConfig AlarmConfig { get; set; }
    
        /// <summary>
        /// Nested section. When present, its Enabled flag defaults to false.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("SipServerConfig", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public SipServerClientConfig SipServerConfig { get; set; }
    
        /// <summary>
        /// Nested section, null when absent.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("TelemetryConfig", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public TelemetryConfig TelemetryConfig { get; set; }
    
    }
    
    /// <summary>
    /// Two optional strings, each of which may be null independently.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class PushNotificationConfig  {
        /// <summary>
        /// Left null when the key is missing.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("NotificationHubPath", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NotificationHubPath { get; set; }
    
        /// <summary>
        /// Left null when the key is missing; it is a plain string with no parsing done here.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("NotificationHubConnectionString", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string NotificationHubConnectionString { get; set; }

    }

    /// <summary>
    /// Wraps a single list of entries.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class AlarmConfig  {
        /// <summary>
        /// A null list, when the key is absent, is distinct from an empty list, which written out
        /// is [].
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Alarms", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Collections.Generic.List<AlarmConfigEntry> Alarms { get; set; }

    }

    /// <summary>
    /// Type, Status and Severity are non-nullable enums with DisallowNull. On read they may be
    /// missing, and then keep the enum's default member, but a JSON null for any of them is
    /// rejected.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class AlarmConfigEntry  {
        /// <summary>
        /// Always written, even when never set.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Type", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AlarmTypeCodes Type { get; set; }
    
        /// <summary>
        /// Always written, even when never set.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Status", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AlarmStateCodes Status { get; set; }
    
        /// <summary>
        /// Always written, even when never set.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Severity", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AlarmSeverity Severity { get; set; }
    
        /// <summary>
        /// Optional text, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Title", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Title { get; set; }

    }

    /// <summary>
    /// Holds a single switch.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class SipServerClientConfig  {
        /// <summary>
        /// Non-nullable, so a missing key leaves it false and false is always written.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Enabled", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool Enabled { get; set; }

    }

    /// <summary>
    /// Two optional strings, each omitted while null.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class TelemetryConfig  {
        /// <summary>
        /// Plain string; no format is checked here.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("InstrumentationKey", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string InstrumentationKey { get; set; }
    
        /// <summary>
        /// Plain string; omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ComponentName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ComponentName { get; set; }

    }

    /// <summary>
    /// Mixes optional strings with two non-nullable values. The strings may each be null, while the
    /// port and transport always carry a value.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class RegisterClientForSipResponse  {
        /// <summary>
        /// Optional, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("DeviceName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DeviceName { get; set; }
    
        /// <summary>
        /// Optional string, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("DeviceSecret", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string DeviceSecret { get; set; }
    
        /// <summary>
        /// Optional string, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("SipDeviceId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SipDeviceId { get; set; }
    
        /// <summary>
        /// Optional string, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("SipDevicePassword", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SipDevicePassword { get; set; }
    
        /// <summary>
        /// Plain host string; nothing here checks that it is a valid host name.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("SipServerHost", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string SipServerHost { get; set; }
    
        /// <summary>
        /// Int with no declared range. A key missing on read leaves 0, and no range check such as 1
        /// to 65535 is done here.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("SipServerPort", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public int SipServerPort { get; set; }
    
        /// <summary>
        /// Non-nullable enum. A missing key leaves the enum's default member, and a JSON null is
        /// rejected.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Transport", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public SipTransport Transport { get; set; }

    }

    /// <summary>
    /// Describes an available software update, with flags, file metadata and optional text fields.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class GetClientSoftwareUpdateResponse  {
        /// <summary>
        /// Free-form version string; no comparison logic exists in this class.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("LatestVersion", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string LatestVersion { get; set; }
    
        /// <summary>
        /// Missing on read leaves false.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ShouldUpdate", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool ShouldUpdate { get; set; }
    
        /// <summary>
        /// Independent of ShouldUpdate; nothing in this class ties the two flags together.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ForceUpdate", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool ForceUpdate { get; set; }
    
        /// <summary>
        /// Optional address string, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("UpdateUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string UpdateUrl { get; set; }
    
        /// <summary>
        /// Non-nullable, so it is always written, as DateTime.MinValue when never set. Its Kind is
        /// whatever was assigned.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("UpdateFileTimeUtc", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.DateTime UpdateFileTimeUtc { get; set; }
    
        /// <summary>
        /// A long can hold sizes beyond int's limit of 2,147,483,647 bytes. A missing key on read
        /// leaves 0.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("FileSizeBytes", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long FileSizeBytes { get; set; }
    
        /// <summary>
        /// Optional text, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ChangeLog", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ChangeLog { get; set; }

    }

    /// <summary>
    /// Every field is optional. TypeCode and EventType use the same enum type but are separate JSON
    /// keys, and each is written only when set.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class RaiseEventRequest  {
        /// <summary>
        /// Omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("TypeCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AlarmTypeCodes? TypeCode { get; set; }
    
        /// <summary>
        /// Omitted while null; setting it does not affect TypeCode.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("EventType", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AlarmTypeCodes? EventType { get; set; }
    
        /// <summary>
        /// Nullable enum, omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("StatusCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public AlarmStateCodes? StatusCode { get; set; }
    
        /// <summary>
        /// Nested object, omitted entirely while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("TriggerMediaState", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public EventTriggerMediaState TriggerMediaState { get; set; }
    
    }

    /// <summary>
    /// Two three-state flags, each written only when non-null.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class EventTriggerMediaState  {
        /// <summary>
        /// null omits the key, while false is written explicitly.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("VideoOn", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? VideoOn { get; set; }
    
        /// <summary>
        /// Same three-state behaviour as VideoOn.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("AudioOn", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public bool? AudioOn { get; set; }
    
    }
    
    /// <summary>
    /// All four fields are non-nullable, so each is always written. An instance sent without
    /// setting them reports default values, for example EventLogId 0 and DateTime.MinValue.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class AcknowledgeEventNotificationReceived  {
        /// <summary>
        /// A long with no declared range; a missing key on read leaves 0.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("EventLogId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public long EventLogId { get; set; }
    
        /// <summary>
        /// Value type, so the Required annotation cannot fail. A missing key leaves the default
        /// Guid.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("EventId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.Guid EventId { get; set; }
    
        /// <summary>
        /// Always written. Its Kind is whatever was assigned, because the type does not force UTC.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ReceivedEventTimeUtc", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.DateTime ReceivedEventTimeUtc { get; set; }
    
        /// <summary>
        /// Non-nullable enum, always written, with a JSON null rejected on read.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("NotificationChannel", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public EventNotificationChannel NotificationChannel { get; set; }

    }

    /// <summary>
    /// Couples an optional panel section with an identifier that is always present in the object.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class GetClientDeviceDetailsResponse  {
        /// <summary>
        /// Nested section, null when absent.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("WallPanelConfig", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public WallPanelConfig WallPanelConfig { get; set; }
    
        /// <summary>
        /// Value type, so it is never null in the object. A missing key leaves the default Guid
        /// instead of raising an error.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ZoneId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.Guid ZoneId { get; set; }

    }

    /// <summary>
    /// An optional identifier plus a non-nullable panel kind.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class WallPanelConfig  {
        /// <summary>
        /// Omitted while null.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("ProjectId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public System.Guid? ProjectId { get; set; }
    
        /// <summary>
        /// Always written, as the enum's default member when never set. On read, a JSON null is
        /// rejected.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("PanelType", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public WallPanelType PanelType { get; set; }

    }

    /// <summary>
    /// Both fields are optional, and only the ones set appear in the JSON. For example, setting
    /// only Name to "Hall" writes {"Name":"Hall"}.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
    public class UpdateClientDeviceRequest  {
        /// <summary>
        /// Plain string with no length limit declared.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Name { get; set; }
    
        /// <summary>
        /// Plain string; no number format is checked here.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("PhoneNumber", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string PhoneNumber { get; set; }

    }

}
