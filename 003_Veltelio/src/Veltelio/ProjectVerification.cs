/*
 * Drives firmware updates for the controllers of the current global project through the web
 * client, and turns the server's per-controller firmware state into UI statuses and progress.
 * CheckControllers builds ControllersFirmwares and sizes FriendlyStatus to match, and
 * UpdateAllControllers requests each update. StartUpdateFirmwareTimer then polls every ten
 * seconds, with ProceedResults mapping each reply, until every controller needs no update or a
 * stop flag is raised. FriendlyStatus is indexed in step with ControllersFirmwares, so it must be
 * reset whenever that list is rebuilt. Results go back through Delegate, whose target receives the
 * callbacks if it implements IPollCompleted.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Veltelio.UnityWebService.Client;
using System;
using System.Linq;

namespace Veltelio
{
    public class ProjectUpdateManager
    {
        /// <summary>
        /// Raised by ForceStopTimer, by API errors while polling and by CheckIfCouldBeStopped;
        /// StartUpdateFirmwareTimer checks it before each poll and ends its loop when it is set.
        /// </summary>
        private bool _isStopTimer;
        /// <summary>
        /// Gates console tracing in ProceedResults.
        /// </summary>
        private bool _isDebug;
        /// <summary>
        /// Counts API failures tolerated for SC1 controllers across polls; only
        /// UpdateAllControllers resets it.
        /// </summary>
        private int _sc1Counter;

		public ProjectUpdateManager()
		{
			_isStopTimer = false;

			// A null advice, as when no project is loaded, counts as no rebuild needed.
			var isProj = ProjectData.Global.Project?.RebuildAdvice != null && ProjectData.Global.Project?.RebuildAdvice != ProjectRebuildAdvice.NotNeeded;
			IsProjectRebuildNeeded = isProj;
		}

		public List<ControllerFirmware> ControllersFirmwares { get; set; }
		public List<UpdateStatus> FriendlyStatus { get; set; }
		public bool IsProjectRebuildNeeded { get; set; }
		public bool IsFirmwareUpdating { get; set; }
		public bool IsAllControllersOk { get; set; }
		public string GetPrjectName => ProjectData.Global.Project?.Name;
		public Guid GetPrjectId => ProjectData.Global.Project?.Id ?? Guid.Empty;

		/// <summary>
		/// Held weakly, so the manager does not keep its listener alive; callbacks are skipped once
		/// the target is collected or does not implement IPollCompleted.
		/// </summary>
		public WeakReference Delegate { get; set; }

		/// <summary>
		/// Entries start at the enum's default value; one extra entry past the controllers is added
		/// when a rebuild is needed, e.g. 3 controllers plus a rebuild give 4 entries.
		/// </summary>
		public void ResetStatuses()
		{
			var n = ControllersFirmwares?.Count ?? 0;
			if (IsProjectRebuildNeeded) n++;
			FriendlyStatus = new List<UpdateStatus>(new UpdateStatus[n]);
		}

		/// <summary>
		/// Always one entry longer than the controller list, with every entry set to
		/// ControllerOnline.
		/// </summary>
		public void ResetStatusesToAllOnline()
		{
			var n = ControllersFirmwares?.Count ?? 0;
			n++;
			FriendlyStatus = new List<UpdateStatus>(new UpdateStatus[n]);

			for (int i = 0; i < FriendlyStatus.Count; i++)
				FriendlyStatus[i] = UpdateStatus.ControllerOnline;
		}

		public void ForceStopTimer() 
			=> _isStopTimer = true;

		/// <summary>
		/// Yields 0 whenever no rebuild is needed; otherwise the controller count plus one for the
		/// rebuild, e.g. 2 controllers give 3.
		/// </summary>
		public int HowManyPendingUpdate()
		{
			if (!IsProjectRebuildNeeded) return 0;

			var n = ControllersFirmwares?.Count ?? 0;

			if (IsProjectRebuildNeeded)
				n++;

			return n;
		}

		public bool AnyErrorOnController() => FriendlyStatus.Any(arg => arg == UpdateStatus.UpdatingFirmwareFailure);

		/// <summary>
		/// Rebuilds the list from scratch on each call. Controllers whose MAC matches no known
		/// prefix are skipped; the others are kept when an update is advised, or when
		/// isAddAllFirmware is set, in which case the firmware may be null. An error on one
		/// controller is written to the console and the loop moves on to the next.
		/// </summary>
		public async Task CheckControllers(bool isAddAllFirmware = false)
        {
            ControllersFirmwares = new List<ControllerFirmware>();

            if ((ProjectData.Global.Project?.ProjectControllers?.Count ?? 0) == 0)
            {
                IsFirmwareUpdating = false;
                return;
            }

			for (var i = 0; i < ProjectData.Global.Project.ProjectControllers.Count; i++)
			{
				try
				{
					if (ControllerFirmware.GetControllerTypeByMac(ProjectData.Global.Project.ProjectControllers[i].MacAddress) == ControllerType.OTHER)
						continue;

					var firmware = await GetFirmwareAsync(ProjectData.Global.Project.ProjectControllers[i].ControllerId.ToString());

					if (firmware != null && firmware.UpdateAdvice != FirmwareUpdateAdvice.NotNeeded)
						ControllersFirmwares.Add(new ControllerFirmware(ProjectData.Global.Project.ProjectControllers[i], firmware));
					else if (isAddAllFirmware)
						ControllersFirmwares.Add(new ControllerFirmware(ProjectData.Global.Project.ProjectControllers[i], firmware));

					// An update counts as running when the server reports it in progress, or
					// reports success while progress is still under 100.
					if (firmware != null &&
						(firmware.UpdateStatus?.State == FirmwareUpdateState.InProgress ||
						(firmware.UpdateStatus?.State == FirmwareUpdateState.CompleteSuccess && firmware.UpdateStatus?.UpdateProgress < 100)))
					{
						IsFirmwareUpdating = true;
					}
				} 
				catch (Exception ex)
				{
					System.Console.WriteLine(ex.Message);
				}
			}
			// Resizes FriendlyStatus to the new list so that later index-based access stays
			// aligned.
			ResetStatuses();
		}

		public bool HasSc1Controller()
		{
			for (int i = 0, n = ControllersFirmwares?.Count ?? 0; i < n; i++)
				if (ControllersFirmwares[i].GetControllerType() == ControllerType.SC1)
					return true;

			return false;
		}

		/// <summary>
		/// IsAllControllersOk starts true here, and ProceedResults clears it for any controller
		/// still needing an update. Exceptions other than ApiException leave this method and reach
		/// the caller.
		/// </summary>
		public async Task PollControllersForStatusUpdate()
		{
			IsAllControllersOk = true;

			if (ControllersFirmwares?.Count == 0)
				return;

			for (var i = 0; i < ControllersFirmwares.Count; i++)
			{
				try
				{
					ControllersFirmwares[i].ErrorMsg = "";
					var firmware = await GetFirmwareAsync(ControllersFirmwares[i].Controller.ControllerId.ToString());

					ControllersFirmwares[i].Firmware = firmware;

					ProceedResults(i);
				}
				catch (ApiException apiEx)
				{
					IsAllControllersOk = false;

					// A non-SC1 controller fails on its first API error and stops polling. SC1
					// errors are tolerated until more than 60 have been counted and show as
					// FirmwareGracePeriodElapsed meanwhile; one SC1 failing every 10 s poll gets
					// about ten minutes.
					if (ControllersFirmwares[i].GetControllerType() != ControllerType.SC1 || _sc1Counter > 60)
					{
						_isStopTimer = true;

						FriendlyStatus[i] = UpdateStatus.UpdatingFirmwareFailure;
						ControllersFirmwares[i].ErrorMsg = apiEx.Response;

						if (ControllersFirmwares[i].Firmware != null && ControllersFirmwares[i].Firmware.UpdateStatus != null)
							ControllersFirmwares[i].Firmware.UpdateStatus.State = FirmwareUpdateState.CompleteFailure;
					}
					else
					{
						FriendlyStatus[i] = UpdateStatus.FirmwareGracePeriodElapsed;
						++_sc1Counter;
					}
				}
			}

			(Delegate?.Target as IPollCompleted)?.PollCompleted();
		}

		public string FirmwareUpdateStateToString(FirmwareUpdateState? status)
		{
			if (!status.HasValue)
				return "null";

			if (status != null)
				switch (status.Value)
				{
					case FirmwareUpdateState.NotStarted:
						return "NotStarted";

					case FirmwareUpdateState.InProgress:
						return "InProgress";

					case FirmwareUpdateState.CompleteSuccess:
						return "CompleteSuccess";

					case FirmwareUpdateState.CompleteFailure:
						return "CompleteFailure";
				}

			return "n/a";
		}

		public string FriendlyStatusToString(UpdateStatus status)
		{
			switch (status)
			{
				case UpdateStatus.ControllerOnline:
					return "ControllerOnline";

				case UpdateStatus.Error:
					return "Error";

				case UpdateStatus.FirmwareGracePeriodElapsed:
					return "FirmwareGracePeriodElapsed";

				case UpdateStatus.NotStarted:
					return "NotStarted";

				case UpdateStatus.RebuildingProject:
					return "RebuildingProject";

				case UpdateStatus.Updated:
					return "Updated";

				case UpdateStatus.UpdatingFirmware:
					return "UpdatingFirmware";

				case UpdateStatus.UpdatingFirmwareFailure:
					return "UpdatingFirmwareFailure";

				case UpdateStatus.UpdatingFirmwareSuccess:
					return "UpdatingFirmwareSuccess";

				default:
					return "n/a";
			}
		}

		/// <summary>
		/// Maps the latest firmware reply for one controller to its FriendlyStatus entry and
		/// FriendlyUploadProgress. Upload progress fills 0–80 of the bar, and the grace period
		/// after the upload fills 80–100.
		/// </summary>
		public void ProceedResults(int index)
		{
			var ctrl = ControllersFirmwares[index];
			var firmware = ControllersFirmwares[index].Firmware;

			if (firmware?.UpdateAdvice == FirmwareUpdateAdvice.NotNeeded)
			{
				if (_isDebug)
					Console.WriteLine($" {ctrl.GetControllerType()} FIRMWARE --- UpdateAdvice.NotNeeded");

				FriendlyStatus[index] = UpdateStatus.ControllerOnline;
				ControllersFirmwares[index].FriendlyUploadProgress = 100;

				return;
			}

			IsAllControllersOk = false;

			if (_isDebug)
				Console.WriteLine($" {ctrl.GetControllerType()} FIRMWARE --- State == " +
					$"{FirmwareUpdateStateToString(firmware?.UpdateStatus?.State)} " +
					$"Progress {firmware?.UpdateStatus?.UpdateProgress ?? 0}");


			// A reply without an update status counts as failed, and polling may stop if no other
			// entry is still busy.
			if (firmware?.UpdateStatus == null)
			{
				ControllersFirmwares[index].FriendlyUploadProgress = 0;
				FriendlyStatus[index] = UpdateStatus.UpdatingFirmwareFailure;

				CheckIfCouldBeStopped();

				if (_isDebug)
					Console.WriteLine($" {ctrl.GetControllerType()} FIRMWARE --- UpdateStatus == " +
						$"{FriendlyStatusToString(FriendlyStatus[index])} " +
						$"Progress {firmware?.UpdateStatus?.UpdateProgress ?? 0}");

				return;
			}
			
            if (firmware?.UpdateStatus?.UpdateProgress != null)
            {
                // The first poll that sees progress reach 100, while the shown progress is still
                // under 100, starts the grace-period clock; the IsGracePeriod flag keeps the clock
                // from restarting.
                if (ctrl.IsGracePeriod == false && ControllersFirmwares[index].FriendlyUploadProgress < 100
                    && firmware?.UpdateStatus?.UpdateProgress >= 100)
                {
                    ControllersFirmwares[index].UploadFinished = DateTime.Now;
                    ControllersFirmwares[index].IsGracePeriod = true;
                }

                FriendlyStatus[index] = UpdateStatus.UpdatingFirmware;

                // Upload progress maps to 80% of the bar: 50 gives 40, and 100 gives 80.
                var progress = (int)(firmware?.UpdateStatus?.UpdateProgress * 0.8 ?? 0);
                ControllersFirmwares[index].FriendlyUploadProgress = progress;
            }
            else
                ControllersFirmwares[index].FriendlyUploadProgress = 100;

                if (firmware?.UpdateStatus?.State == FirmwareUpdateState.NotStarted)
			{
				switch (firmware?.UpdateAdvice)
				{
					case FirmwareUpdateAdvice.NotNeeded:
						FriendlyStatus[index] = UpdateStatus.ControllerOnline;
						break;

					case FirmwareUpdateAdvice.Recommended:
					case FirmwareUpdateAdvice.Required:
						FriendlyStatus[index] = UpdateStatus.NotStarted;
						break;
				}
			}
			else if (firmware?.UpdateStatus?.State == FirmwareUpdateState.CompleteFailure)
			{
				FriendlyStatus[index] = UpdateStatus.UpdatingFirmwareFailure;
			}
			else if (firmware?.UpdateStatus?.State == FirmwareUpdateState.CompleteSuccess)
			{
				// A success reply before any grace period has started returns early, keeping the
				// UpdatingFirmware status set above and skipping the trace.
				if (!ControllersFirmwares[index].IsGracePeriod)
					return;

				var timeDiff = DateTime.Now - ControllersFirmwares[index].UploadFinished;
				var maxTimeSeconds = ControllersFirmwares[index].GracePeriodSeconds();
				if (timeDiff.TotalSeconds < maxTimeSeconds)
				{
					// The last 20 points fill over the grace period: an X1 (180 s) 90 s after
					// upload shows 80 + 90*20/180 = 90.
					var progress = 80 + (int)(timeDiff.TotalSeconds * 20 / maxTimeSeconds);
					ControllersFirmwares[index].FriendlyUploadProgress = progress;
					FriendlyStatus[index] = UpdateStatus.UpdatingFirmware;
				}
				else
				{
					// For non-SC1 controllers this may raise the stop flag; the timer loop then
					// ends and reports the first failed or elapsed controller through
					// UpdateFailed.
					FriendlyStatus[index] = UpdateStatus.FirmwareGracePeriodElapsed;
					if (ctrl.GetControllerType() != ControllerType.SC1)
						CheckIfCouldBeStopped();
				}
			}
			else if (firmware?.UpdateStatus?.State == FirmwareUpdateState.InProgress)
			{
				var progress = (int)(firmware?.UpdateStatus?.UpdateProgress * 0.8 ?? 0);
				ControllersFirmwares[index].FriendlyUploadProgress = progress;
				FriendlyStatus[index] = UpdateStatus.UpdatingFirmware;
			}
			if (_isDebug)
				Console.WriteLine($" {ctrl.GetControllerType()} FIRMWARE --- UpdateStatus == " +
					$"{FriendlyStatusToString(FriendlyStatus[index])} " +
					$"Progress {firmware?.UpdateStatus?.UpdateProgress ?? 0}");
		}

		/// <summary>
		/// Ends in one of three ways. An empty list counts as all updated. A raised stop flag
		/// reports the first failed controller through UpdateFailed when not all are ok. A poll
		/// that leaves every controller ok reports success.
		/// </summary>
		public async Task StartUpdateFirmwareTimer()
		{
			while (true)
			{
				if (ControllersFirmwares?.Count == 0 || _isStopTimer)
				{
					if (ControllersFirmwares?.Count == 0)
					{
						IsAllControllersOk = true;
						(Delegate?.Target as IPollCompleted)?.AllControllersUpdated();
					}
					else
					{
						if (!IsAllControllersOk)
							(Delegate?.Target as IPollCompleted)?.UpdateFailed(GetFailedControllerFirmware());
					}

					break;
				}

				try { 
					await PollControllersForStatusUpdate();
				}
				catch(Exception ex) { 
					// Any polling error is logged and treated as not ok, so the loop waits and
					// polls again unless the stop flag is set.
					IsAllControllersOk = false;
					Console.WriteLine(ex.Message);
				}

				if (IsAllControllersOk)
				{
					(Delegate?.Target as IPollCompleted)?.AllControllersUpdated();
					break;
				}

				await Task.Delay(10000 /* 10sec */);
			}
		}

		/// <summary>
		/// Resets the SC1 error allowance before requesting updates. A controller whose firmware is
		/// missing, or whose request throws, is marked UpdatingFirmwareFailure with the message,
		/// and the loop continues with the next controller.
		/// </summary>
		public async Task UpdateAllControllers()
		{
			_sc1Counter = 0;
			for (var i = 0; i < ControllersFirmwares.Count; i++)
			{
				try
				{
					ControllersFirmwares[i].ErrorMsg = "";
					var firmwareVersion = ControllersFirmwares[i].Firmware.AvailableVersion;
					var ctrlMac = ControllersFirmwares[i].Controller.ControllerId.ToString();
					// ConfigureAwait(false) lets the rest of the loop continue off the caller's
					// synchronization context.
					await UpdateFirmwareAsync(ctrlMac, firmwareVersion).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					FriendlyStatus[i] = UpdateStatus.UpdatingFirmwareFailure;
					ControllersFirmwares[i].ErrorMsg = ex.Message;
				}
			}
		}

		/// <summary>
		/// The catch rethrows unchanged, so an ApiException reaches PollControllersForStatusUpdate
		/// and its SC1 handling.
		/// </summary>
		public async Task<GetControllerFirmwareResponse> GetFirmwareAsync(string controllerIdentifier)
		{
			var webClient = ProjectData.WebClient;
			try
			{
				return await webClient.GetFirmwareAsync(ProjectData.Global.Token, controllerIdentifier, "spux", "updatestatus");
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task UpdateFirmwareAsync(string controllerIdentifier, string version)
		{
			var webClient = ProjectData.WebClient;
			try
			{
				await webClient.UpdateFirmwareAsync(ProjectData.Global.Token, controllerIdentifier, version, "spux");
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Does nothing without a loaded project; errors from the build request reach the caller.
		/// </summary>
		public async Task RebuildProject()
		{
			if (ProjectData.Global.Project == null)
				return;
			
			try
			{
				await ProjectData.WebClient.BuildProjectAsync(
					ProjectData.Global.Token, 
					ProjectData.Global.Project.Id,
					true
					);
			}
			catch (Exception)
			{
				throw;
			}
		}

		public async Task ReportErrorAsync(string level, string message, string details)
		{
			var webClient = ProjectData.WebClient;
			try
			{
				await webClient.CreateLogEntryAsync(new CreateLogEntryRequest
				{ 
					Level = level,
					Message = message,
					Details = details,
				}, ProjectData.Global.Token, null);
			}
			catch (Exception)
			{
				throw;
			}
		}
		
		/// <summary>
		/// Assigns the flag rather than only raising it, so a pending stop is cleared while any
		/// entry is still RebuildingProject or UpdatingFirmware.
		/// </summary>
		private void CheckIfCouldBeStopped()
		{
			var couldStop = true;

			for (var i = 0; i < FriendlyStatus.Count; i++) 
			{
				var status = FriendlyStatus[i];
				if (status == UpdateStatus.RebuildingProject || status == UpdateStatus.UpdatingFirmware )
					couldStop = false;
			}

			_isStopTimer = couldStop;
		}

		/// <summary>
		/// Returns the first controller whose entry is UpdatingFirmwareFailure or
		/// FirmwareGracePeriodElapsed, or null if there is none.
		/// </summary>
		private ControllerFirmware GetFailedControllerFirmware()
		{
			for (var i = 0; i < ControllersFirmwares.Count; i++)
			{
				var status = FriendlyStatus[i];
				if (status == UpdateStatus.UpdatingFirmwareFailure || status == UpdateStatus.FirmwareGracePeriodElapsed)
					return ControllersFirmwares[i];
			}

			return null;
		}
	}

    public class ControllerFirmware
    {
        public ControllerFirmware(ProjectController controller, GetControllerFirmwareResponse firmware)
        {
			this.Controller = controller;
			this.Firmware = firmware;
		}

		public GetControllerFirmwareResponse Firmware { get; set; }
		public ProjectController Controller { get; set; }
		public DateTime UploadFinished { get; set; }
		public bool IsGracePeriod { get; set; }
		public int FriendlyUploadProgress { get; set; }
		public string ErrorMsg { get; set; }

		/// <summary>
		/// Matches known MAC prefixes regardless of case; anything else is OTHER, which
		/// CheckControllers skips.
		/// </summary>
		public static ControllerType GetControllerTypeByMac(string mac)
		{
			if (mac.StartsWith("98:02", StringComparison.OrdinalIgnoreCase))
				return ControllerType.X1;
			if (mac.StartsWith("B8:27", StringComparison.OrdinalIgnoreCase))
				return ControllerType.RPI;
			if (mac.StartsWith("00:90:C2", StringComparison.OrdinalIgnoreCase))
				return ControllerType.SC1;

			return ControllerType.OTHER;
		}

		public ControllerType GetControllerType()
		{
			return GetControllerTypeByMac(Controller.MacAddress);
		}

		public string GetControllerName()
		{
			var mac = Controller.MacAddress;
			if (mac.StartsWith("98:02", StringComparison.OrdinalIgnoreCase))
				return "X-1";
			if (mac.StartsWith("B8:27", StringComparison.OrdinalIgnoreCase))
				return "RPI";
			if (mac.StartsWith("00:90:C2", StringComparison.OrdinalIgnoreCase))
				return "SC1";

			return "OTHER";
		}

		/// <summary>
		/// Seconds to wait after the upload reaches 100% before ProceedResults declares the grace
		/// period over: 180 for X1, 300 for SC1, and 120 otherwise.
		/// </summary>
		public int GracePeriodSeconds()
		{
			switch (GetControllerType())
			{
				case ControllerType.X1:
					return 180;

				case ControllerType.SC1:
					return 300;
			}

			return 120;
		}
	}
}
