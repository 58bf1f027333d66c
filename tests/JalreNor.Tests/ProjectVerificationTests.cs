/*
 * Tests ProjectUpdateManager's firmware check and polling against the Site. CheckAsync loads the
 * project and attaches a PollRecorder, then lists the controllers and their firmware advice. Each
 * test then drives an update or poll and the firmware timer, and reads the recorder and
 * FriendlyStatus.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JalreNor.Site;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>Firmware verification against the Site.</summary>
    [Collection("Site")]
    public class ProjectVerificationTests
    {
        /// <summary>
        /// Records the manager's callbacks: Updated is set when all controllers report updated, and
        /// Failed keeps the controller the failure names.
        /// </summary>
        private class PollRecorder : IPollCompleted
        {
            public bool Updated;
            public ControllerFirmware Failed;

            public void PollCompleted() { }
            public void AllControllersUpdated() => Updated = true;
            public void UpdateFailed(ControllerFirmware failedController) => Failed = failedController;
        }

        private static async Task<(ProjectUpdateManager, PollRecorder)> CheckAsync(Token token)
        {
            await Seed.LoadProjectDataAsync(token);
            var recorder = new PollRecorder();
            // The manager holds the recorder only through a WeakReference. Returning the recorder
            // to the test keeps it referenced while the manager calls it.
            var manager = new ProjectUpdateManager { Delegate = new WeakReference(recorder) };
            await manager.CheckControllers();
            return (manager, recorder);
        }

        [Fact]
        public async Task AdvisedFirmwareIsUpdatedAndPolledUntilTheSiteReportsIt()
        {
            await using var site = await SiteHost.StartAsync();
            var (manager, recorder) = await CheckAsync(await Seed.UserTokenAsync(site));
            var advice = manager.ControllersFirmwares.Single().Firmware;

            await manager.UpdateAllControllers();
            // After UpdateAllControllers the timer polls the Site; the test expects the controller
            // online and the stored firmware at the advised 4.3.0.
            await manager.StartUpdateFirmwareTimer();

            Assert.Equal((FirmwareUpdateAdvice.Recommended, "4.3.0"), (advice.UpdateAdvice, advice.AvailableVersion));
            Assert.True(recorder.Updated);
            Assert.Equal(UpdateStatus.ControllerOnline, manager.FriendlyStatus.Single());
            Assert.Equal("4.3.0", site.Store.Project(Seed.ProjectId).Controllers[0].Firmware);
        }

        [Fact]
        public async Task PollingStopsAndNamesTheControllerWhenTheSiteRefusesTheQuery()
        {
            await using var site = await SiteHost.StartAsync();
            var token = await Seed.UserTokenAsync(site);
            var (manager, recorder) = await CheckAsync(token);
            // The user token is deleted after the check, so the poll's query is refused by the
            // Site.
            await new WebClient(site.Hostname).AppTokensClient.DeleteTokenAsync(token);

            await manager.PollControllersForStatusUpdate();
            await manager.StartUpdateFirmwareTimer();

            Assert.Equal(UpdateStatus.UpdatingFirmwareFailure, manager.FriendlyStatus.Single());
            // The failure names the seed controller and carries the Site's message "Invalid
            // token", and Updated stays false.
            Assert.Equal(Seed.ControllerId, recorder.Failed.Controller.ControllerId);
            Assert.Equal("Invalid token", recorder.Failed.ErrorMsg);
            Assert.False(recorder.Updated);
        }
    }
}
