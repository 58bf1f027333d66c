using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>
    /// Controller objects as a project's functions define them, fed the controller's lines through
    /// ControllerClient's own parser, and the commands they write back.
    /// </summary>
    public class ControllerObjectTests
    {
        /// <summary>
        /// A controller client whose link never comes up (nothing listens on port 1); lines are
        /// handed to its parser as if they had been read.
        /// </summary>
        private class OfflineControllerClient : ControllerClient
        {
            public OfflineControllerClient(IMessageParser parser = null)
                : base("127.0.0.1", new[] { 1 }, Encoding.GetEncoding(1252), false, null, parser)
            {
            }

            public Task ReceiveAsync(string line) => ParseMessageAsync(new ControllerMessage(1, line, null));
        }

        private static readonly Guid ZoneId = Guid.NewGuid();

        private static Project LoadProject()
        {
            var project = new Project { Id = Guid.NewGuid() };
            Project.InitializeFunctions(project, new List<ProjectFunction>
            {
                Function("Dimmer", "Dim1", "{ Id: 11, Name: 'Dim1', SetAction: { Id: 110, ValueId: 111 }, Scenes: { Id: 15 } }"),
                Function("Blinds", "Blind1", "{ Id: 12, DownAction: { Id: 120 } }"),
                Function("RoomState", "RoomState", "{ Id: 13, ResetAction: { Id: 130 } }"),
                Function("Alarm", "ZoneAlarmState", "{ Id: 14, HealthcareAlarmTypeCode: 2 }"),
            });
            return project;
        }

        private static ProjectFunction Function(string type, string name, string definition) =>
            new ProjectFunction { ObjectType = type, Name = name, ZoneId = ZoneId, Definition = JObject.Parse(definition) };

        [Fact]
        public async Task ObjectsTakeTheControllersStateAndSendTheirActions()
        {
            var project = LoadProject();
            var sent = new List<string>();
            var client = new OfflineControllerClient();
            var repository = new ControllerObjectsRepository(sent.Add);
            client.Objects = repository;
            var zoneObjects = project.Zones[ZoneId].ControllerObjects.ToList();
            foreach (var controllerObject in zoneObjects)
            {
                await repository.RegisterAndSubscribeToObjectAsync(controllerObject);
            }

            await client.ReceiveAsync("SSN 11 Dim1 21 1 0 42.0");
            await client.ReceiveAsync("SSN 12 Blind1 23 1 0 2.0");
            await client.ReceiveAsync("SSN 13 RoomState 23 1 0 3.0");
            await client.ReceiveAsync("SSN 14 Alarm 33 1 0 110.0");

            var dimmer = zoneObjects.OfType<Dimmer>().Single();
            var alarm = zoneObjects.OfType<Alarm>().Single();
            Assert.Equal(new[] { "d_obj 11", "d_obj 12", "d_obj 13", "d_obj 14" }, sent);
            Assert.Equal(42.0, dimmer.Value);
            Assert.True(dimmer.DataState.HasFlag(ControllerObjectDataState.Received));
            Assert.Equal(BlindsState.Down, zoneObjects.OfType<Blinds>().Single().Status);
            Assert.Equal(PanelState.Cleaning, zoneObjects.OfType<RoomState>().Single().Status);
            Assert.Equal(AlarmType.PatientSignalAlarmState, alarm.AlarmType);
            Assert.Equal(AlarmStateCodes.Assistance, alarm.Status);
            Assert.True(alarm.IsActive);

            sent.Clear();
            await dimmer.SetAsync(30.4);
            await zoneObjects.OfType<Blinds>().Single().DownAsync();
            await zoneObjects.OfType<RoomState>().Single().ResetAction.InvokeAsync((int)PanelState.Visit);
            Assert.Equal(new[] { "set_value 111 30", "new_state 110 0", "new_state 120 0", "set_value 130 1" }, sent);
        }

        [Fact]
        public async Task ParserClassReadsStateLinesForTheClient()
        {
            var dimmer = (Dimmer)LoadProject().ControllerObjects.First();
            var client = new OfflineControllerClient(new RsnSsnControllerMessageParser());
            var repository = new ControllerObjectsRepository(_ => { });
            client.Objects = repository;
            await repository.RegisterAndSubscribeToObjectAsync(dimmer);

            await new RsnSsnControllerMessageParser().ParseMessageAsync(client, new ControllerMessage(1, "SSN 11 Dim1 21 1 0 17.0", null), string.Empty, 0);

            Assert.Equal(17.0, dimmer.Value);
        }

        [Theory]
        [InlineData(AlarmType.PatientSignalAlarmState, 88.0, true)]
        [InlineData(AlarmType.PatientSignalAlarmState, 7.0, false)]
        [InlineData(AlarmType.NormalAlarmState, 7.0, true)]
        [InlineData(AlarmType.NormalAlarmState, 88.0, false)]
        [InlineData(AlarmType.PatientSignalAlarmState, 88.5, false)]
        public void AlarmIsActiveByItsTypeAndState(AlarmType type, double state, bool isActive)
        {
            var alarm = new Alarm(type, AlarmTypeCodes.PatientSignalAlarm, 1) { Values = new object[] { state } };

            Assert.Equal(isActive, alarm.IsActive);
        }
    }
}
