/*
 * Each scenario opens a lock page through Panel.OpenLockPageAsync, sometimes with a MAC that
 * selects a different panel. It then runs view-model commands and waits until both sides agree.
 * Value reads the site store to see what reached the controller, and Push writes to the store to
 * make the controller report a new state. Every scenario runs through OwnProcess, so each one
 * starts from a fresh app.
 */
using System.Linq;
using System.Threading.Tasks;
using Android.StandIn;
using JalreNor.Site;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>
    /// The panel's controls, from its lock page, against the controller stand-in: each command
    /// reaches the controller, and the state the controller pushes back shows in the view model.
    /// </summary>
    [Collection("Site")]
    public class PanelControlTests
    {
        /// <summary>
        /// Function ids in the seeded project, used as the id argument of Store.Read and
        /// Store.Write.
        /// </summary>
        private const int Light = 20, Dimmer = 21, LightScenes = 25, DimmerScenes = 26, Blind = 22, Thermostat = 23, HeatMode = 24,
            HeatSettings = 27, RoomStateId = 28, PatientCall = 29, RoomLight = 40, Air = 41, AirFlow = 42, AirScenes = 44;

        /// <summary>
        /// Returns object, so callers cast to double before comparing numbers; values pushed to the
        /// store are always doubles, such as 1.0 rather than 1.
        /// </summary>
        private static object Value(SiteHost site, int id, int slot = 0) => site.Store.Read(Seed.ProjectId, id, slot);

        /// <summary>
        /// Slot selects one of several values kept under the same function id; the heat scenario
        /// uses slot 1 alongside slot 0.
        /// </summary>
        private static void Push(SiteHost site, int id, object value, int slot = 0) => site.Store.Write(Seed.ProjectId, id, slot, value);

        [Fact]
        public Task RoomLockPageShowsTheRoomsFunctionsFollowsTheCallAndUnlocks() => OwnProcess.RunAsync(RoomLock);

        private static async Task RoomLock()
        {
            await using var site = await SiteHost.StartAsync();
            var page = await Panel.OpenLockPageAsync<RoomPanelLockPage>(site);
            var room = (RoomLockViewModel)page.BindingContext;
            // The count of 4 matches the four availability flags checked next.
            Assert.Equal(4, room.FuctionsCount);
            Assert.True(room.IsRoomLightAvailable && room.IsBlindsAvailable && room.IsAirFlowModusAvailable && room.IsThermostatAvailable);

            Push(site, PatientCall, 50.0);
            // A patient-call value of 50.0 is expected to produce an alarm item with the AlarmCall
            // status; pushing 0.0 then hides it.
            await Seed.Eventually(() => room.AlarmItem?.Alarm.Status == AlarmStateCodes.AlarmCall);
            Push(site, PatientCall, 0.0);
            await Seed.Eventually(() => !room.IsAlarmVisible);

            await Panel.UnlockAsync(page);
            await Panel.WaitForPageAsync<RoomPanelPage>();
        }

        [Fact]
        public Task InfoLockPageShowsTheRoomStateTheResidentAndClearsByDoubleTap() => OwnProcess.RunAsync(InfoLock);

        private static async Task InfoLock()
        {
            await using var site = await SiteHost.StartAsync();
            // This MAC makes the app open the info panel's lock page instead of the room panel's.
            var page = await Panel.OpenLockPageAsync<InfoPanelLockPage>(site, "02:00:00:00:00:02");
            var info = (InfoLockViewModel)page.BindingContext;
            await Seed.Eventually(() => info.UserName == "Ruth Resident" && info.IsAvatarVisible);

            Push(site, RoomStateId, 1.0);
            await Seed.Eventually(() => info.StateString == AppResources.Visit);
            await Panel.ExecuteAsync(info.SetPanelStateCommand);
            // SetPanelStateCommand clears the state: after the 1.0 pushed above, the store reads
            // 0.0.
            await Seed.Eventually(() => (double)Value(site, RoomStateId) == 0.0);

            Push(site, PatientCall, 88.0);
            await Seed.Eventually(() => info.IsPresent);
            await Panel.ExecuteAsync(info.SetPresentCommand);
            // The 88.0 pushed to PatientCall shows as IsPresent, and SetPresentCommand writes 0.0
            // back.
            await Seed.Eventually(() => (double)Value(site, PatientCall) == 0.0);
        }

        [Fact]
        public Task BathroomLockPageUnlocksToTheRoomPanel() => OwnProcess.RunAsync(BathroomLock);

        private static async Task BathroomLock()
        {
            await using var site = await SiteHost.StartAsync();
            var page = await Panel.OpenLockPageAsync<HCWCLockPage>(site, "02:00:00:00:00:03");

            await Panel.UnlockAsync(page);
            await Panel.WaitForPageAsync<RoomPanelPage>();
        }

        [Fact]
        public Task RoomPanelSendsThePatientCallsAndCloseswhenTheCallEnds() => OwnProcess.RunAsync(PatientCalls);

        private static async Task PatientCalls()
        {
            await using var site = await SiteHost.StartAsync();
            var lockPage = await Panel.OpenLockPageAsync<RoomPanelLockPage>(site);
            await Panel.ExecuteAsync(((BaseViewModel)lockPage.BindingContext).ViewRoomPanelCommand);
            var panel = (RoomPanelViewModel)(await Panel.WaitForPageAsync<RoomPanelPage>()).BindingContext;
            // Opening the room panel is expected to write 88.0 to PatientCall and show the panel
            // as present.
            await Seed.Eventually(() => panel.IsPresent && (double)Value(site, PatientCall) == 88.0);

            await Panel.ExecuteAsync(panel.InvokeFunctionCommand, panel.AssistanceFunction.ResetAction);
            // Assistance plays a sound once, checked as a player that is playing and not looping;
            // emergency, next, plays a looping one.
            await Seed.Eventually(() => panel.IsAssistanceCurrent && StandInDevice.MediaPlayers.Any(p => p.IsPlaying && !p.Looping));
            await Panel.ExecuteAsync(panel.InvokeFunctionCommand, panel.EmergencyFunction.ResetAction);
            await Seed.Eventually(() => panel.IsEmergencyCurrent && StandInDevice.MediaPlayers.Any(p => p.IsPlaying && p.Looping));
            // Both links carry each change; the controller link's copy of the call must be in before the call ends.
            await Task.Delay(500);

            // The normal action ends the call. The app goes back to the lock page, PatientCall
            // returns to 0.0, and every player stops.
            await Panel.ExecuteAsync(panel.InvokeFunctionCommand, panel.NormalFunction.ResetAction);
            await Panel.WaitForPageAsync<RoomPanelLockPage>();
            Assert.Equal(0.0, Value(site, PatientCall));
            Assert.DoesNotContain(StandInDevice.MediaPlayers, p => p.IsPlaying);
        }

        [Fact]
        public Task LightsSwitchAllAndTheScenes() => OwnProcess.RunAsync(Lights);

        private static async Task Lights()
        {
            await using var site = await SiteHost.StartAsync();
            var room = (RoomLockViewModel)(await Panel.OpenLockPageAsync<RoomPanelLockPage>(site)).BindingContext;
            var lights = room.BaseLightViewModel;

            await Panel.ExecuteAsync(room.InvokeFunctionCommand, room.RoomLight.AllOnAction);
            await Seed.Eventually(() => lights.IsLightAllOn);
            // All-on sets the switch to 1.0 and the dimmer to 100.0.
            Assert.Equal((1.0, 100.0), (Value(site, Light), Value(site, Dimmer)));

            var evening = room.SegmentedControlItems.ElementAt(1);
            // Choosing the second segmented item sets RoomLight to 3.0 and the dimmer to 50.0. The
            // status becomes 1 and all-on clears.
            await Panel.ExecuteAsync(evening.Command, evening.CommandParameter);
            await Seed.Eventually(() => lights.RoomLightStatusInt == 1 && !lights.IsLightAllOn);
            Assert.Equal((3.0, 50.0), (Value(site, RoomLight), Value(site, Dimmer)));
        }

        [Fact]
        public Task DimmersAndSwitchesAreSetAndSavedAsTheScene() => OwnProcess.RunAsync(DimmersAndSwitches);

        private static async Task DimmersAndSwitches()
        {
            await using var site = await SiteHost.StartAsync();
            var room = (RoomLockViewModel)(await Panel.OpenLockPageAsync<RoomPanelLockPage>(site)).BindingContext;
            await Panel.ExecuteAsync(room.ViewSettingsCommand);
            var choice = await Panel.WaitForDialogAsync();
            // The settings dialog's first item opens the light customization page.
            await Panel.OnMainThread(() => choice.ClickItem(0));
            var light = (CustomizeLightViewModel)(await Panel.WaitForPageAsync<CustomizeLightPage>()).BindingContext;
            // The scene selector shows the room's scene, Day, and choosing it applies its levels.
            await Seed.Eventually(() => light.Dimmers.Single().SliderValue == 80);

            light.Dimmers.Single().SliderValue = 60;
            // The slider value is sent only when DimmerDragCompletedCommand runs. The switch sends
            // as soon as its Value is set, which gives Light 1.0.
            await Panel.ExecuteAsync(light.Dimmers.Single().DimmerDragCompletedCommand);
            light.OnOffSwitchs.Single().Value = true;
            // Once the levels differ from the scene, the save menu appears.
            await Seed.Eventually(() => (double)Value(site, Dimmer) == 60.0 && (double)Value(site, Light) == 1.0 && light.IsSaveMenuVisible);

            await Panel.ExecuteAsync(light.RoomLightSaveCommand);
            var question = await Panel.WaitForDialogAsync();
            Assert.Equal(string.Format(AppResources.SaveLightSceneConfirm, AppResources.Day), question.Message);
            await Panel.OnMainThread(question.ClickPositive);
            // Saving writes the current levels to the scene ids, 60.0 to DimmerScenes and 1.0 to
            // LightScenes, and hides the save menu.
            await Seed.Eventually(() => (double)Value(site, DimmerScenes) == 60.0 && (double)Value(site, LightScenes) == 1.0 && !light.IsSaveMenuVisible);
        }

        [Fact]
        public Task BlindsMoveAndReportTheirState() => OwnProcess.RunAsync(Blinds);

        private static async Task Blinds()
        {
            await using var site = await SiteHost.StartAsync();
            var room = (RoomLockViewModel)(await Panel.OpenLockPageAsync<RoomPanelLockPage>(site)).BindingContext;

            await Panel.ExecuteAsync(room.InvokeFunctionCommand, room.Blind.DownAction);
            await Seed.Eventually(() => room.Blind.Status == BlindsState.Down);
            await Panel.ExecuteAsync(room.InvokeFunctionCommand, room.Blind.StopAction);
            // After down and then stop, the blind's value in the store is 4.0.
            await Seed.Eventually(() => room.Blind.Status == BlindsState.Stop && (double)Value(site, Blind) == 4.0);
        }

        [Fact]
        public Task HeatModeAndSetPointReachTheControllerAndTemperaturesFollow() => OwnProcess.RunAsync(Heat);

        private static async Task Heat()
        {
            await using var site = await SiteHost.StartAsync();
            var room = (RoomLockViewModel)(await Panel.OpenLockPageAsync<RoomPanelLockPage>(site)).BindingContext;
            var heat = room.CustomizeHeatViewModel;
            await Seed.Eventually(() => heat.SliderValue == 21.0);
            Push(site, HeatSettings, 22.0);
            // In mode 0 the slider follows HeatSettings slot 0: 21.0 at first, then 22.0 after the
            // push.
            await Seed.Eventually(() => heat.SliderValue == 22.0);

            await Panel.ExecuteAsync(heat.ChangeThermostatModusStatusCommand, 1);
            // Mode 1 uses HeatSettings slot 1, so the slider moves to 17.0, and the new set point
            // of 18.0 is written to slot 1 rather than slot 0.
            await Seed.Eventually(() => heat.SliderValue == 17.0 && heat.TargetTempValue == 17.0);
            heat.SliderValue = 18;
            await Panel.ExecuteAsync(heat.DimmerDragCompletedCommand);
            await Seed.Eventually(() => (double)Value(site, HeatSettings, 1) == 18.0 && heat.TargetTempValue == 18.0);

            Push(site, Thermostat, 19.5, 1);
            // The current temperature is read from Thermostat slot 1.
            await Seed.Eventually(() => heat.CurrentTempValue == 19.5);
            Assert.Equal(1.0, Value(site, HeatMode));
        }

        [Fact]
        public Task AirLevelAndModeReachTheControllerAndTheSceneIsSaved() => OwnProcess.RunAsync(AirFlowJob);

        private static async Task AirFlowJob()
        {
            await using var site = await SiteHost.StartAsync();
            var room = (RoomLockViewModel)(await Panel.OpenLockPageAsync<RoomPanelLockPage>(site)).BindingContext;
            var air = room.CustomizeAirViewModel;
            await Seed.Eventually(() => air.SliderValue == 40 && air.AirFlowModusStatusInt == 0);

            air.SliderValue = 60;
            await Panel.ExecuteAsync(air.DimmerDragCompletedCommand);
            await Seed.Eventually(() => (double)Value(site, Air) == 60.0);
            await Panel.ExecuteAsync(air.ChangeAirFlowModusStatusCommand, 1);
            // Switching the air mode to 1 writes 3.0 to AirFlow and leaves the slider at 60.
            await Seed.Eventually(() => air.AirFlowModusStatusInt == 1 && (double)Value(site, AirFlow) == 3.0 && air.SliderValue == 60);

            await Panel.ExecuteAsync(air.SaveCurrentSceneCommand);
            var question = await Panel.WaitForDialogAsync();
            // The confirmation names the Evening scene, and saving writes the level of 60.0 to
            // AirScenes.
            Assert.Equal(string.Format(AppResources.SaveLightSceneConfirm, AppResources.Evening), question.Message);
            await Panel.OnMainThread(question.ClickPositive);
            await Seed.Eventually(() => (double)Value(site, AirScenes) == 60.0);
        }

        [Fact]
        public Task NightLightFollowsTheRoomLight() => OwnProcess.RunAsync(NightLight);

        private static async Task NightLight()
        {
            await using var site = await SiteHost.StartAsync();
            var room = (RoomLockViewModel)(await Panel.OpenLockPageAsync<RoomPanelLockPage>(site)).BindingContext;

            Push(site, RoomLight, 4.0);
            await Seed.Eventually(() => room.IsNightLightOn);
            Push(site, RoomLight, 2.0);
            // A RoomLight value of 4.0 turns the night light on, and 2.0 turns it off.
            await Seed.Eventually(() => !room.IsNightLightOn);
        }

        [Fact]
        public Task InfoPanelSetsTheRoomStateAndPresence() => OwnProcess.RunAsync(InfoPanel);

        private static async Task InfoPanel()
        {
            await using var site = await SiteHost.StartAsync();
            var lockPage = await Panel.OpenLockPageAsync<InfoPanelLockPage>(site, "02:00:00:00:00:02");
            await Panel.ExecuteAsync(((BaseViewModel)lockPage.BindingContext).ViewInfoPanelCommand);
            var info = (InfoPanelViewModel)(await Panel.WaitForPageAsync<InfoPanelPage>()).BindingContext;

            await Panel.ExecuteAsync(info.SetPanelStateCommand, PanelState.DoNotDisturb);
            await Panel.WaitForPageAsync<InfoPanelLockPage>();
            // Do not disturb returns to the lock page and writes 2.0 to the room state.
            await Seed.Eventually(() => info.IsDoNotDisturb && (double)Value(site, RoomStateId) == 2.0);

            await Panel.ExecuteAsync(((BaseViewModel)lockPage.BindingContext).ViewInfoPanelCommand);
            // The page opened again brings its own view model, so the binding context is read
            // anew.
            info = (InfoPanelViewModel)(await Panel.WaitForPageAsync<InfoPanelPage>()).BindingContext;
            await Panel.ExecuteAsync(info.SetPresentCommand, AlarmStateCodes.Present);
            // Setting presence writes 88.0 to PatientCall.
            await Seed.Eventually(() => info.IsPresent && (double)Value(site, PatientCall) == 88.0);
        }
    }
}
