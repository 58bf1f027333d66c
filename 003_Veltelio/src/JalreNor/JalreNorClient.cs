/*
 * Keeps a wall panel in touch with its server, using the hostname, id and secret of the stored
 * token. Subscribe starts three fire-and-forget tasks that share one cancellation source: a status
 * report every 10 minutes, an update check every 30 minutes, and a crash report send. It also
 * starts an Iterator that calls CheckClientDeviceDetailsAsync on a configured period. That check
 * either flags a panel-type change or calls Connect, which on outside panels fetches the zone
 * image, display text and resident name and raises ZoneInfoChanged. Unsubscribe cancels that
 * source, so the loops end at their next delay.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Veltelio;
using System.Collections.Generic;
using System.Linq;
using Polly;
using System.Collections;
using Xamarin.Forms;
using Xamarin.Essentials;
using Application = Xamarin.Forms.Application;
using Veltelio.UnityWebService.Client;

namespace JalreNor
{
	public class JalreNorClient
	{
		/// <summary>
		/// Root Url including Api host and version
		/// </summary>
		private string _apiBaseUrl => "https://" + _token?.Hostname + "/api";
		internal static readonly object SyncRoot = new object();
		/// <summary>
		/// Static, so Connect is serialized across every instance of the client.
		/// </summary>
		internal static readonly object SyncThisObject = new object();
		private readonly Token _token;
		/// <summary>
		/// Created by Subscribe and shared by both periodic loops and the zone requests;
		/// Unsubscribe cancels it and sets it back to null.
		/// </summary>
		private CancellationTokenSource _globalCancellationTokenSource;
		/// <summary>
		/// Static and shared by all instances; Resume reconnects only when this flag was set.
		/// </summary>
		public static bool IsSleeping { get; set; }
		public static bool IsProjectModified;
		public static bool IsDeviceModified;
		/// <summary>
		/// Drives CheckClientDeviceDetailsAsync; a new one is built on each Subscribe.
		/// </summary>
		private Iterator _getClientDeviceDetailsIterator;

		public delegate void ZoneInfoChangedEventHandler();
		/// <summary>
		/// Carries no data; handlers read UserPicStreamAsBytes and UserState after it fires.
		/// </summary>
		public event ZoneInfoChangedEventHandler ZoneInfoChanged;

		public delegate void DownloadProgressChangedEventHandler(object sender, DownloadBytesProgress downloadBytesProgress);
		public event DownloadProgressChangedEventHandler DownloadProgressChanged;
        public class TcpConnectedEventArgs : EventArgs
        {
            public bool IsConnected;

            public TcpConnectedEventArgs(bool isConnected)
            {
                IsConnected = isConnected;
            }
        }

        /// <summary>
        /// Last zone image bytes; set to null when the server answers 204 No Content.
        /// </summary>
        public byte[] UserPicStreamAsBytes;
        /// <summary>
        /// Zone display text, or the first resident's name when the server gives no text.
        /// </summary>
        public string UserState;
		public ControllerClientManager ControllerClientManager { get; private set; }
		/// <summary>
		/// Only stores the token; no request or loop starts until Subscribe is called.
		/// </summary>
		public JalreNorClient(Token token)
		{
			this._token = token;
		}
		/// <summary>
		/// Subscribe to changes of panel's zone / state
		/// </summary>
		public void Subscribe()
		{
			BackLog.AddBackLogInfo("Subscribing client...");
			
			IsProjectModified = false;
			
			// The null check keeps repeated Subscribe calls from starting duplicate loops, while
			// the manager and iterator below are still rebuilt on every call.
			if(_globalCancellationTokenSource == null)
			{
				_globalCancellationTokenSource = new CancellationTokenSource();
				// The discarded tasks run on the pool; the first report and the first update check
				// happen at once, before any delay.
				_ = Task.Run(() => ReportStatusPeriodicallyAsync(_globalCancellationTokenSource.Token));
				_ = Task.Run(() => CheckSoftwareUpdatePeriodicallyAsync(_globalCancellationTokenSource.Token));
				_ = Task.Run(() => LoggingManager.LogCrashReportAsync());
			}

			// A fresh manager replaces any earlier one without unsubscribing it here.
			ControllerClientManager = new ControllerClientManager(_token.Hostname);

			_getClientDeviceDetailsIterator = new Iterator(CheckClientDeviceDetailsAsync,
				Utils.GetDeviceConfigCheckPeriod(), true);
			_getClientDeviceDetailsIterator.Start();
		}

		/// <summary>
		/// Unsubscribe from receiving changes of panel's zone / state
		/// </summary>
		public void Unsubscribe()
		{
			BackLog.AddBackLogInfo("Unsubscribing client...");

			ControllerClientManager?.Unsubscribe();
			ControllerClientManager = null;

			_getClientDeviceDetailsIterator?.Dispose();

			// Cancel comes before Dispose so loops waiting in Task.Delay see the cancellation and
			// break; nulling the field lets the next Subscribe restart them.
			if (_globalCancellationTokenSource != null)
			{
				_globalCancellationTokenSource.Cancel();
				_globalCancellationTokenSource.Dispose();
				_globalCancellationTokenSource = null;
			}
		}

		public void Connect()
		{
			// GetZoneDisplayInfoAsync is not awaited, so the lock covers only its synchronous
			// start up to its first await.
			lock (SyncThisObject)
			{
				BackLog.AddBackLogInfo("Client ConnectAsync IsSleeping " + IsSleeping.ToString());

				// Only outside panels show zone occupancy, so other panel types make no request
				// here.
				if (App.PanelType == Veltelio.UnityWebService.Client.WallPanelType.Outside)
				{
					GetZoneDisplayInfoAsync();
				}
            }
		}

		public void Sleep()
		{
			// Only sets the flag; running loops and the iterator keep going.
			if (!IsSleeping)
			{
				IsSleeping = true;
            }
        }

		public void Resume()
		{
			if (IsSleeping)
			{
				IsSleeping = false;
				// Reconnects only on a real wake-up, so a Resume without a prior Sleep does
				// nothing.
				Connect();
			}
		}

		private WebClient GetWebClient()
		{
			// Every WebClient gets a 15-second HTTP timeout.
			return new WebClient(_token.Hostname, GetVeltelioHttpClient(15), false);
		}

		private VeltelioHttpClient GetVeltelioHttpClient(int timeout = default)
		{
			var httpClient = new HttpClient();
			// With the default of 0 the HttpClient keeps its own built-in timeout.
			if (timeout > 0)
			{
				httpClient.Timeout = TimeSpan.FromSeconds(timeout);
			}

			return new VeltelioHttpClient(false, new TokenAuthentication(_token.Id, _token.Secret), null, httpClient, null);
		}

		/// <summary>
		/// Periodically, as per the timespan specified by the Panel, sends a telemetry message to the server indicating that the panel is online
		/// </summary>
		public async Task ReportStatusPeriodicallyAsync(CancellationToken cancellationToken)
		{
			// Ends only when the delay throws, which happens when the token is cancelled; errors
			// from a report are swallowed so one failure does not stop later reports.
			while (true)
			{
				try
				{
					await ReportStatusAsync(cancellationToken)
						.ExecuteAsyncOperation()
						.ConfigureAwait(false);
				}
				catch { }

				try
				{
					await Task.Delay(TimeSpan.FromMinutes(10), cancellationToken)
						.ConfigureAwait(false);
				}
				catch
				{
					break;
				}
			}


		}

		/// <summary>
		/// Send a telemetry message to the server indicating that the panel is online
		/// </summary>
		public async Task ReportStatusAsync(CancellationToken cancellationToken)
		{
			// Battery state comes from the platform service registered with DependencyService.
			var battery = DependencyService.Get<IBattery>();

			var request = new ReportStatusRequest()
			{
				ClientVersion = Utils.AppVersion(),
				DeviceIsCharging = battery.Status.Equals(BatteryStatus.Charging),
				DeviceBatteryPercent = battery.RemainingChargePercent,
				DeviceLocalIp = AppData.Global.IpAddress,
			};
			// A new client is created and disposed for each report.
			using (var httpClient = GetVeltelioHttpClient(15))
			{
				await new ClientsClient(_apiBaseUrl, httpClient)
					.ReportStatusPUTAsync("self", request, cancellationToken)
					.ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Periodically, as per the timespan specified by the Panel, it goes to the Server to find out if there were any changes to the Panel's software. If so, it goes off to the given URL and re-downloads and installs the new software.
		/// </summary>
		public async Task CheckSoftwareUpdatePeriodicallyAsync(CancellationToken cancellationToken)
		{
			// Same shape as the status loop: GetSoftwareUpdateAsync logs and rethrows, the error
			// is swallowed here, and only a cancelled delay ends the loop.
			while(true)
			{
				try
				{
					await GetSoftwareUpdateAsync(cancellationToken)
						.ConfigureAwait(false);
				}
				catch { }

				try
				{
					await Task.Delay(TimeSpan.FromMinutes(30), cancellationToken)
						.ConfigureAwait(false);
				}
				catch
				{
					break;
				}
			}
		}

		/// <summary>
		/// If the panel is outside, goes to the server to find out if the panel is currently occupied. Used to update the panel display.
		/// </summary>
		public async Task GetZoneDisplayInfoAsync()
		{
			// Collects changes from all three steps so that ZoneInfoChanged is raised at most once
			// per call.
			var isShouldNotifyUi = false;
			
			using (var webClient = GetWebClient())
			{
				// Gets pic. No pic - returns 204 status code
				try
				{
					var streamAsBytes = await webClient.AppZonesClient.GetZoneImageAsync(AppData.Global.Login.ZoneId, _globalCancellationTokenSource.Token)
						.ExecuteAsyncOperation()
						.ConfigureAwait(false);
							
					// Compares the arrays element by element, so downloading the same image again
					// does not notify the UI; two nulls count as equal.
					if (!StructuralComparisons.StructuralEqualityComparer.Equals(streamAsBytes, UserPicStreamAsBytes))
					{
						UserPicStreamAsBytes = streamAsBytes;
						isShouldNotifyUi = true;
						
						BackLog.AddBackLogDebug("GetZoneImageAsync got different pic than current");
					}	
				}
				catch (Exception e)
				{
					// Once cancelled, the method returns without raising the event, even when an
					// earlier step changed a field.
					if (_globalCancellationTokenSource != null && _globalCancellationTokenSource.IsCancellationRequested)
					{
						return;
					}

					// 204 means the zone has no picture, so the old one is cleared; any other
					// error keeps the previous picture.
					if (e is ApiException apiException && apiException.StatusCode == (int)System.Net.HttpStatusCode.NoContent)
					{
						UserPicStreamAsBytes = null;
						isShouldNotifyUi = true;
					}
				}

				// Gets Resident's occupant text
				try
				{
					var state = await webClient.AppZonesClient
						.GetZoneDisplayInformationAsync(AppData.Global.Login.ZoneId, _globalCancellationTokenSource.Token)
						.ExecuteAsyncOperation()
						.ConfigureAwait(false);

						// Any successful answer notifies, even when the text is the same as
						// before.
						UserState = state;
						isShouldNotifyUi = true;
				}
				catch (Exception e)
				{
					if (_globalCancellationTokenSource != null && _globalCancellationTokenSource.IsCancellationRequested)
					{
						return;
					}

					if (e is ApiException apiException && apiException.StatusCode == (int)System.Net.HttpStatusCode.NoContent)
					{
						// An empty value here makes the next step look up the resident name.
						UserState = String.Empty;
						isShouldNotifyUi = true;
					}
				}

				// Gets Resident name text
				try
				{
					// The name lookup runs only when there is no display text, including when the
					// text request failed and the field was still empty.
					if (string.IsNullOrEmpty(UserState))
					{
						var residents = await webClient.AppZonesClient
							.GetResidentsAsync(AppData.Global.Login.ZoneId, _globalCancellationTokenSource.Token)
							.ConfigureAwait(false);

						// Takes the first resident with the Resident role; becomes null when there
						// is none or the list is null.
						UserState = residents?.FirstOrDefault(r => r.ResidenceRole == UserResidenceRole.Resident)?.Name;
						isShouldNotifyUi = true;
					}
				}
				catch (Exception)
				{
					if (_globalCancellationTokenSource != null && _globalCancellationTokenSource.IsCancellationRequested)
					{
						return;
					}
				}

				if (isShouldNotifyUi)
				{
					BackLog.AddBackLogDebug("ZoneInfoChanged invoking");
					ZoneInfoChanged?.Invoke();
				}
			}
		}

		/// <summary>
		/// Create log entry telemetry message
		/// </summary>
		/// <param name="message">Title</param>
		/// <param name="details">Body</param>
		[Obsolete("Use CreateTraceTelemetryAsync instead")]
		public async Task CreateLogEntryAsync(string message, string details)
		{
			// Errors are swallowed so that logging cannot break the caller.
			try
			{
				using (var webClient = GetWebClient())
				{
					await webClient.AppClientsClient.CreateLogEntryAsync(message, details, "Error", "self")
						.ConfigureAwait(false);
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Create trace telemetry message
		/// </summary>
		/// <param name="message">Title</param>
		/// <param name="details">Body</param>
		/// <param name="severity">Severity</param>
		public async Task CreateTraceTelemetryAsync(string message, string details, TraceSeverity severity = TraceSeverity.Error)
		{
			CreateTraceTelemetryRequest telemetry = new CreateTraceTelemetryRequest() { Severity = severity, Title = message, Details = details};

			try
			{
				using (var webClient = GetWebClient())
				{
					// Uses the shared cancellation token, so Unsubscribe also cancels a telemetry
					// send that is still running.
					await webClient.AppClientsClient.CreateTraceTelemetryAsync(telemetry, this._globalCancellationTokenSource.Token, "self")
						.ExecuteAsyncOperation()
						.ConfigureAwait(false);
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Create event telemetry message
		/// </summary>
		/// <param name="message">Title</param>
		/// <param name="details">Body</param>
		public async Task CreateEventTelemetryAsync(string message, string details)
		{
			try
			{
				using (var webClient = GetWebClient())
				{
					await webClient.AppClientsClient.CreateEventTelemetryAsync(message, details, "self")
						.ConfigureAwait(false);
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// If there was a software update, goes to the given URL and re-downloads and installs the new software
		/// </summary>
		public async Task GetSoftwareUpdateAsync(CancellationToken cancellationToken)
		{
			try
			{
				using (var httpClient = GetVeltelioHttpClient(15))
				{
					var updateResponse = await new ClientsClient(_apiBaseUrl, httpClient)
						.GetSoftwareUpdateAsync("self", cancellationToken)
						.ConfigureAwait(false);

					if (updateResponse == null)
					{
						BackLog.AddBackLogWarning("AppNotFoundOnServer");
						return;
					}

					// Version compares numerically part by part: a server version of "1.2.10"
					// against an app version of "1.2.9" gives 10 > 9, so an update is installed,
					// where a string comparison would call it older. Equal or lower versions
					// return early.
					string version = updateResponse?.LatestVersion;
					if (new Version(version).CompareTo(new Version(Utils.AppVersion())) <= 0)
					{
						BackLog.AddBackLogInfo("AppIsUpToDate");
						return;
					}

					// The start is reported here with the version and again inside
					// DownloadAndInstallSoftwareAsync with the URL.
					LoggingManager.SendTelemetryMessage("SoftwareUpdateDownloadStarted", version);
					await DownloadAndInstallSoftwareAsync(updateResponse.UpdateUrl, cancellationToken)
						.ConfigureAwait(false);
				}
			}
			catch (ApiException ex)
			{
				// A 204 answer is logged as an empty update; both kinds of failure are rethrown to
				// the periodic loop, which swallows them.
				if (ex.StatusCode == 204)
				{
					BackLog.AddBackLogError("Update empty " + ex.Message);
					LoggingManager.SendTelemetryMessage("SoftwareUpdateEmpty", ex.Message);
				}
				else
				{
					BackLog.AddBackLogError("Update error " + ex.Message);
					LoggingManager.SendTelemetryMessage("SoftwareUpdateError", ex.Message);
				}
				throw;
			}
			catch (Exception ex)
			{
				BackLog.AddBackLogError("Update error " + ex.Message);
				LoggingManager.SendTelemetryMessage("SoftwareUpdateError", ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Goes off to the given URL and re-downloads and installs the new software
		/// </summary>
		/// <param name="updateUrl">Update url</param>
		public async Task DownloadAndInstallSoftwareAsync(string updateUrl, CancellationToken cancellationToken)
		{
			// Callers that pass no token still get cancelled by Unsubscribe, since the shared
			// token takes its place.
			if (cancellationToken == CancellationToken.None)
			{
				cancellationToken = _globalCancellationTokenSource.Token;
			}

			BackLog.AddBackLogInfo("Update download started");
			LoggingManager.SendTelemetryMessage("SoftwareUpdateDownloadStarted", updateUrl);

			byte[] data = await DownloadHelper.CreateDownloadTask(updateUrl, OnDownloadProgressChanged, cancellationToken)
				.ConfigureAwait(false);

			BackLog.AddBackLogDebug("Update download finished");
			LoggingManager.SendTelemetryMessage("SoftwareUpdateDownloadFinished", updateUrl);

			// A null result means nothing was downloaded, so nothing is written or installed.
			if (data != null)
			{
				string directory = Utils.BaseUrl.DownloadDirectory();
				// The fixed name means each update overwrites the previous package in the download
				// directory.
				string fileName = "new.apk";
				string path = Path.Combine(directory, fileName);
				File.WriteAllBytes(path, data);

				// Confirms the write produced a file before the native installer is started.
				if (File.Exists(path))
				{
					BackLog.AddBackLogInfo("Update installation started");
					LoggingManager.SendTelemetryMessage("SoftwareUpdateInstallationStarted", updateUrl);
					
					Utils.NativeService.InstallApk(path);
				}
				else
				{
					LoggingManager.SendTelemetryMessage("SoftwareUpdateFailed", "File not found");
				}
			}
			else
			{
				LoggingManager.SendTelemetryMessage("SoftwareUpdateFailed", "Data not downloaded");
			}
		}

		private void OnDownloadProgressChanged(DownloadBytesProgress downloadBytesProgress)
		{
			// Raised with a null sender; handlers get only the progress data.
			DownloadProgressChanged?.Invoke(null, downloadBytesProgress);
		}

		/// <summary>
		/// Deletes token
		/// </summary>
		public async Task DeleteTokenAsync()
		{
			using (var webClient = GetWebClient())
			{
				await webClient.AppTokensClient.DeleteTokenAsync(_token).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Get installer projects
		/// </summary>
		/// <param name="installerProjectsOnly">false to get all projects or true for installer projects only</param>
		public async Task<IEnumerable<Project>> GetProjectsAsync(bool installerProjectsOnly = false)
		{
			using (var webClient = GetWebClient())
			{
				// Projects are looked up for the token's site.
				return await webClient.AppUsersClient.GetProjectsAsync(_token.Site, installerProjectsOnly).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Gets project details
		/// </summary>
		public async Task<GetProjectDetailsResponse> GetProjectDetailsAsync(Project project)
		{
			using (var webClient = GetWebClient())
			{
				return await webClient.AppProjectsClient.GetProjectDetailsAsync(project).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Gets remote device details and refresh project and zone data
		/// </summary>
		public async Task CheckClientDeviceDetailsAsync()
		{
			// Runs as the Iterator callback; every exception is swallowed so one failed check does
			// not affect the next one.
			try
			{
				var login = await GetClientDeviceDetailsAsync(true).ConfigureAwait(false);

				// The server's panel type differs from the one in use, so IsDeviceModified is set;
				// CheckUserLoggedInAsync then keeps the login it is given instead of fetching it
				// again.
				if (login.PanelType != (int)App.PanelType)
				{
					IsDeviceModified = true;
					ControllerClientManager.RehashingCompleted();
				}
				else
				{
					// Same panel type: Connect only refreshes the zone display, and only on
					// outside panels.
					Connect();
				}
			}
			catch (Exception)
			{
			}
		}


		/// <summary>
		/// Gets device details from remote and saves to db
		/// </summary>
		/// <param name="webClient">Client to use; when null one is created and disposed before exit</param>
		public async Task<Login> GetClientDeviceDetailsAsync(bool isModule, WebClient webClient = null)
		{
			// Tracks ownership: the client is disposed in finally only when it was created here,
			// and a client passed in by the caller stays open.
			bool isDisposeClient = false;
			if (webClient == null)
			{
				isDisposeClient = true;
				webClient = GetWebClient();
			}

			try
			{
				var clientInfo = await webClient.AppClientsClient
					.GetClientDeviceDetailsAsync("configuration", "self")
					.ConfigureAwait(false);

				var zoneId = clientInfo.ZoneId;
				// A missing panel configuration counts as no project, and the method returns null.
				var projectId = clientInfo.WallPanelConfig?.ProjectId ?? Guid.Empty;

				if (!projectId.Equals(Guid.Empty))
				{
					// Stores the server's project, zone and panel type with the token and returns
					// the resulting login.
					var result = await DbHelper.RefreshDbToken(_token, projectId, zoneId, (int)clientInfo.WallPanelConfig?.PanelType, isModule).ConfigureAwait(false);
					return result;
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				if (isDisposeClient)
				{
					webClient?.Dispose();
				}
			}

			// Reached only when no project is assigned to the device.
			return null;
		}

        /// <summary>
        /// Configures ProjectData.Global and AppData.Global from Login object data
        /// </summary>
        /// <returns>false if not logged in</returns>
        public async Task<bool> CheckUserLoggedInAsync(Login login)
		{
			using (var webClient = GetWebClient())
			{
				// Module logins are refreshed from the server unless a device change was already
				// detected; the flag is then cleared so the next call fetches again.
				if (login.IsModule && !IsDeviceModified)
				{
					login = await GetClientDeviceDetailsAsync(true, webClient).ConfigureAwait(false);
					if (login is null)
					{
						return false;
					}
				}
				IsDeviceModified = false;

				IEnumerable<Project> projects = await webClient.AppUsersClient.GetProjectsAsync(_token.Site).ConfigureAwait(false);
				// A null or empty project list counts as not logged in.
				if (projects is null || !projects.Any())
				{
					return false;
				}

				// The login's project must be among the site's projects, otherwise the login is
				// rejected.
				var project = projects.Where(p => p.Id == login.ProjectId).FirstOrDefault();
				if (project is null)
				{
					return false;
				}

				// zone id as zoneId
				await webClient.AppProjectsClient.GetProjectDetailsAsync(project, (Guid)login.ZoneId).ConfigureAwait(false);

				// Uses CancellationToken.None, so this request is not cancelled by Unsubscribe.
				var zone = await webClient.AppZonesClient
					.GetZoneDetailsAsync(login.ZoneId, string.Empty, System.Threading.CancellationToken.None)
					.ConfigureAwait(false);

				if (zone is null)
				{
					return false;
				}

				// Subscribe resets this flag, so the rehash telemetry is sent only when the flag
				// is set again after the last Subscribe.
				if (IsProjectModified)
				{
					Dictionary<string, string> properties = new Dictionary<string, string>
							{
								{ "Project name", project.Name },
								{ "Project Id", project.Id.ToString() },
								{ "Zone name", zone.Name },
								{ "Zone Id", login.ZoneId.ToString() },
							};

					LoggingManager.SendTelemetry("RehashedProject", properties);
				}

				// Set before the globals below are assigned; nothing global changes on the early
				// false returns above.
				ProjectData.Global.DontReloadProjectOnRehash = true;

				// The globals are assigned only after every lookup has succeeded, so a false
				// return leaves the previous project, login and zone in place.
				ProjectData.Global.Project = project;
				ProjectData.Global.Token = _token;
				AppData.Global.Login = login;
				App.Zone = zone;
				App.PanelType = (Veltelio.UnityWebService.Client.WallPanelType)login.PanelType;
			}

			return true;
		}
	}
}
