using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Veltelio.UnityWebService.Client
{
#pragma warning disable 168
#pragma warning disable 108

	/// <summary>
	/// Used for call options when starting a call. If the Type is None, then the call options will
	/// contain only one option - the Persons number. 
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class CallOption 
	{
	
	
		/// <summary>
		/// Gets or sets a value indicating whether this is a panel or controller call.
		/// </summary>

		public bool IsFromZone { get; set; }
	
	
		/// <summary>
		/// Gets or sets the call type.
		/// </summary>

		[Newtonsoft.Json.JsonProperty("Type", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public CallConnectType Type { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Number", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string? Number { get; set; }
	
		[Newtonsoft.Json.JsonProperty("DisplayText", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string? DisplayText { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Transport", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public AudioVideoTransport? Transport { get; set; }
	
		[Newtonsoft.Json.JsonProperty("CallbackTimerMinutes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? CallbackTimerMinutes { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Categories", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<CallCategory>? Categories { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TargetId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public Guid? TargetId { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TargetCanReceiveAudio", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool? TargetCanReceiveAudio { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TargetCanSendAudio", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool? TargetCanSendAudio { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TargetCanReceiveVideo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool? TargetCanReceiveVideo { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TargetCanSendVideo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool? TargetCanSendVideo { get; set; }
	
		[Newtonsoft.Json.JsonProperty("VideoOutModes", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<ImageMode>? VideoOutModes { get; set; }


	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class UserSiteDeviceItem 
	{
	
	
		/// <summary>
		/// Gets or sets value indicating whether this <see cref="T:Veltelio.UnityWebService.Users.Dto.UserSiteDeviceItem" /> is added by App
		/// </summary>

		public bool IsAssignedFromApp { get; set; }
	
		[Newtonsoft.Json.JsonProperty("SiteId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.Guid SiteId { get; set; }
	
	
		/// <summary>
		/// Gets or sets a device id - either controller or panel
		/// </summary>

		[Newtonsoft.Json.JsonProperty("DeviceId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.Guid DeviceId { get; set; }
	
	
		/// <summary>
		/// Gets or sets the device name
		/// </summary>

		[Newtonsoft.Json.JsonProperty("Name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string? Name { get; set; }
	
		[Newtonsoft.Json.JsonProperty("DeviceType", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public DeviceType DeviceType { get; set; }


	}

	public class ClientBase
	{
		HttpClient _client;

		public ClientBase()
		{
			_client = new HttpClient();
		}

	    // Used by any code which might want to use a consistently-configured HTTP client
	    protected async Task<HttpClient> CreateHttpClientAsync(CancellationToken cancellationToken)
	    {
	        return await Task.FromResult(_client);
	    }

		public AuthenticationHeaderValue Authorization
		{
			set { _client.DefaultRequestHeaders.Authorization = value; }
		}

		public TimeSpan Timeout
		{
			get { return _client.Timeout; }
			set { _client.Timeout = value; }
		}


	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class AlarmEntryDto 
	{
	    public AlarmEntryDto()
	    {
	    }

	    public String ToJson()
	    {
	        return JsonConvert.SerializeObject(this);
	    }
	    
	    public static CreateTraceTelemetryRequest FromJson(string data)
	    {
	        return JsonConvert.DeserializeObject<CreateTraceTelemetryRequest>(data);
	    }
		public static AlarmEntryDto FromUserEventLogEntry(UserEventLogEntry model, string type)
		{
			return new AlarmEntryDto()
			{
				DeviceName = type,
				StateCode = model.StateCode,
				DisplayName = model.DisplayInfo.Title,
				AlarmTypeIconUnicode = model.DisplayInfo.IconUnicode,
				LastTimestampUtc = model.TimestampUtc
			};
		}
	
		[Newtonsoft.Json.JsonProperty("Id", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.Guid Id { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TypeCode", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public AlarmTypeCodes TypeCode { get; set; }
	
		[Newtonsoft.Json.JsonProperty("StateCode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public AlarmStateCodes? StateCode { get; set; }
	
		[Newtonsoft.Json.JsonProperty("LastTimestampUtc", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public System.DateTime? LastTimestampUtc { get; set; }
	
		[Newtonsoft.Json.JsonProperty("LastUpdateTimeUtc", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.DateTime LastUpdateTimeUtc { get; set; }
	
		[Newtonsoft.Json.JsonProperty("AcceptedTimeUtc", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public System.DateTime? AcceptedTimeUtc { get; set; }
	
		[Newtonsoft.Json.JsonProperty("AcceptedByUserId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public System.Guid? AcceptedByUserId { get; set; }
	
		[Newtonsoft.Json.JsonProperty("AcceptedBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string? AcceptedBy { get; set; }
	
		[Newtonsoft.Json.JsonProperty("AcceptedByUserSiteRoles", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<SiteRole>? AcceptedByUserSiteRoles { get; set; }
	
		[Newtonsoft.Json.JsonProperty("ShowAcceptedBy", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool? ShowAcceptedBy { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Priority", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int Priority { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Severity", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public AlarmSeverity Severity { get; set; }
	
		[Newtonsoft.Json.JsonProperty("DisplayName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string? DisplayName { get; set; }
	
		[Newtonsoft.Json.JsonProperty("CanDeactivate", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool? CanDeactivate { get; set; }
	
		[Newtonsoft.Json.JsonProperty("CanAcceptReject", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool? CanAcceptReject { get; set; }
	
		[Newtonsoft.Json.JsonProperty("ShowPopup", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool? ShowPopup { get; set; }
	
		[Newtonsoft.Json.JsonProperty("EscalationLevel", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int EscalationLevel { get; set; }
	
		[Newtonsoft.Json.JsonProperty("ResidentsInfo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<AlarmEntryUserDto>? ResidentsInfo { get; set; }
	
		[Newtonsoft.Json.JsonProperty("ZoneInfo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<ZoneInfoDto>? ZoneInfo { get; set; }
	
		[Newtonsoft.Json.JsonProperty("CallOptions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<CallOption>? CallOptions { get; set; }
	
		[Newtonsoft.Json.JsonProperty("IsTriggerZoneDifferentFromEventZone", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public bool IsTriggerZoneDifferentFromEventZone { get; set; }
	
		[Newtonsoft.Json.JsonProperty("DeviceName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string? DeviceName { get; set; }
	
		[Newtonsoft.Json.JsonProperty("DeviceId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public System.Guid? DeviceId { get; set; }
	
		[Newtonsoft.Json.JsonProperty("ZoneId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.Guid ZoneId { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Users", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<AlarmEntryUserDto>? Users { get; set; }
	
		[Newtonsoft.Json.JsonProperty("AlarmTypeIconUnicode", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? AlarmTypeIconUnicode { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Assignments", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public AlarmEntryAssignmentDto? Assignments { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TriggerPosition", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public AlarmTriggerPositionDto? TriggerPosition { get; set; }
	
		[Newtonsoft.Json.JsonProperty("ControllerName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string? ControllerName { get; set; }
	
		[Newtonsoft.Json.JsonProperty("ControllerId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public System.Guid? ControllerId { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TriggerDeviceName", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string? TriggerDeviceName { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TriggerDeviceId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public System.Guid? TriggerDeviceId { get; set; }
	
		[Newtonsoft.Json.JsonProperty("CreatedTimeUtc", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.DateTime CreatedTimeUtc { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TriggerZoneId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public System.Guid? TriggerZoneId { get; set; }


	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class CreateTraceTelemetryRequest 
	{
	    public String ToJson()
	    {
	        return JsonConvert.SerializeObject(this);
	    }

	    public static CreateTraceTelemetryRequest FromJson(string data)
	    {
	        return JsonConvert.DeserializeObject<CreateTraceTelemetryRequest>(data);
	    }
	    
		[Newtonsoft.Json.JsonProperty("Title", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required]
		[System.ComponentModel.DataAnnotations.StringLength(128, MinimumLength = 1)]
		public string Title { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Details", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.StringLength(1500)]
		public string? Details { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Severity", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public TraceSeverity Severity { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Properties", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public IDictionary<string, string>? Properties { get; set; }


	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class GetDevicesResponse 
	{
	    public String ToJson()
	    {
	        return JsonConvert.SerializeObject(this);
	    }

	    public static GetDevicesResponse FromJson(string data)
	    {
	        return JsonConvert.DeserializeObject<GetDevicesResponse>(data);
	    }
	    
		[Newtonsoft.Json.JsonProperty("Devices", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<DeviceEntry>? Devices { get; set; }
	
		[Newtonsoft.Json.JsonProperty("TotalCnt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? TotalCnt { get; set; }
	
		[Newtonsoft.Json.JsonProperty("FilteredCnt", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public int? FilteredCnt { get; set; }


	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class GetProjectDetailsResponse 
	{
	    public String ToJson()
	    {
	        return JsonConvert.SerializeObject(this);
	    }

	    public static GetProjectDetailsResponse FromJson(string data)
	    {
	        return JsonConvert.DeserializeObject<GetProjectDetailsResponse>(data);
	    }
	    
		[Newtonsoft.Json.JsonProperty("ProjectId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.Guid ProjectId { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Name", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string? Name { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Guis", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<ProjectGui>? Guis { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Controllers", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<ProjectController>? Controllers { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Devices", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<ProjectDevice>? Devices { get; set; }
	
		[Newtonsoft.Json.JsonProperty("LastModifiedTimeUtc", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.DateTime LastModifiedTimeUtc { get; set; }
	
		[Newtonsoft.Json.JsonProperty("ZoneId", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public System.Guid? ZoneId { get; set; }
	
		[Newtonsoft.Json.JsonProperty("YrWeatherUrl", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public string? YrWeatherUrl { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Address", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ProjectAddressDto? Address { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Zones", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<ProjectZone>? Zones { get; set; }
	
		[Newtonsoft.Json.JsonProperty("CustomTiles", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<CustomTileDto>? CustomTiles { get; set; }
	
		[Newtonsoft.Json.JsonProperty("RebuildAdvice", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ProjectRebuildAdvice? RebuildAdvice { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Preferences", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ProjectPreferences? Preferences { get; set; }
	
		[Newtonsoft.Json.JsonProperty("Position", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ProjectPosition? Position { get; set; }


	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class GetProjectFunctionsResponse 
	{
	    public String ToJson()
	    {
	        return JsonConvert.SerializeObject(this);
	    }

	    public static GetProjectFunctionsResponse FromJson(string data)
	    {
	        return JsonConvert.DeserializeObject<GetProjectFunctionsResponse>(data);
	    }
	    
		[Newtonsoft.Json.JsonProperty("Functions", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public List<ProjectFunction>? Functions { get; set; }


	}

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.5.2.0 (Newtonsoft.Json v11.0.0.0)")]
	public class HistoricEventItemDto 
	{
		public bool IsHasResidents
		{
			get
			{
				return LastEntry.ResidenceUsers != null && LastEntry.ResidenceUsers.Any();
			}
		}
		public bool IsHasUsers
		{
			get
			{
				return LastEntry.DeviceAssociatedUsers != null && LastEntry.DeviceAssociatedUsers.Any();
			}
		}

		public string DefaultUserName(AlarmZones zones)
        {
			return LastEntry.DeviceAssociatedUsers?.FirstOrDefault()?.Name ?? ResidentsInfoNames ?? zones.Zone.Information;
        }

		public string? ResidentsInfoNames
		{
			get
			{
				if (!IsHasResidents) 
					return null;

				return string.Join(", ", LastEntry.ResidenceUsers.Select(ri => ri.Name));
			}
		}

		[Newtonsoft.Json.JsonProperty("EventId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.Guid EventId { get; set; }
	
		[Newtonsoft.Json.JsonProperty("EventType", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public AlarmTypeCodes EventType { get; set; }
	
		[Newtonsoft.Json.JsonProperty("SiteId", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.Guid SiteId { get; set; }
	
		[Newtonsoft.Json.JsonProperty("CreatedTimeUtc", Required = Newtonsoft.Json.Required.DisallowNull, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		[System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
		public System.DateTime CreatedTimeUtc { get; set; }
	
		[Newtonsoft.Json.JsonProperty("ControllerInfo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public ControllerDisplayInfo? ControllerInfo { get; set; }
	
		[Newtonsoft.Json.JsonProperty("DeviceInfo", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public DeviceDisplayInfo? DeviceInfo { get; set; }
	
		[Newtonsoft.Json.JsonProperty("LastEntry", Required = Newtonsoft.Json.Required.Default, NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
		public HistoricEventItemDetailsDto? LastEntry { get; set; }


	}
}
