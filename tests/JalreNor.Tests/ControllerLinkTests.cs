/*
 * Tests the controller client and the traffic-server client against an in-process Site, so each
 * test starts its own `SiteHost`, gets a token through `Seed`, builds a client and waits with
 * `Seed.Eventually` for pushed state. The shared path is `LoadRoomAsync`, which loads the room's
 * objects over the web part, then `SubscribeAsync`, which hangs a repository on the client and
 * waits until every object has data. Changes from the controller side are made by writing into
 * `site.Store`, which pushes them down the open links. Other tests cover refusals,
 * `MultiplexingControllerClient` states, discovery, and concurrent registration and connects.
 * Being in the "Site" collection, these tests do not run in parallel with each other, so the
 * static state they touch (`ControllerDiscovery`, `ProjectData.Global`) is not raced.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using JalreNor.Site;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;
using State = Veltelio.ControllerClient.ControllerClientConnectionState;

namespace JalreNor.Tests
{
    /// <summary>The controller and traffic-server links against the Site.</summary>
    [Collection("Site")]
    public class ControllerLinkTests
    {
        /// <summary>
        /// Connects to a fixed loopback port 10023 with Windows-1252 text; `parser`, when given,
        /// replaces the client's default message parsing.
        /// </summary>
        private static ControllerClient NewControllerClient(IMessageParser parser = null) =>
            new ControllerClient("127.0.0.1", new[] { 10023 }, Encoding.GetEncoding(1252), false, null, parser);

        /// <summary>The room's objects as the project's functions define them, loaded from the Site.</summary>
        private static async Task<List<ControllerObject>> LoadRoomAsync(SiteHost site)
        {
            // The user token goes to the web client, so the project list is that user's; `Single`
            // fails the test unless exactly one project comes back.
            var token = await Seed.UserTokenAsync(site);
            using var web = Seed.WebClientFor(token);
            var project = (await web.AppUsersClient.GetProjectsAsync(token.Site)).Single();
            // The details call is awaited before the room's zone is read from the same `project`
            // instance.
            await web.AppProjectsClient.GetProjectDetailsAsync(project, Seed.RoomId);
            return project.Zones[Seed.RoomId].ControllerObjects.ToList();
        }

        private static async Task<ControllerObjectsRepository> SubscribeAsync(ControllerClient client, IEnumerable<ControllerObject> objects)
        {
            // Every subscription message the repository makes goes out through this client's
            // `WriteMessage`.
            var repository = new ControllerObjectsRepository(m => client.WriteMessage(m));
            // The repository is attached before the link is awaited.
            client.Objects = repository;
            // Registering is delayed until the link is Connected.
            await Seed.Eventually(() => client.ConnectionState == State.Connected);
            foreach (var o in objects)
            {
                // Objects are subscribed one at a time, each awaited before the next.
                await repository.RegisterAndSubscribeToObjectAsync(o);
            }
            // Waits until every object carries the Received flag, so callers can read values as
            // soon as this returns.
            await Seed.Eventually(() => objects.All(o => o.DataState.HasFlag(ControllerObjectDataState.Received)));
            return repository;
        }

        [Fact]
        public async Task ControllerReadsAndSetsTheRoomsObjects()
        {
            await using var site = await SiteHost.StartAsync();
            var room = await LoadRoomAsync(site);
            var light = room.OfType<OnOffSwitch>().Single();
            var dimmer = room.OfType<Dimmer>().Single();
            var blinds = room.OfType<Blinds>().Single();
            var thermostat = room.OfType<Thermostat>().Single();
            var settings = room.OfType<ThermostatModusSettings>().Single();
            var roomState = room.OfType<RoomState>().Single();
            var alarm = room.OfType<Alarm>().Single(a => a.AlarmType == AlarmType.PatientSignalAlarmState);
            using var client = NewControllerClient();
            // `ThermostatModus` and `Scenes` are subscribed on top of the room's objects because
            // the test reads the modus status and the scenes id later.
            await SubscribeAsync(client, room.Concat(new ControllerObject[] { settings.ThermostatModus, dimmer.Scenes }));
            // A failing handler costs its own update only; the link reads on.
            light.Update += (s, e) => throw new InvalidOperationException();

            Assert.Equal(OnOffSwitchStatus.Off, light.Status);
            Assert.Equal(30.0, dimmer.Value);
            Assert.Equal(BlindsState.Open, blinds.Status);
            Assert.Equal(21.0, thermostat.TargetTemperature);
            Assert.Equal(20.4, thermostat.Temperature);
            Assert.Equal(ThermostatModusType.Comfort, settings.ThermostatModus.Status);
            Assert.False(alarm.IsActive);

            var culture = CultureInfo.CurrentCulture;
            // nb-NO formats decimals with a comma, so the commands below check that 42.4, 35.5 and
            // 16.5 reach the Site intact under such a culture.
            CultureInfo.CurrentCulture = new CultureInfo("nb-NO");
            try
            {
                await light.TurnOnAsync();
                await dimmer.SetAsync(42.4);
                dimmer.SetValueForScene(1, 35.5);
                await blinds.DownAsync();
                await roomState.ResetAction.InvokeAsync((int)PanelState.Visit);
                await settings.ThermostatModus.SavingAsync();
                // The final wait expects the target temperature to read 16.5, the saving
                // temperature, so the modus has to reach Saving before that temperature is set.
                await Seed.Eventually(() => settings.ThermostatModus.Status == ThermostatModusType.Saving);
                await settings.SetSavingTemperatureAsync(16.5);
            }
            finally
            {
                // Restored in `finally` so a failed command does not leave the changed culture for
                // the rest of the test.
                CultureInfo.CurrentCulture = culture;
            }
            // Written straight into the Site's store as a controller-side change; the store's
            // `ObjectChanged` pushes it to the link, and the wait below expects 19.5 as the
            // thermostat's temperature.
            site.Store.Write(Seed.ProjectId, 23, 1, 19.5);
            site.Store.Write(Seed.ProjectId, 29, 0, (double)AlarmStateCodes.Assistance);

            // The dimmer set to 42.4 is expected back as 42.0, while the scene value 35.5 is read
            // from the store unchanged.
            await Seed.Eventually(() => light.Status == OnOffSwitchStatus.On && dimmer.Value == 42.0 && blinds.Status == BlindsState.Down
                && roomState.Status == PanelState.Visit && thermostat.TargetTemperature == 16.5 && thermostat.Temperature == 19.5 && alarm.IsActive);
            Assert.Equal(16.5, settings.SavingTemperature);
            // Reads the store itself, not the client object, to prove the scene value reached the
            // Site.
            Assert.Equal(35.5, site.Store.Read(Seed.ProjectId, (int)dimmer.Scenes.Id, 1));
        }

        [Fact]
        public async Task SchedulerSlotsComeFromTheControllerAndASetSlotComesBack()
        {
            await using var site = await SiteHost.StartAsync();
            var scheduler = (await LoadRoomAsync(site)).OfType<LightScheduler>().Single();
            using var client = NewControllerClient();
            await SubscribeAsync(client, new[] { scheduler });
            var slot = scheduler.Slots[1];
            // The seeded slot is compared as one tuple, so a failing assertion shows all four
            // fields at once.
            Assert.Equal(((WeekDays)127, TimeSpan.FromHours(22), RoomLightModusType.Night, true), (slot.WeekDays.Value, slot.TimeOfDay.Value, slot.RoomLightModusType.Value, slot.IsOccupied.Value));

            // The four values differ from every seeded value, so each can only come from the
            // controller's answer.
            await scheduler.SetSlotAsync(slot, RoomLightModusType.Dimmed, WeekDays.Saturday | WeekDays.Sunday, new TimeSpan(23, 15, 0), false);

            // The time of day serves as the sign that the answer arrived; the other fields are
            // checked once it has.
            await Seed.Eventually(() => slot.TimeOfDay == new TimeSpan(23, 15, 0));
            Assert.Equal((WeekDays.Saturday | WeekDays.Sunday, RoomLightModusType.Dimmed, false), (slot.WeekDays.Value, slot.RoomLightModusType.Value, slot.IsOccupied.Value));
        }

        [Fact]
        public async Task ClientBuiltWithAParserClassParsesThroughIt()
        {
            await using var site = await SiteHost.StartAsync();
            var dimmer = (await LoadRoomAsync(site)).OfType<Dimmer>().Single();
            // Same flow as the other subscriptions, only with the parser passed in; the seeded
            // 30.0 has to come through it.
            using var client = NewControllerClient(new RsnSsnControllerMessageParser());

            await SubscribeAsync(client, new[] { dimmer });

            Assert.Equal(30.0, dimmer.Value);
        }

        [Fact]
        public async Task TrafficServerAcceptsThePanelTokenAndPushesAlarms()
        {
            await using var site = await SiteHost.StartAsync();
            // Uses the panel token, whose project data names the traffic server's address.
            var project = await Seed.LoadProjectDataAsync(await Seed.PanelTokenAsync(site));
            var alarm = project.Zones[Seed.RoomId].ControllerObjects.OfType<Alarm>().Single(a => a.AlarmType == AlarmType.PatientSignalAlarmState);
            using var ts = new TrafficServerClient(project.Controller.TrafficServerHostAddress, clientType: ClientType.WallPanelG2, zoneId: Seed.RoomId);
            var announced = new ConcurrentQueue<string>();
            var alarms = new ConcurrentQueue<AlarmReceivedEventArgs>();
            var events = new ConcurrentQueue<EventReceivedEventArgs>();
            // The traffic server sends "ahc connected" once a handshake is accepted; the later
            // assertion expects it exactly once.
            ts.ConnectionAnnouncement += (s, e) => announced.Enqueue(e.ControllerMessage.Value);
            ts.AlarmReceived += (s, e) => alarms.Enqueue(e);
            ts.EventReceived += (s, e) => events.Enqueue(e);

            await SubscribeAsync(ts, new[] { alarm });
            // The store write both updates the subscribed alarm and raises the traffic messages
            // that arrive as `AlarmReceived` and `EventReceived`.
            site.Store.Write(Seed.ProjectId, (int)alarm.Id, 0, (double)AlarmStateCodes.Assistance);

            await Seed.Eventually(() => alarm.IsActive && alarms.Count == 1 && events.Any(e => e.Subject == "ZoneAlarmState"));
            Assert.Equal(new[] { "ahc connected" }, announced);
            alarms.TryPeek(out var pushed);
            // The pushed alarm has to name the room as a zone with the patient-signal code and the
            // Assistance state written above.
            Assert.Equal((GuidType.Zone, Seed.RoomId, AlarmTypeCodes.PatientSignalAlarm, AlarmStateCodes.Assistance), (pushed.GuidType, pushed.Guid, pushed.AlarmCode, pushed.Status));
        }

        [Fact]
        public async Task TrafficServerRefusesADeletedTokenAndTheMonitorReportsIt()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.PanelTokenAsync(site);
            var project = await Seed.LoadProjectDataAsync(token);
            // The token is deleted only after the project data is loaded, so the client still
            // sends it; the server's `Accept` then finds no live token and answers INVALID-TOKEN.
            await Seed.WebClientFor(token).AppTokensClient.DeleteTokenAsync(token);
            var recorder = new MonitorRecorder();

            using var ts = new TrafficServerClient(project.Controller.TrafficServerHostAddress, clientType: ClientType.WallPanelG2, zoneId: Seed.RoomId);
            var monitor = new ConnectionStateMonitor(new MultiplexingControllerClient(ClientType.WallPanelG2, ts), recorder);

            // The refusal is expected to reach the monitor once and to leave the client retrying
            // rather than closed.
            await Seed.Eventually(() => recorder.InvalidTokens == 1 && ts.ConnectionState == State.Reconnecting);
            monitor.Unsubscribe();
        }

        [Fact]
        public async Task TrafficServerRefusesAProjectWhoseLicenceRanOut()
        {
            await using var site = await SiteHost.StartAsync();
            var project = await Seed.LoadProjectDataAsync(await Seed.PanelTokenAsync(site));
            // A licence ending yesterday passes the token check but fails the server's `Expired`
            // test against `DateTime.Now`, so the answer is SUBSCRIPTION-EXPIRED.
            site.Store.Project(Seed.ProjectId).Controllers[0].LicenseExpireTimeLocal = DateTime.Now.AddDays(-1);
            var expired = 0;
            ProjectData.Global.SubscriptionExpired += (s, e) => expired++;

            using var ts = new TrafficServerClient(project.Controller.TrafficServerHostAddress, clientType: ClientType.WallPanelG2, zoneId: Seed.RoomId);

            await Seed.Eventually(() => expired == 1 && ts.ConnectionState == State.Reconnecting);
            // A refused link is never added to `Links`, so the set stays empty.
            Assert.Empty(site.TrafficServer.Links);
        }

        [Fact]
        public async Task WallPanelIsConnectedOnlyWithBothLinksAndBothAnswerPings()
        {
            await using var site = await SiteHost.StartAsync();
            var project = await Seed.LoadProjectDataAsync(await Seed.PanelTokenAsync(site));
            var pongs = new ConcurrentDictionary<string, bool>();
            using var ts = new TrafficServerClient(project.Controller.TrafficServerHostAddress, clientType: ClientType.WallPanelG2, zoneId: Seed.RoomId);
            // `FailedToSendMessage` fires for every send; a PONG with `failed` false is taken as a
            // ping answered on that link.
            ts.FailedToSendMessage += (s, message, oid, failed) => { if (message.StartsWith("PONG ") && !failed) pongs["ts"] = true; };
            var client = new MultiplexingControllerClient(ClientType.WallPanelG2, ts);
            try
            {
                await Seed.Eventually(() => ts.ConnectionState == State.Connected && !client.IsAhcDisconnected);
                // Read before the primary controller exists: with only the traffic link up, the
                // state has to be `NotConnected`.
                var remoteOnly = client.ConnectionLastState;
                client.InitializePrimaryController();
                // Hooked after `InitializePrimaryController`, which creates the primary client;
                // the dictionary keys keep one entry per link however many pongs arrive.
                client.PrimaryControllerClient.Value.FailedToSendMessage += (s, message, oid, failed) => { if (message.StartsWith("PONG ") && !failed) pongs["primary"] = true; };

                await Seed.Eventually(() => client.ConnectionLastState == MultiplexingClientConnectionState.ConnectedBoth);
                Assert.Equal(MultiplexingClientConnectionState.NotConnected, remoteOnly);
                // The first pings go out 30 s after each link came up.
                await Seed.Eventually(() => pongs.Count == 2, 45);
            }
            finally
            {
                client.Disconnect();
                client.PrimaryControllerClient.Value?.Dispose();
            }
        }

        [Fact]
        public async Task MonitorSeesTheControllerComeBackAndRediscoversIt()
        {
            await using var site = await SiteHost.StartAsync();
            var project = await Seed.LoadProjectDataAsync(await Seed.PanelTokenAsync(site));
            // A fresh pool time holds discovery back while the links come up.
            ControllerDiscovery.LastTimePooledUtc = DateTime.UtcNow;
            var recorder = new MonitorRecorder();
            using var ts = new TrafficServerClient(project.Controller.TrafficServerHostAddress, clientType: ClientType.WallPanelG2, zoneId: Seed.RoomId);
            var client = new MultiplexingControllerClient(ClientType.WallPanelG2, ts);
            var monitor = new ConnectionStateMonitor(client, recorder);
            client.InitializePrimaryController();
            var primary = client.PrimaryControllerClient.Value;
            try
            {
                await Seed.Eventually(() => client.ConnectionLastState == MultiplexingClientConnectionState.ConnectedBoth);
                var states = new ConcurrentQueue<State>();
                // Subscribed only after both links are up, so the queue records just the
                // transitions caused by the drop.
                primary.ConnectionStateChanged += (s, from, to, e) => states.Enqueue(to);
                var connected = recorder.Connected;
                // Moving the pool time two minutes back and emptying the list makes a new
                // discovery due and observable.
                ControllerDiscovery.LastTimePooledUtc = DateTime.UtcNow.AddMinutes(-2);
                ControllerDiscovery.DiscoveredControllers.Clear();

                // The Site's controller end cuts every link; the client learns of it only on its
                // next write.
                site.Controller.DropAll();
                // The client sees a dropped link at its next write: a ping within 30 s, here a request.
                await Task.Delay(200);
                // Any write will do; this object request forces the dropped link to be noticed now
                // instead of at the next ping.
                await client.WriteMessageAsync("d_obj 20");

                await Seed.Eventually(() => states.Contains(State.Connecting) && recorder.Connected > connected && primary.ConnectionState == State.Connected
                    && client.ConnectionLastState == MultiplexingClientConnectionState.ConnectedBoth);
                Assert.Contains(State.Connecting, states);
                // Discovery ran while the controller was down.
                await Seed.Eventually(() => ControllerDiscovery.DiscoveredControllers.ContainsKey(IPAddress.Loopback.ToString()), 20);
                Assert.Equal("1001", ControllerDiscovery.DiscoveredControllers[IPAddress.Loopback.ToString()].SerialNumber);
            }
            finally
            {
                monitor.Unsubscribe();
                client.Disconnect();
                primary.Dispose();
            }
        }

        [Fact]
        public async Task DiscoveryFindsTheSitesController()
        {
            await using var site = await SiteHost.StartAsync();

            // Discovery runs on a pool thread and gets at most ten seconds before it is stopped,
            // whether or not it finished.
            var discovery = Task.Run(() => ControllerDiscovery.Global.SpuxDiscoveryStart());
            await Task.WhenAny(discovery, Task.Delay(TimeSpan.FromSeconds(10)));
            ControllerDiscovery.Global.SpuxDiscoveryStop();

            var found = ControllerDiscovery.DiscoveredControllers[IPAddress.Loopback.ToString()];
            Assert.Equal("1001", found.SerialNumber);
            // The Site's controller answers with serial 1001 as the master.
            Assert.True(found.IsMaster);
        }

        [Fact]
        public async Task ObjectsRegisteredAtOnceUnderOneIdAreAllKept()
        {
            var repository = new ControllerObjectsRepository(m => { });
            // All 2000 objects share id 20, so concurrent registrations compete for one entry in
            // `Data`.
            var objects = Enumerable.Range(0, 2000).Select(i => new ControllerObject(20, "Light" + i)).ToList();

            await Task.WhenAll(objects.Select(o => Task.Run(async () =>
            {
                await repository.RegisterAndSubscribeToObjectAsync(o);
                // Each task reports a disconnect right after registering, so state changes
                // interleave with other tasks' registrations.
                repository.OnConnectionStateChanged(State.Disconnected);
            })));

            // A count of 2000 shows no registration was lost to the race, and every object has to
            // carry the Disconnected flag.
            Assert.Equal(objects.Count, repository.Data[20].Count);
            Assert.All(objects, o => Assert.True(o.DataState.HasFlag(ControllerObjectDataState.Disconnected)));
        }

        [Fact]
        public async Task LinksConnectingAtOnceEachGetTheirOwnOutcome()
        {
            // Port 0 lets the system pick a free port.
            var open = new TcpListener(IPAddress.Loopback, 0);
            open.Start();
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            var ports = new[] { ((IPEndPoint)open.LocalEndpoint).Port, ((IPEndPoint)closed.LocalEndpoint).Port };
            // The second listener is stopped at once, leaving a port with nothing listening, so
            // connects to it are refused.
            closed.Stop();
            try
            {
                // Each attempt blocks a thread of its own, leaving the pool to the connect callbacks.
                var outcomes = await Task.WhenAll(Enumerable.Range(0, 40).Select(i => Task.Factory.StartNew(() =>
                {
                    try
                    {
                        using (ControllerClient.TryConnect("127.0.0.1", ports[i % 2], 20000))
                        {
                            // Even attempts go to the open port and must connect; odd ones go to
                            // the closed port and must throw `SocketException`, so every outcome
                            // is true only if no attempt got another's result.
                            return i % 2 == 0;
                        }
                    }
                    catch (SocketException)
                    {
                        return i % 2 == 1;
                    }
                }, TaskCreationOptions.LongRunning)));
                // With 20 of each kind, one attempt answered wrongly turns its entry false and
                // fails this assertion.
                Assert.All(outcomes, Assert.True);
            }
            finally
            {
                open.Stop();
            }
        }
    }
}
