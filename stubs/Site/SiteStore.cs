// Stand-in for the cloud service, the home controller and the traffic server: the data they share,
// seeded from site.json and changed by the requests they answer.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Veltelio;
using Veltelio.UnityWebService.Client;

namespace JalreNor.Site
{
    public class SiteSeed
    {
        public List<SeedSite> Sites { get; set; } = new List<SeedSite>();
        public List<SeedUser> Users { get; set; } = new List<SeedUser>();
        public List<SeedClientDevice> ClientDevices { get; set; } = new List<SeedClientDevice>();
        public List<SeedProject> Projects { get; set; } = new List<SeedProject>();
        public List<SeedRelease> Releases { get; set; } = new List<SeedRelease>();
        /// <summary>Texts of the documentation call, by "what/language".</summary>
        public Dictionary<string, string> Documentation { get; set; } = new Dictionary<string, string>();
        /// <summary>Documents the generic routes start with, by collection (the route with its ids) and key.</summary>
        public Dictionary<string, Dictionary<string, JToken>> Documents { get; set; } = new Dictionary<string, Dictionary<string, JToken>>();
        /// <summary>The support-ticket service's ticket fields (its "group" field lists the groups by id).</summary>
        public List<JObject> TicketFields { get; set; } = new List<JObject>();
        /// <summary>The radio directory's stations.</summary>
        public List<SeedStation> Radio { get; set; } = new List<SeedStation>();
    }

    public class SeedStation
    {
        public string Text { get; set; }
        public string Image { get; set; }
        public string GuideId { get; set; }
        public bool Popular { get; set; }
    }

    public class SeedSite
    {
        public Guid SiteId { get; set; }
        public string Name { get; set; }
    }

    public class SeedUser
    {
        public Guid UserId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Site { get; set; }
        public string Name { get; set; }
        public string EmailAddress { get; set; }
        public string PhoneNumber { get; set; }
        public string LanguageCode { get; set; }
        public UserAddressDto Address { get; set; }
        public List<Guid> Projects { get; set; } = new List<Guid>();
    }

    public class SeedClientDevice
    {
        public Guid ClientId { get; set; }
        public string Mac { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public Guid ProjectId { get; set; }
        public Guid ZoneId { get; set; }
        public WallPanelType PanelType { get; set; }
    }

    public class SeedProject
    {
        public Guid ProjectId { get; set; }
        public string Name { get; set; }
        public string Site { get; set; }
        public string YrWeatherUrl { get; set; }
        public DateTime LastModifiedTimeUtc { get; set; } = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public ProjectPreferences Preferences { get; set; } = new ProjectPreferences();
        public List<SeedController> Controllers { get; set; } = new List<SeedController>();
        public List<SeedZone> Zones { get; set; } = new List<SeedZone>();
        public List<ProjectFunction> Functions { get; set; } = new List<ProjectFunction>();
        public List<DeviceEntry> Devices { get; set; } = new List<DeviceEntry>();
        public Dictionary<string, string> Files { get; set; } = new Dictionary<string, string>();
        public List<SeedObject> Objects { get; set; } = new List<SeedObject>();
        public List<SeedAction> Actions { get; set; } = new List<SeedAction>();
        /// <summary>The pictures each device (a camera) took, oldest first: files beside site.json.</summary>
        public Dictionary<Guid, List<string>> Pictures { get; set; } = new Dictionary<Guid, List<string>>();
    }

    public class SeedController
    {
        public Guid ControllerId { get; set; }
        public string MacAddress { get; set; }
        public string SerialNumber { get; set; }
        public string PublicIp { get; set; }
        public string LocalIp { get; set; }
        public string TrafficServerHostAddress { get; set; }
        public string Firmware { get; set; }
        public string AvailableFirmware { get; set; }
        public DateTime? LicenseExpireTimeLocal { get; set; }
        /// <summary>The Sonos players and Hue bridges on the controller's network, as its d_sonos and d_hue list them.</summary>
        public List<SeedSonos> SonosPlayers { get; set; } = new List<SeedSonos>();
        public List<SeedHueBridge> HueBridges { get; set; } = new List<SeedHueBridge>();
    }

    /// <summary>A Sonos player; sonos_send sets what it plays.</summary>
    public class SeedSonos
    {
        public string HouseId { get; set; }
        public string Ip { get; set; }
        public string Uuid { get; set; }
        public string Source { get; set; }
        public bool Playing { get; set; }
    }

    public class SeedHueBridge
    {
        public string Ip { get; set; }
        public string BridgeId { get; set; }
    }

    public class SeedZone
    {
        public Guid ZoneId { get; set; }
        public string Name { get; set; }
        public Guid? ParentZoneId { get; set; }
        public int? DisplayOrder { get; set; }
        public string DisplayImage { get; set; }
        /// <summary>The text an outside panel shows; none gives 204.</summary>
        public string DisplayText { get; set; }
        /// <summary>A picture file beside site.json; none gives 204.</summary>
        public string Image { get; set; }
        public List<SeedResident> Residents { get; set; } = new List<SeedResident>();
    }

    public class SeedResident
    {
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public UserResidenceRole ResidenceRole { get; set; }
    }

    /// <summary>A controller object: what SSN reports for it.</summary>
    public class SeedObject
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Type { get; set; }
        public bool Enabled { get; set; } = true;
        public int State { get; set; }
        /// <summary>Numbers are doubles, anything else text.</summary>
        public List<object> Values { get; set; } = new List<object>();
    }

    /// <summary>What "new_state id" (or "set_value id args") does: each step writes one slot.</summary>
    public class SeedAction
    {
        public int Id { get; set; }
        public List<SeedStep> Do { get; set; } = new List<SeedStep>();
    }

    /// <summary>
    /// Writes slot Slot of Object from, in this order: Value; the Arg-th argument of set_value; slot
    /// FromSlot of object From, where FromSlotOf names an object whose value is that slot number.
    /// </summary>
    public class SeedStep
    {
        public int Object { get; set; }
        public int Slot { get; set; }
        public double? Value { get; set; }
        public int? Arg { get; set; }
        public int? From { get; set; }
        public int FromSlot { get; set; }
        public int? FromSlotOf { get; set; }
        /// <summary>Writes the object's state instead of a slot.</summary>
        public bool State { get; set; }
    }

    public class SeedRelease
    {
        public string ClientType { get; set; }
        public string Version { get; set; }
        public string File { get; set; }
        public string ChangeLog { get; set; }
        public bool ForceUpdate { get; set; }
    }

    public class TokenRecord
    {
        public Guid Id { get; set; }
        public string Secret { get; set; }
        public Guid? UserId { get; set; }
        public Guid? ClientId { get; set; }
        public CreateTokenRequest Request { get; set; }
        public bool Deleted { get; set; }
    }

    /// <summary>What a client sent: logs, traces, events and status reports, in arrival order.</summary>
    public class ClientRecord
    {
        public Guid ClientId { get; set; }
        public string Kind { get; set; }
        public JToken Body { get; set; }
    }

    public class SiteStore
    {
        public readonly object Sync = new object();
        public SiteSeed Data { get; }
        public string BaseDirectory { get; }
        public Dictionary<Guid, TokenRecord> Tokens { get; } = new Dictionary<Guid, TokenRecord>();
        public List<ClientRecord> ClientRecords { get; } = new List<ClientRecord>();
        /// <summary>Documents written through the generic routes, by collection and key.</summary>
        public Dictionary<string, Dictionary<string, JToken>> Documents { get; } = new Dictionary<string, Dictionary<string, JToken>>();
        public Dictionary<Guid, List<JObject>> ProjectEvents { get; } = new Dictionary<Guid, List<JObject>>();
        public HashSet<Guid> TrialsStarted { get; } = new HashSet<Guid>();
        /// <summary>Support tickets filed, in arrival order.</summary>
        public List<JObject> Tickets { get; } = new List<JObject>();
        /// <summary>Files the clients uploaded to the controller, by the name fwopen gave.</summary>
        public Dictionary<string, byte[]> ControllerFiles { get; } = new Dictionary<string, byte[]>();

        /// <summary>A controller object changed (project, object id, its SSN line).</summary>
        public event Action<Guid, int, string> ObjectChanged;

        /// <summary>A message for the traffic-server links of a project (ALARM, DB:EVENT, PROJECT_MODIFIED...).</summary>
        public event Action<Guid, string> TrafficMessage;

        /// <summary>A message for the traffic-server links of one client device.</summary>
        public event Action<Guid, string> ClientMessage;

        private readonly Dictionary<Guid, Dictionary<int, SeedObject>> _objects;
        private readonly Dictionary<Guid, Dictionary<int, SeedAction>> _actions;

        public SiteStore(string seedFile)
        {
            BaseDirectory = Path.GetDirectoryName(Path.GetFullPath(seedFile));
            Data = JsonConvert.DeserializeObject<SiteSeed>(File.ReadAllText(seedFile));
            foreach (var o in Data.Projects.SelectMany(p => p.Objects))
            {
                o.Values = o.Values.Select(v => v is double || v is long ? Convert.ToDouble(v, CultureInfo.InvariantCulture) : v).ToList();
            }
            _objects = Data.Projects.ToDictionary(p => p.ProjectId, p => p.Objects.ToDictionary(o => o.Id));
            foreach (var collection in Data.Documents)
            {
                Documents[collection.Key] = new Dictionary<string, JToken>(collection.Value);
            }
            _actions = Data.Projects.ToDictionary(p => p.ProjectId, p => p.Actions.ToDictionary(a => a.Id));
        }

        public static string NormalizeMac(string mac) => (mac ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty).ToUpperInvariant();

        public SeedProject Project(Guid id) => Data.Projects.FirstOrDefault(p => p.ProjectId == id);

        public SeedProject ProjectOfZone(Guid zoneId) => Data.Projects.FirstOrDefault(p => p.Zones.Any(z => z.ZoneId == zoneId));

        public SeedProject ProjectOfController(string mac) => Data.Projects.FirstOrDefault(p => p.Controllers.Any(c => NormalizeMac(c.MacAddress) == NormalizeMac(mac)));

        public SeedZone Zone(Guid zoneId) => ProjectOfZone(zoneId)?.Zones.First(z => z.ZoneId == zoneId);

        public SeedClientDevice Device(Guid clientId) => Data.ClientDevices.FirstOrDefault(d => d.ClientId == clientId);

        public SeedUser User(Guid userId) => Data.Users.FirstOrDefault(u => u.UserId == userId);

        /// <summary>The token with this id and secret, unless unknown or deleted.</summary>
        public TokenRecord LiveToken(Guid id, string secret)
        {
            lock (Sync)
            {
                return Tokens.TryGetValue(id, out var token) && !token.Deleted && token.Secret == secret ? token : null;
            }
        }

        public TokenRecord IssueToken(Guid? userId, Guid? clientId, CreateTokenRequest request)
        {
            var token = new TokenRecord
            {
                Id = Guid.NewGuid(),
                Secret = Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24)),
                UserId = userId,
                ClientId = clientId,
                Request = request ?? new CreateTokenRequest(),
            };
            lock (Sync)
            {
                Tokens[token.Id] = token;
            }
            return token;
        }

        /// <summary>Projects a token may reach: a user's own, or a panel's one project.</summary>
        public List<SeedProject> ProjectsOf(TokenRecord token)
        {
            if (token.ClientId is Guid clientId)
            {
                return Data.Projects.Where(p => p.ProjectId == Device(clientId)?.ProjectId).ToList();
            }
            var user = User(token.UserId ?? Guid.Empty);
            return Data.Projects.Where(p => user?.Projects.Contains(p.ProjectId) == true).ToList();
        }

        public void AddClientRecord(Guid clientId, string kind, JToken body)
        {
            lock (Sync)
            {
                ClientRecords.Add(new ClientRecord { ClientId = clientId, Kind = kind, Body = body });
            }
        }

        /// <summary>The version a client last reported, else the one its token was made with.</summary>
        public string ReportedVersion(Guid clientId, TokenRecord token)
        {
            lock (Sync)
            {
                var status = ClientRecords.LastOrDefault(r => r.ClientId == clientId && r.Kind == "status");
                return status?.Body.Value<string>("ClientVersion") ?? token.Request.ClientVersion;
            }
        }

        public void MarkProjectModified(Guid projectId)
        {
            var project = Project(projectId);
            lock (Sync)
            {
                project.LastModifiedTimeUtc = DateTime.UtcNow;
            }
            TrafficMessage?.Invoke(projectId, "PROJECT_MODIFIED " + projectId + " " + project.LastModifiedTimeUtc.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
        }

        /// <summary>Tells the traffic-server links of a panel that its configuration changed.</summary>
        public void SetPanelConfiguration(Guid clientId, WallPanelType panelType, Guid zoneId)
        {
            var device = Device(clientId);
            lock (Sync)
            {
                device.PanelType = panelType;
                device.ZoneId = zoneId;
            }
            ClientMessage?.Invoke(clientId, "CLIENT_DEVICE_CONFIG_MODIFIED");
        }

        /// <summary>Records a project event and sends it to the project's traffic-server links.</summary>
        public JObject AddProjectEvent(Guid projectId, string subject, string text)
        {
            var time = DateTime.UtcNow;
            var item = new JObject { ["EventId"] = Guid.NewGuid().ToString(), ["Subject"] = subject, ["Text"] = text, ["TimestampUtc"] = time };
            lock (Sync)
            {
                if (!ProjectEvents.TryGetValue(projectId, out var list))
                {
                    ProjectEvents[projectId] = list = new List<JObject>();
                }
                list.Add(item);
            }
            var seconds = (long)(time - new DateTime(1980, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            TrafficMessage?.Invoke(projectId, $"DB:EVENT,<t>U{seconds},'{subject}','{text}'");
            return item;
        }

        public JObject Event(Guid eventId)
        {
            lock (Sync)
            {
                return ProjectEvents.Values.SelectMany(l => l).FirstOrDefault(e => e.Value<string>("EventId") == eventId.ToString());
            }
        }

        // ---- Controller objects ----

        public static string Number(double value) => value.ToString("0.0###########", CultureInfo.InvariantCulture);

        /// <summary>
        /// "SSN id name type enabled state values", numbers with a decimal point; a timer's (a
        /// scheduler's) as hex integers: its layout 7, then one packed slot each.
        /// </summary>
        public string StateLine(Guid projectId, int id)
        {
            lock (Sync)
            {
                if (!_objects.TryGetValue(projectId, out var objects) || !objects.TryGetValue(id, out var o))
                {
                    return null;
                }
                var timer = o.Type == (int)ControllerObjectType.Timer;
                var values = o.Values.Select(v => v is double d ? timer ? ((int)d).ToString("X", CultureInfo.InvariantCulture) : Number(d) : "\"" + v + "\"");
                return string.Join(" ", new[] { "SSN", id.ToString(CultureInfo.InvariantCulture), o.Name, o.Type.ToString(CultureInfo.InvariantCulture),
                    o.Enabled ? "1" : "0", o.State.ToString(CultureInfo.InvariantCulture) }.Concat(values));
            }
        }

        /// <summary>
        /// set_value: on an action, runs it with the arguments; on an object, one argument sets its
        /// value and two set slot args[0] to args[1]. A decimal comma is read as a point.
        /// </summary>
        public bool SetValue(Guid projectId, int id, string[] args)
        {
            var values = args.Select(ParseValue).ToArray();
            if (_actions.TryGetValue(projectId, out var actions) && actions.ContainsKey(id))
            {
                return RunAction(projectId, id, values);
            }
            if (values.Length == 1)
            {
                return Write(projectId, id, 0, values[0]);
            }
            return values.Length == 2 && values[0] is double slot && Write(projectId, id, (int)slot, values[1]);
        }

        /// <summary>new_state: runs an action, or sets an object's state.</summary>
        public bool NewState(Guid projectId, int id, int state)
        {
            if (_actions.TryGetValue(projectId, out var actions) && actions.ContainsKey(id))
            {
                return RunAction(projectId, id, new object[0]);
            }
            return Change(projectId, id, o => o.State = state);
        }

        /// <summary>
        /// set_mtimer: writes slot (0-based) of a scheduler from occupied, mode, weekdays and minutes
        /// after midnight, packed as weekdays, minutes, mode and occupied from the high bits down.
        /// </summary>
        public bool SetTimerSlot(Guid projectId, int id, string[] args)
        {
            var n = args.Select(a => int.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : (int?)null).ToArray();
            return n.Length == 5 && n.All(i => i != null) && n[0] >= 0
                && Write(projectId, id, n[0].Value + 1, (double)(n[3].Value << 20 | (n[4].Value & 0xFFF) << 8 | (n[2].Value & 0xF) << 4 | (n[1].Value & 0xF)));
        }

        public bool SetEnable(Guid projectId, int id, bool enabled) => Change(projectId, id, o => o.Enabled = enabled);

        /// <summary>Writes one slot of an object and pushes the change (a measured temperature, an alarm...).</summary>
        public bool Write(Guid projectId, int id, int slot, object value)
        {
            return Change(projectId, id, o =>
            {
                while (o.Values.Count <= slot)
                {
                    o.Values.Add(0.0);
                }
                o.Values[slot] = value;
            });
        }

        public object Read(Guid projectId, int id, int slot)
        {
            lock (Sync)
            {
                return _objects[projectId].TryGetValue(id, out var o) && slot < o.Values.Count ? o.Values[slot] : null;
            }
        }

        private static object ParseValue(string token)
        {
            return double.TryParse(token.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : (object)token.Trim('"');
        }

        private bool RunAction(Guid projectId, int id, object[] args)
        {
            var ok = true;
            foreach (var step in _actions[projectId][id].Do)
            {
                object value = step.Value;
                if (value == null && step.Arg is int arg)
                {
                    value = arg < args.Length ? args[arg] : null;
                }
                if (value == null && step.From is int from)
                {
                    var slot = step.FromSlotOf is int slotOf ? Convert.ToInt32(Read(projectId, slotOf, 0), CultureInfo.InvariantCulture) : step.FromSlot;
                    value = Read(projectId, from, slot);
                }
                ok &= value != null && (step.State
                    ? Change(projectId, step.Object, o => o.State = Convert.ToInt32(value, CultureInfo.InvariantCulture))
                    : Write(projectId, step.Object, step.Slot, value));
            }
            return ok;
        }

        private bool Change(Guid projectId, int id, Action<SeedObject> change)
        {
            lock (Sync)
            {
                if (!_objects.TryGetValue(projectId, out var objects) || !objects.TryGetValue(id, out var o))
                {
                    return false;
                }
                change(o);
            }
            ObjectChanged?.Invoke(projectId, id, StateLine(projectId, id));
            AnnounceAlarm(projectId, id);
            return true;
        }

        /// <summary>
        /// An alarm function's object changed: the project's traffic-server links get ALARM (zone,
        /// type, state), the event and a nudge.
        /// </summary>
        private void AnnounceAlarm(Guid projectId, int id)
        {
            var function = Project(projectId).Functions.FirstOrDefault(f => f.ObjectType == nameof(Alarm) && f.Definition.Value<int>("Id") == id);
            if (function == null || !(Read(projectId, id, 0) is double state))
            {
                return;
            }
            var status = (AlarmStateCodes)(int)state;
            var type = function.Definition.Value<int?>("HealthcareAlarmTypeCode") ?? 0;
            TrafficMessage?.Invoke(projectId, $"ALARM {(int)GuidType.Zone} {function.ZoneId} {type} {(int)status}");
            var item = AddProjectEvent(projectId, function.Name, status.ToString());
            var nudge = new NudgeEventChangedNotification { Message = function.Name + " " + status, NotificationId = item.Value<string>("EventId") };
            TrafficMessage?.Invoke(projectId, nameof(NudgeEventChangedNotification) + " " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(nudge))));
        }
    }
}
