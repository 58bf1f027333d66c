// Stand-in for the cloud web API (https://127.0.0.1:<port>/api/v1/...): the routes of the library's
// generated clients, answered from the shared store. The app's routes have their own handlers;
// the others read and write documents: what a PUT/POST stores, a later GET returns.
using System.Globalization;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Veltelio;
using Veltelio.UnityWebService.Client;

namespace JalreNor.Site
{
    public class Call
    {
        public HttpContext Http { get; set; }
        public SiteStore Store { get; set; }
        public SiteSettings Settings { get; set; }
        public TokenRecord Token { get; set; }
        /// <summary>Route values with "self" resolved to the caller.</summary>
        public Dictionary<string, string> Ids { get; } = new Dictionary<string, string>();
        public SeedUser User { get; set; }
        public Guid ClientId { get; set; }
        public SeedProject Project { get; set; }
        public SeedZone Zone { get; set; }

        public string Query(string name) => Http.Request.Query.TryGetValue(name, out var v) ? v.ToString() : null;

        public async Task<JToken> BodyAsync()
        {
            var text = await new StreamReader(Http.Request.Body, Encoding.UTF8).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
        }

        public async Task<T> BodyAsync<T>() => (await BodyAsync() ?? new JObject()).ToObject<T>();

        /// <summary>A document collection's name: the route with its resolved ids.</summary>
        public string Collection(string route) => Ids.Aggregate(route, (r, id) => r.Replace("{" + id.Key + "}", id.Value));

        public string Key(string[] keys) => string.Join("&", keys.Select(k => k + "=" + Query(k)));
    }

    public static class WebApi
    {
        private enum Auth { Token, None, Application }

        private static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

        private static IResult Status(int code, string text = null) => text == null ? Results.StatusCode(code) : Results.Text(text, statusCode: code);

        private static readonly IResult NoContent = Status(204);
        private static readonly IResult NotFound = Status(404, "Not found");

        public static void Map(WebApplication app, SiteStore store, SiteSettings settings)
        {
            void On(string verb, string route, Func<Call, Task<IResult>> handler, Auth auth = Auth.Token)
            {
                app.MapMethods("/api/" + route, new[] { verb }, async (HttpContext http) =>
                {
                    var call = new Call { Http = http, Store = store, Settings = settings };
                    return Authenticate(call, auth) ?? Resolve(call) ?? await handler(call);
                });
            }

            void Sync(string verb, string route, Func<Call, IResult> handler, Auth auth = Auth.Token) => On(verb, route, c => Task.FromResult(handler(c)), auth);

            // ---- Generic document routes ----
            JToken Read(string collection, string key)
            {
                lock (store.Sync)
                {
                    return store.Documents.TryGetValue(collection, out var docs) && docs.TryGetValue(key, out var doc) ? doc : null;
                }
            }
            void Write(string collection, string key, JToken doc)
            {
                lock (store.Sync)
                {
                    if (!store.Documents.TryGetValue(collection, out var docs))
                    {
                        store.Documents[collection] = docs = new Dictionary<string, JToken>();
                    }
                    docs[key] = doc;
                }
            }
            JArray All(string collection)
            {
                lock (store.Sync)
                {
                    return new JArray(store.Documents.TryGetValue(collection, out var docs) ? docs.Values.ToArray() : new object[0]);
                }
            }
            // GET one document, else the empty answer.
            void Doc(string route, string empty, params string[] keys) =>
                Sync("GET", route, c => Json(Read(c.Collection(route), c.Key(keys)) ?? JToken.Parse(empty)));
            // PUT/POST stores the body, or the query when there is none, under the collection's key.
            void Save(string verb, string route, string collection, params string[] keys) =>
                On(verb, route, async c =>
                {
                    var body = await c.BodyAsync() ?? JObject.FromObject(c.Http.Request.Query.ToDictionary(q => q.Key, q => q.Value.ToString()));
                    Write(c.Collection(collection ?? route), keys.Length == 0 && collection == null ? string.Empty : c.Key(keys), body);
                    return NoContent;
                });
            // GET every document of a collection.
            void List(string route, string collection) => Sync("GET", route, c => Json(All(c.Collection(collection))));
            // POST adds an item under a new number (its idName), DELETE ?idName= removes it.
            long lastNumber = 0;
            void Numbered(string postRoute, string listRoute, string deleteRoute, string collection, string idName)
            {
                On("POST", postRoute, async c =>
                {
                    var item = await c.BodyAsync() as JObject ?? new JObject();
                    var id = Interlocked.Increment(ref lastNumber);
                    item[idName] = id;
                    Write(c.Collection(collection), id.ToString(CultureInfo.InvariantCulture), item);
                    return NoContent;
                });
                List(listRoute, collection);
                Sync("DELETE", deleteRoute, c =>
                {
                    lock (store.Sync)
                    {
                        return store.Documents.TryGetValue(c.Collection(collection), out var docs) && docs.Remove(c.Query(idName) ?? string.Empty) ? NoContent : NotFound;
                    }
                });
            }

            // ---- Tokens ----
            On("POST", "v1/tokens", async c =>
            {
                if (!TryScheme(c.Http, "Basic", out var credentials) || credentials.IndexOf(':') < 0)
                {
                    return Status(401, "Credentials missing");
                }
                var name = credentials.Substring(0, credentials.IndexOf(':'));
                var password = credentials.Substring(name.Length + 1);
                var site = name.Contains('/') ? name.Substring(0, name.IndexOf('/')) : null;
                name = site == null ? name : name.Substring(site.Length + 1);
                if (name.Contains('|'))
                {
                    return Status(403, "Impersonation is not allowed");
                }
                var user = store.Data.Users.FirstOrDefault(u => string.Equals(u.Username, name, StringComparison.OrdinalIgnoreCase) && u.Password == password
                    && (string.IsNullOrWhiteSpace(site) || string.Equals(u.Site, site, StringComparison.OrdinalIgnoreCase)));
                if (user == null)
                {
                    return Status(401, "Wrong username or password");
                }
                var token = store.IssueToken(user.UserId, null, await c.BodyAsync<CreateTokenRequest>());
                return Json(new CreateTokenResponse { TokenId = token.Id, TokenSecret = token.Secret });
            }, Auth.None);

            On("POST", "v1/tokens/clientdevice", async c =>
            {
                var device = TryScheme(c.Http, "clientdevice", out var mac)
                    ? store.Data.ClientDevices.FirstOrDefault(d => SiteStore.NormalizeMac(d.Mac) == SiteStore.NormalizeMac(mac)) : null;
                if (device == null)
                {
                    return Status(401, "Unknown client device");
                }
                lock (store.Sync)
                {
                    if (store.Tokens.Values.Any(t => t.ClientId == device.ClientId && !t.Deleted))
                    {
                        return Status(400, "Client device already has a token");
                    }
                }
                var token = store.IssueToken(null, device.ClientId, await c.BodyAsync<CreateTokenRequest>());
                return Json(new CreateTokenResponse { TokenId = token.Id, TokenSecret = token.Secret });
            }, Auth.None);

            Sync("DELETE", "v1/tokens/{token}", c =>
            {
                var token = store.Tokens[Guid.Parse(c.Ids["token"])];
                if (token.UserId != c.Token.UserId || token.ClientId != c.Token.ClientId)
                {
                    return Status(403, "Not your token");
                }
                token.Deleted = true;
                return NoContent;
            });

            // ---- Clients ("self" is the caller's panel, or the token's own client) ----
            foreach (var (route, kind) in new[] { ("logs", "log"), ("telemetry/traces", "trace"), ("telemetry/events", "event") })
            {
                On("POST", "v1/clients/{client}/" + route, async c =>
                {
                    store.AddClientRecord(c.ClientId, kind, await c.BodyAsync());
                    return NoContent;
                });
            }
            foreach (var verb in new[] { "POST", "PUT" })
            {
                On(verb, "v1/clients/{client}/status", async c =>
                {
                    store.AddClientRecord(c.ClientId, "status", await c.BodyAsync());
                    return NoContent;
                });
            }
            Sync("GET", "v1/clients/{client}/device", c =>
            {
                var device = store.Device(c.ClientId);
                return device == null ? NotFound : Json(new GetClientDeviceDetailsResponse
                {
                    ZoneId = device.ZoneId,
                    WallPanelConfig = new WallPanelConfig { ProjectId = device.ProjectId, PanelType = device.PanelType },
                });
            });
            On("PUT", "v1/clients/{client}/device", async c =>
            {
                var device = store.Device(c.ClientId);
                if (device == null)
                {
                    return NotFound;
                }
                var update = await c.BodyAsync<UpdateClientDeviceRequest>();
                device.Name = update.Name ?? device.Name;
                device.PhoneNumber = update.PhoneNumber ?? device.PhoneNumber;
                return NoContent;
            });
            Sync("GET", "v1/clients/{client}/configuration", c => Json(new GetClientConfigurationResponse
            {
                TelemetryConfig = new Veltelio.UnityWebService.Client.TelemetryConfig { ComponentName = c.Token.Request.ClientType },
                SipServerConfig = new SipServerClientConfig { Enabled = Read(c.Collection("clients/{client}/sip"), string.Empty) != null },
            }));
            Sync("GET", "v1/clients/{client}/softwareupdate", c =>
            {
                var release = store.Data.Releases.FirstOrDefault(r => string.Equals(r.ClientType, c.Token.Request.ClientType, StringComparison.OrdinalIgnoreCase));
                if (release == null)
                {
                    return NoContent;
                }
                var file = new FileInfo(Path.Combine(store.BaseDirectory, release.File));
                var reported = store.ReportedVersion(c.ClientId, c.Token);
                var newer = !Version.TryParse(reported, out var current) || new Version(release.Version) > current;
                return Json(new GetClientSoftwareUpdateResponse
                {
                    LatestVersion = release.Version,
                    ShouldUpdate = newer,
                    ForceUpdate = newer && release.ForceUpdate,
                    UpdateUrl = "https://127.0.0.1:" + settings.WebPort + "/downloads/" + file.Name,
                    UpdateFileTimeUtc = file.LastWriteTimeUtc,
                    FileSizeBytes = file.Length,
                    ChangeLog = release.ChangeLog,
                });
            });
            app.MapGet("/downloads/{name}", (string name) =>
            {
                var release = store.Data.Releases.FirstOrDefault(r => Path.GetFileName(r.File) == name);
                return release == null ? NotFound : Results.Bytes(File.ReadAllBytes(Path.Combine(store.BaseDirectory, release.File)), "application/vnd.android.package-archive");
            });
            Sync("POST", "v1/clients/{client}/sip", c =>
            {
                var registration = new RegisterClientForSipResponse
                {
                    DeviceName = store.Device(c.ClientId)?.Name ?? c.Token.Request.DeviceName,
                    DeviceSecret = Guid.NewGuid().ToString("N"),
                    SipDeviceId = c.ClientId.ToString(),
                    SipDevicePassword = Guid.NewGuid().ToString("N"),
                    SipServerHost = "127.0.0.1",
                    SipServerPort = 5060,
                    Transport = SipTransport.Udp,
                };
                Write(c.Collection("clients/{client}/sip"), string.Empty, JObject.FromObject(registration));
                return Json(registration);
            });
            Sync("DELETE", "v1/clients/{client}/sip", c =>
            {
                lock (store.Sync)
                {
                    return store.Documents.Remove(c.Collection("clients/{client}/sip")) ? NoContent : NotFound;
                }
            });
            Save("PUT", "v1/clients/{client}/siteselection", null);
            Save("POST", "v1/clients/{client}/pushnotification", null);
            On("PUT", "v1/clients/{client}/eventreceived", async c =>
            {
                store.AddClientRecord(c.ClientId, "eventreceived", await c.BodyAsync());
                return NoContent;
            });

            // ---- Users ----
            Sync("GET", "v1/users/{user}", c => c.User == null ? NotFound : Json(new GetUserDetailsResponse
            {
                UserId = c.User.UserId,
                Name = c.User.Name,
                Username = c.User.Username,
                EmailAddress = c.User.EmailAddress,
                LanguageCode = c.User.LanguageCode,
                PhoneNumber = c.User.PhoneNumber,
                BillingAddress = c.User.Address,
                Residences = store.Data.Projects.SelectMany(p => p.Zones.Where(z => z.Residents.Any(r => r.UserId == c.User.UserId))
                    .Select(z => new UserResidenceItem { ZoneId = z.ZoneId, Name = z.Name, SiteId = Site(store, p.Site)?.SiteId ?? Guid.Empty })).ToList(),
            }));
            Sync("GET", "v1/users/{user}/projects", c =>
            {
                var siteId = c.Query("siteId");
                var site = string.IsNullOrEmpty(siteId) || siteId == "self" ? null : Site(store, siteId);
                var projects = (c.User != null && c.User.UserId != c.Token.UserId ? new List<SeedProject>() : store.ProjectsOf(c.Token))
                    .Where(p => site == null || string.Equals(p.Site, site.Name, StringComparison.OrdinalIgnoreCase))
                    .Where(p => c.Query("installerProjectsOnly") != "true");
                return Json(new GetUserProjectsResponse { Projects = projects.Select(p => Details(store, p, c.Query("include"))).ToList() });
            });
            On("PUT", "v1/users/{user}/address", async c =>
            {
                c.User.Address = await c.BodyAsync<UserAddressDto>();
                return NoContent;
            });
            Sync("PUT", "v1/users/{user}/phonenumber", c => { c.User.PhoneNumber = c.Query("phoneNumber"); return NoContent; });
            Sync("PUT", "v1/users/{user}/name", c => { c.User.Name = c.Query("name"); return NoContent; });
            Sync("PUT", "v1/users/{user}/email", c => { c.User.EmailAddress = c.Query("email"); return NoContent; });
            On("PUT", "v1/users/{user}/password", async c =>
            {
                var change = await c.BodyAsync<UpdateUserPasswordRequest>();
                if (change.OldPassword != c.User.Password || string.IsNullOrEmpty(change.NewPassword))
                {
                    return Status(400, "Wrong password");
                }
                c.User.Password = change.NewPassword;
                return NoContent;
            });
            Doc("v1/users/{user}/availability", "{}");
            Save("PUT", "v1/users/{user}/availability", null);
            Doc("v1/users/{user}/residentrelativenotificationrule", "{}", "residentId");
            Save("PUT", "v1/users/{user}/residentrelativenotificationrule", "v1/users/{user}/residentrelativenotificationrule", "residentId");
            foreach (var route in new[] { "siteinfo", "siteemployees", "siteresidents", "siteactions", "indoorposition" })
            {
                Doc("v1/users/{user}/" + route, "{}");
            }
            Doc("v1/users/mysiteinfo", "{}");
            Doc("v1/users/{user}/residentrelatives", "[]", "residentUserId");
            Doc("v1/users/{user}/residentcalloptions", "[]", "residentUserId");

            // ---- Projects ----
            Sync("GET", "v1/projects/{project}", c => Json(Details(store, c.Project, c.Query("include"))));
            Sync("GET", "v1/projects/{project}/functions", c =>
            {
                var zoneId = Guid.TryParse(c.Query("zoneId"), out var z) ? z : (Guid?)null;
                return Json(new GetProjectFunctionsResponse { Functions = c.Project.Functions.Where(f => zoneId == null || f.ZoneId == null || f.ZoneId == zoneId).ToList() });
            });
            Sync("GET", "v1/projects/{project}/devices", c => Json(new GetDevicesResponse { Devices = c.Project.Devices, TotalCnt = c.Project.Devices.Count, FilteredCnt = c.Project.Devices.Count }));
            Sync("GET", "v1/projects/{project}/files/{file}", c =>
                c.Project.Files.TryGetValue(c.Ids["file"], out var path) ? Results.Bytes(File.ReadAllBytes(Path.Combine(store.BaseDirectory, path))) : NotFound);
            Doc("v1/projects/{project}/setup", "{\"MediaDevices\":[]}");
            On("PUT", "v1/projects/{project}/setup", async c =>
            {
                Write(c.Collection("v1/projects/{project}/setup"), string.Empty, await c.BodyAsync());
                store.MarkProjectModified(c.Project.ProjectId);
                return Json(new UpdateProjectResultDto());
            });
            On("PUT", "v1/projects/{project}/preferences", async c =>
            {
                var preferences = await c.BodyAsync<ProjectPreferences>();
                c.Project.Preferences = preferences;
                store.MarkProjectModified(c.Project.ProjectId);
                return NoContent;
            });
            Sync("POST", "v1/projects/{project}/build", c => { store.MarkProjectModified(c.Project.ProjectId); return NoContent; });
            Sync("GET", "v1/projects/{project}/events", c =>
            {
                var from = DateTime.TryParse(c.Query("startTime"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var s) ? s : DateTime.MinValue;
                var to = DateTime.TryParse(c.Query("endTime"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var e) ? e : DateTime.MaxValue;
                lock (store.Sync)
                {
                    var events = (store.ProjectEvents.TryGetValue(c.Project.ProjectId, out var list) ? list : new List<JObject>())
                        .Select(i => i.ToObject<ProjectEventItem>()).Where(i => i.TimestampUtc >= from && i.TimestampUtc <= to)
                        .Skip(int.TryParse(c.Query("skip"), out var skip) ? skip : 0).Take(int.TryParse(c.Query("take"), out var take) ? take : int.MaxValue);
                    return Json(new GetProjectEventsResponse { Events = events.ToList() });
                }
            });
            Doc("v1/projects/{project}/eventparameters", "{}");
            Doc("v1/projects/{project}/metrics", "[]");
            Doc("v1/projects/{project}/metricsvalues", "[]");
            Save("PUT", "v1/projects/{project}/userprojectroles", "v1/projects/{project}/userprojectroles", "userId");
            List("v1/projects/{project}/usersprojectroles", "v1/projects/{project}/userprojectroles");
            Numbered("v1/projects/{project}/userinvitation", "v1/projects/{project}/userinvitations", "v1/projects/{project}/userinvitation", "projects/{project}/invitations", "invitationId");

            // Subscriptions: the account is unpaid and has no products to buy; a trial runs only
            // once a caller starts it.
            Sync("GET", "v1/projects/{project}/subscriptionoptions", c => Json(new GetSubscriptionOptionsResponse { Options = new List<SubscriptionProduct>() }));
            Sync("POST", "v1/projects/{project}/subscription", c => Status(404, "Unknown product"));
            Sync("GET", "v1/projects/{project}/controllers/{controller}/subscriptions/products", c => Json(new GetSubscriptionOptionsResponse { Options = new List<SubscriptionProduct>() }));
            Sync("POST", "v1/projects/{project}/controllers/{controller}/subscriptions/{product}", c => Status(404, "Unknown product"));
            Sync("POST", "v1/projects/{project}/trialsubscription", c =>
            {
                lock (store.Sync)
                {
                    if (!store.TrialsStarted.Add(c.Project.ProjectId))
                    {
                        return Status(400, "Trial already started");
                    }
                    c.Project.Controllers.ForEach(k => k.LicenseExpireTimeLocal = DateTime.Now.AddDays(30));
                }
                store.MarkProjectModified(c.Project.ProjectId);
                return NoContent;
            });

            // ---- Zones ----
            Sync("GET", "v1/zones/{zone}", c => Json(new GetZoneDetailsResponse { Name = c.Zone.Name }));
            Sync("GET", "v1/zones/{zone}/image", c => c.Zone.Image == null ? NoContent
                : Results.Bytes(File.ReadAllBytes(Path.Combine(store.BaseDirectory, c.Zone.Image)), c.Zone.Image.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg"));
            Sync("GET", "v1/zones/{zone}/displayinformation", c => string.IsNullOrEmpty(c.Zone.DisplayText) ? NoContent : Json(c.Zone.DisplayText));
            Sync("GET", "v1/zones/{zone}/residents", c => c.Zone.Residents.Count == 0 ? NoContent
                : Json(c.Zone.Residents.Select(r => new GetZoneResidentItem { Name = r.Name, ResidenceRole = r.ResidenceRole }).ToList()));
            Sync("DELETE", "v1/zones/{zone}/resident", c => c.Zone.Residents.RemoveAll(r => r.UserId.ToString() == c.Query("userId")) > 0 ? NoContent : NotFound);
            Doc("v1/zones/{zone}/calloptions", "[]");
            Save("PUT", "v1/zones/{zone}/residentseventnotification", "v1/zones/{zone}/residentseventnotification", "role");
            List("v1/zones/{zone}/residentseventnotifications", "v1/zones/{zone}/residentseventnotification");
            Numbered("v1/zones/{zone}/userinvitation", "v1/zones/{zone}/userinvitations", "v1/zones/{zone}/userinvitation", "zones/{zone}/invitations", "invitationId");

            // ---- Devices (the project's devices) ----
            Sync("GET", "v1/devices/{device}", c => Json(Read(c.Collection("devices/{device}/user"), string.Empty) ?? new JObject { ["DeviceId"] = c.Ids["device"] }));
            Sync("POST", "v1/devices/{device}/user", c =>
            {
                var owner = Read(c.Collection("devices/{device}/user"), string.Empty);
                if (owner != null && owner.Value<string>("UserId") != c.Query("userId") && c.Query("allowReassign") != "true")
                {
                    return Status(409, "Device belongs to another user");
                }
                Write(c.Collection("devices/{device}/user"), string.Empty, new JObject { ["DeviceId"] = c.Ids["device"], ["UserId"] = c.Query("userId") });
                return NoContent;
            });
            Sync("DELETE", "v1/devices/{device}/user", c =>
            {
                lock (store.Sync)
                {
                    var owner = Read(c.Collection("devices/{device}/user"), string.Empty);
                    return owner?.Value<string>("UserId") == c.Query("userId") && store.Documents.Remove(c.Collection("devices/{device}/user")) ? NoContent : NotFound;
                }
            });
            // A camera's pictures: all of them as a zip, one by name ("last" the newest), and a
            // list of those taken in a time range. The stand-in keeps no smaller copies, so a
            // thumbnail is the picture itself.
            List<FileInfo> Pictures(Call c) => store.Data.Projects.SelectMany(p => p.Pictures).Where(d => d.Key.ToString() == c.Ids["device"])
                .SelectMany(d => d.Value).Select(f => new FileInfo(Path.Combine(store.BaseDirectory, f))).ToList();
            IResult Picture(Call c)
            {
                var pictures = Pictures(c);
                var file = c.Ids["file"] == "last" ? pictures.LastOrDefault() : pictures.FirstOrDefault(f => f.Name == c.Ids["file"]);
                return file == null ? NotFound : Results.Bytes(File.ReadAllBytes(file.FullName), "image/png");
            }
            Sync("GET", "v1/devices/{device}/pictures", c =>
            {
                var zip = new MemoryStream();
                using (var archive = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
                {
                    Pictures(c).ForEach(f => System.IO.Compression.ZipFileExtensions.CreateEntryFromFile(archive, f.FullName, f.Name));
                }
                return Results.Bytes(zip.ToArray(), "application/zip");
            });
            Sync("GET", "v1/devices/{device}/pictures/{file}", Picture);
            Sync("GET", "v1/devices/{device}/pictures/{file}/thumbnail", Picture);
            Sync("GET", "v1/devices/{device}/picturelist", c =>
            {
                var from = DateTime.TryParse(c.Query("fromUtc"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var f) ? f : DateTime.MinValue;
                var to = DateTime.TryParse(c.Query("toUtc"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var t) ? t : DateTime.MaxValue;
                return Json(new JObject { ["Files"] = JArray.FromObject(Pictures(c).Where(p => p.LastWriteTimeUtc >= from && p.LastWriteTimeUtc <= to)
                    .Select(p => new { p.Name, TimestampUtc = p.LastWriteTimeUtc, Size = p.Length })) });
            });

            // ---- Controllers ----
            Sync("GET", "v1/controllers/{controller}", c =>
            {
                var k = Controller(store, c.Ids["controller"]);
                return Json(new GetControllerDetailsResponse { ControllerId = k.ControllerId, MacAddress = k.MacAddress });
            });
            Sync("GET", "v1/controllers/{controller}/firmware", c =>
            {
                var k = Controller(store, c.Ids["controller"]);
                var state = Read(c.Collection("controllers/{controller}/firmware"), string.Empty)?.ToObject<FirmwareUpdateStatus>();
                return Json(new GetControllerFirmwareResponse
                {
                    AvailableVersion = k.AvailableFirmware,
                    UpdateAdvice = k.Firmware == k.AvailableFirmware ? FirmwareUpdateAdvice.NotNeeded : FirmwareUpdateAdvice.Recommended,
                    UpdateStatus = state ?? new FirmwareUpdateStatus { State = FirmwareUpdateState.NotStarted },
                });
            });
            Sync("PUT", "v1/controllers/{controller}/firmware", c =>
            {
                var k = Controller(store, c.Ids["controller"]);
                if (c.Query("version") != k.AvailableFirmware)
                {
                    return Status(400, "No such firmware version");
                }
                k.Firmware = k.AvailableFirmware;
                Write(c.Collection("controllers/{controller}/firmware"), string.Empty, JObject.FromObject(new FirmwareUpdateStatus { State = FirmwareUpdateState.CompleteSuccess, UpdateProgress = 100 }));
                return NoContent;
            });

            // ---- Sites, events, calls, traffic servers, documentation ----
            Sync("GET", "v1/sites/{site}", c => Json(Site(store, c.Ids["site"])));
            Sync("GET", "v1/sites/{site}/devices", c =>
            {
                var devices = SiteProjects(store, c.Ids["site"]).SelectMany(p => p.Devices).ToList();
                return Json(new GetDevicesResponse { Devices = devices, TotalCnt = devices.Count, FilteredCnt = devices.Count });
            });
            Sync("GET", "v1/sites/{site}/zones", c => Json(new JObject { ["Zones"] = JArray.FromObject(SiteProjects(store, c.Ids["site"]).SelectMany(p => p.Zones).Select(ZoneItem)) }));
            Sync("GET", "v1/events/active", c => Json(new JObject { ["Alarms"] = JArray.FromObject(store.ProjectsOf(c.Token).SelectMany(p => p.Functions
                .Where(f => f.ObjectType == nameof(Alarm) && store.Read(p.ProjectId, f.Definition.Value<int>("Id"), 0) is double v && v != 0)
                .Select(f => new { f.ZoneId, TypeCode = f.Definition.Value<int?>("HealthcareAlarmTypeCode") ?? 0, StateCode = (int)(double)store.Read(p.ProjectId, f.Definition.Value<int>("Id"), 0) }))) }));
            Sync("GET", "v1/events/{site}/sitehistoricevents", c =>
            {
                lock (store.Sync)
                {
                    return Json(new JObject { ["Events"] = new JArray(SiteProjects(store, c.Ids["site"]).SelectMany(p => store.ProjectEvents.TryGetValue(p.ProjectId, out var l) ? l : new List<JObject>())) });
                }
            });
            Doc("v1/events/{site}/sitejournalconfig", "[]");
            Doc("v1/events/{site}/siteeventconfig", "{}");
            Sync("GET", "v1/events/{event}", c => Json(store.Event(Guid.Parse(c.Ids["event"]))));
            Doc("v1/events/{event}/rulesdescription", "{}");
            Numbered("v1/events/{event}/journalentry", "v1/events/{event}/journal", "v1/events/{event}/journalentry", "events/{event}/journal", "entryId");
            On("POST", "v1/calls", async c =>
            {
                var call = new CreateCallResponse { CallId = Guid.NewGuid() };
                var request = await c.BodyAsync() as JObject ?? new JObject();
                request["CallId"] = call.CallId;
                Write("calls", call.CallId.ToString(), request);
                return Json(call);
            });
            Sync("DELETE", "v1/calls/{call}", c =>
            {
                lock (store.Sync)
                {
                    return store.Documents["calls"].Remove(c.Ids["call"]) ? NoContent : NotFound;
                }
            });
            On("POST", "v1/sipcalls/sipsession", async c =>
            {
                var session = await c.BodyAsync() as JObject ?? new JObject();
                Write("sipsessions", Guid.NewGuid().ToString(), session);
                return Json(session);
            });
            Sync("GET", "v1/trafficservers", c => Json(new JObject { ["TrafficServers"] = new JArray(new JObject { ["Host"] = "127.0.0.1", ["Port"] = settings.TrafficServerPort }) }));
            // Public documentation, asked for with the application scheme.
            Sync("GET", "v1/server/documentation", c => store.Data.Documentation.TryGetValue(c.Query("what") + "/" + c.Query("language"), out var text) ? Json(text) : NotFound, Auth.Application);
        }

        private static bool TryScheme(HttpContext http, string scheme, out string decoded)
        {
            decoded = null;
            var header = http.Request.Headers.Authorization.ToString();
            if (!header.StartsWith(scheme + " ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            try
            {
                decoded = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(scheme.Length + 1).Trim()));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static IResult Authenticate(Call c, Auth auth)
        {
            if (auth == Auth.None || (auth == Auth.Application && TryScheme(c.Http, "application", out _)))
            {
                return null;
            }
            if (TryScheme(c.Http, "Token", out var pair) && pair.IndexOf(':') > 0 && Guid.TryParse(pair.Substring(0, pair.IndexOf(':')), out var id))
            {
                c.Token = c.Store.LiveToken(id, pair.Substring(pair.IndexOf(':') + 1));
            }
            return c.Token == null ? Status(401, "Invalid token") : null;
        }

        /// <summary>Resolves "self" and checks every id in the route: 404 when unknown, 403 when out of reach.</summary>
        private static IResult Resolve(Call c)
        {
            var store = c.Store;
            foreach (var (name, raw) in c.Http.GetRouteData().Values.Select(v => (v.Key, v.Value?.ToString())))
            {
                var value = raw;
                var guid = Guid.TryParse(raw, out var g) ? g : Guid.Empty;
                bool known;
                switch (name)
                {
                    case "user":
                        c.User = raw == "self" ? store.User(c.Token.UserId ?? Guid.Empty) : store.User(guid);
                        value = c.User?.UserId.ToString() ?? raw;
                        // A panel's "self" is no user, but it has projects.
                        known = c.User != null || (raw == "self" && c.Http.Request.Path.Value.EndsWith("/projects", StringComparison.Ordinal));
                        break;
                    case "client":
                        c.ClientId = raw == "self" ? c.Token.ClientId ?? c.Token.Id : guid;
                        value = c.ClientId.ToString();
                        lock (store.Sync)
                        {
                            known = store.Device(c.ClientId) != null || store.Tokens.ContainsKey(c.ClientId);
                        }
                        break;
                    case "project":
                        c.Project = store.Project(guid);
                        known = c.Project != null;
                        if (known && !store.ProjectsOf(c.Token).Contains(c.Project))
                        {
                            return Status(403, "No access to this project");
                        }
                        break;
                    case "zone":
                        c.Zone = store.Zone(guid);
                        known = c.Zone != null;
                        if (known && !store.ProjectsOf(c.Token).Contains(store.ProjectOfZone(guid)))
                        {
                            return Status(403, "No access to this zone");
                        }
                        break;
                    case "device":
                        var device = store.Data.Projects.SelectMany(p => p.Devices).FirstOrDefault(d => d.DeviceId.ToString() == raw || d.Serial == raw);
                        known = device != null;
                        value = device?.DeviceId.ToString();
                        break;
                    case "controller":
                        var controller = Controller(store, raw);
                        known = controller != null;
                        value = controller?.ControllerId.ToString();
                        break;
                    case "site":
                        var site = raw == "self" ? Site(store, c.Token.UserId is Guid u ? store.User(u)?.Site : store.Project(store.Device(c.Token.ClientId ?? Guid.Empty)?.ProjectId ?? Guid.Empty)?.Site) : Site(store, raw);
                        known = site != null;
                        value = site?.SiteId.ToString();
                        break;
                    case "event":
                        known = store.Event(guid) != null;
                        break;
                    case "call":
                        lock (store.Sync)
                        {
                            known = store.Documents.TryGetValue("calls", out var calls) && calls.ContainsKey(raw);
                        }
                        break;
                    case "token":
                        lock (store.Sync)
                        {
                            known = store.Tokens.TryGetValue(guid, out var token) && !token.Deleted;
                        }
                        break;
                    default:
                        known = true;
                        break;
                }
                if (!known)
                {
                    return NotFound;
                }
                c.Ids[name] = value;
            }
            return null;
        }

        private static SeedSite Site(SiteStore store, string idOrName) =>
            store.Data.Sites.FirstOrDefault(s => s.SiteId.ToString() == idOrName || string.Equals(s.Name, idOrName, StringComparison.OrdinalIgnoreCase));

        private static IEnumerable<SeedProject> SiteProjects(SiteStore store, string siteId) =>
            store.Data.Projects.Where(p => string.Equals(p.Site, Site(store, siteId)?.Name, StringComparison.OrdinalIgnoreCase));

        private static SeedController Controller(SiteStore store, string idOrMac) =>
            store.Data.Projects.SelectMany(p => p.Controllers).FirstOrDefault(k => k.ControllerId.ToString() == idOrMac || SiteStore.NormalizeMac(k.MacAddress) == SiteStore.NormalizeMac(idOrMac));

        private static ProjectZone ZoneItem(SeedZone z) => new ProjectZone
        {
            ZoneId = z.ZoneId, Name = z.Name, ParentZoneId = z.ParentZoneId, DisplayOrder = z.DisplayOrder, DisplayImage = z.DisplayImage,
        };

        /// <summary>A project's details; "controllers", "zones", "preferences" and "CustomTiles" in include add those parts.</summary>
        private static GetProjectDetailsResponse Details(SiteStore store, SeedProject p, string include)
        {
            var parts = (include ?? string.Empty).ToLowerInvariant().Split(',').Select(s => s.Trim()).ToList();
            return new GetProjectDetailsResponse
            {
                ProjectId = p.ProjectId,
                Name = p.Name,
                LastModifiedTimeUtc = p.LastModifiedTimeUtc,
                YrWeatherUrl = p.YrWeatherUrl,
                ZoneId = p.Zones.FirstOrDefault(z => z.ParentZoneId == null)?.ZoneId,
                RebuildAdvice = ProjectRebuildAdvice.NotNeeded,
                Controllers = parts.Any(s => s.StartsWith("controllers")) ? p.Controllers.Select(k => new ProjectController
                {
                    ControllerId = k.ControllerId, MacAddress = k.MacAddress, SerialNumber = k.SerialNumber, LocalIp = k.LocalIp, PublicIp = k.PublicIp,
                    TrafficServerHostAddress = k.TrafficServerHostAddress, LicenseExpireTimeLocal = k.LicenseExpireTimeLocal,
                }).ToList() : null,
                Zones = parts.Contains("zones") ? p.Zones.Select(ZoneItem).ToList() : null,
                Preferences = parts.Contains("preferences") ? p.Preferences : null,
                CustomTiles = parts.Contains("customtiles") ? new List<CustomTileDto>() : null,
            };
        }
    }
}
