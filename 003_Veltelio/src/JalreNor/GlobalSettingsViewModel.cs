/*
 * Backs the settings screen. When built, it reads brightness, auto-brightness, media volume, panel
 * type and the debug-log flag from the native services. It writes them back when the user finishes
 * a slider drag or toggles a switch. Commands guarded by IsLoading ask the user before resetting
 * defaults, switching the panel GUI, logging off, rebooting or resetting the network. Start and
 * Stop attach and detach the download progress handler that feeds DownloadPercentComplete, which
 * in turn gates the update check.
 */
using System;
using System.Windows.Input;
using Veltelio.UnityWebService.Client;
using Xamarin.Forms;

namespace JalreNor
{
	public partial class GlobalSettingsViewModel : BaseViewModel
	{
		private int _mediaMaxVolume;

		private double _brightnessValue;
		/// <summary>
		/// Gets or sets the brightness value of panel
		/// </summary>
		public double BrightnessValue
		{
			get
			{
				return _brightnessValue;
			}

			set
			{
				if (_brightnessValue == value)
				{
					return;
				}

				_brightnessValue = value;
				// Raising a change for the command makes bindings fetch a fresh command. The
				// device brightness itself is only written when that command runs.
				OnPropertyChanged(nameof(BrightnessDimmerDragCompletedCommand));
				OnPropertyChanged(nameof(BrightnessValue));
			}
		}

		private bool _autoBrightnessValue;
		/// <summary>
		/// Gets or sets whether the brightness of panel is set automatically
		/// </summary>
		public bool AutoBrightnessValue
		{
			get
			{
				return _autoBrightnessValue;
			}

			set
			{
				if (_autoBrightnessValue == value)
				{
					return;
				}

				// The value is written to the device and then read back, so the field holds what
				// the service reports rather than what was requested.
				Utils.NativeService.BrightnessAuto = value;
				_autoBrightnessValue = Utils.NativeService.BrightnessAuto;
				OnPropertyChanged(nameof(AutoBrightnessValue));
			}
		}

		private bool _isDebugLogEnabled;
		public bool IsDebugLogEnabled
		{
			get
			{
				return _isDebugLogEnabled;
			}

			set
			{
				if (_isDebugLogEnabled == value)
				{
					return;
				}

				_isDebugLogEnabled = value;
				// Persists the new flag before listeners are notified.
				OnIsDebugLogEnabledChanged();
				OnPropertyChanged(nameof(IsDebugLogEnabled));
			}
		}

		private double _soundValue;
		/// <summary>
		/// Gets or sets the volume value of panel
		/// </summary>
		public double SoundValue
		{
			get
			{
				return _soundValue;
			}

			set
			{
				if (_soundValue == value)
				{
					return;
				}

				_soundValue = value;
				OnPropertyChanged(nameof(SoundDimmerDragCompletedCommand));
				OnPropertyChanged(nameof(SoundValue));
			}
		}

		private int _panelType;
		/// <summary>
		/// Type of panel
		/// </summary>
		public int PanelTypeInt
		{
			get
			{
				return _panelType;
			}

			set
			{
				if (_panelType == value)
				{
					return;
				}

				_panelType = value;
				OnPropertyChanged(nameof(PanelTypeInt));
			}
		}

		private string _panelTypeString;
		/// <summary>
		/// Type of panel
		/// </summary>
		public string PanelTypeString
		{
			get
			{
				return _panelTypeString;
			}

			set
			{
				if (string.Equals(_panelTypeString, value, StringComparison.Ordinal))
				{
					return;
				}

				_panelTypeString = value;
				OnPropertyChanged(nameof(PanelTypeString));
			}
		}

		private float _downloadPercentComplete;
		public float DownloadPercentComplete
		{
			get
			{
				return _downloadPercentComplete;
			}

			set
			{
				if (_downloadPercentComplete == value)
				{
					return;
				}

				_downloadPercentComplete = value;
				OnPropertyChanged(nameof(DownloadPercentComplete));
			}
		}

		/// <summary>
		/// A constructor
		/// </summary>
		public GlobalSettingsViewModel()
		{
			// Assigned to the field directly so that building the view model does not write the
			// current value back to the device.
			_autoBrightnessValue = Utils.NativeService.BrightnessAuto;
			BrightnessValue = Utils.NativeService.Brightness;
			_mediaMaxVolume = Utils.MediaService.MediaMaxVolume;
			// SoundValue is kept as a fraction of the device maximum, and the drag command scales
			// it back to a volume step.
			SoundValue = Utils.MediaService.MediaVolume / _mediaMaxVolume;
			// The enum is stored shifted down by one as a zero-based index, and
			// ApplyPanelGuiCommand adds the one back. Example: an enum value of 2 becomes index 1.
			PanelTypeInt = (int)App.PanelType - 1;
			IsDebugLogEnabled = BackLog.GetDebugLogEnabled();
		}

		/// <summary>
		///  brightness bar command
		/// </summary>
		public ICommand BrightnessDimmerDragCompletedCommand
		{
			// Truncates to an integer, so 75.9 is written as 75.
			get => new Command(() => Utils.NativeService.Brightness = (int)BrightnessValue);
		}

		public ICommand SoundDimmerDragCompletedCommand
		{
			get => new Command(() =>
			{
				// Scales the fraction to device steps, clamps below at zero and truncates: 0.5
				// with a maximum of 15 sets volume 7.
				Utils.MediaService.SetMediaVolume((int)Math.Max(0, SoundValue * _mediaMaxVolume));
			});
		}

		/// <summary>
		/// Reset to default
		/// </summary>
		public ICommand ResetToDefaultsCommand
		{
			get => new Command(async () =>
			{
				if (IsLoading) return;
				IsLoading = true;

				if (await DisplayYesNoMessageAsync(AppResources.ResetToDefaults, AppResources.LogoutQuestion))
				{
					InvokeFunctionCommand.Execute(CCManager?.DefaultSetting?.ResetAction);
				}

				IsLoading = false;
			});
		}

		public ICommand CheckForTheUpdatesCommand
		{
			get => new Command(async () =>
			{
				if (IsLoading) return;
				IsLoading = true;

				// The update check is skipped once any download progress has been reported, and
				// any error from the request is swallowed.
				if (_downloadPercentComplete == 0)
				{
					try
					{
						await AppClient.GetSoftwareUpdateAsync(CancellationTokenSource.Token);
					}
					catch
					{
					}
				}

				IsLoading = false;
			});
		}

		public ICommand ApplyPanelGuiCommand
		{
			get => new Command(async () =>
			{
				if (IsLoading) return;
				IsLoading = true;
				var message = string.Format(AppResources.DoWantGuiForZone, PanelTypeString, App.Zone?.Name);
				if (await DisplayYesNoMessageAsync(string.Empty, message))
				{
					// After the panel type changes, the client subscription is dropped and the app
					// returns to the lock page.
					App.PanelType = (WallPanelType)PanelTypeInt + 1;
					AppClient.Unsubscribe();
					App.NavigateToLockPage();
				}

				IsLoading = false;
			});
		}

		/// <summary>
		/// Log off
		/// </summary>
		public ICommand LogOffCommand
		{
			get => new Command(async () =>
			{
				if (IsLoading) return;
				IsLoading = true;

				if (await DisplayYesNoMessageAsync(AppResources.LoggingOut, AppResources.LogoutQuestion))
				{
					await App.NavidateToLogin();
				}

				IsLoading = false;
			});
		}

		/// <summary>
		///  reboot or reset network 
		/// </summary>
		public ICommand RebootCommand =>
			new Command(async () =>
			{
				if (IsLoading) return;
				IsLoading = true;

				var result = await DisplayActionSheet(
					string.Empty,
					AppResources.Cancel,
					new[] { AppResources.Reboot, AppResources.ResetNetwork });

				// Cancel or any other answer does nothing.
				if (result == AppResources.Reboot)
				{
					Utils.NativeService.ExecCommand(new[] { "/system/xbin/su", "-c", "reboot now" });
				}
				else if (result == AppResources.ResetNetwork)
				{
					Utils.NativeService.ExecCommand(new[] { "/system/xbin/su" }, "ifconfig eth0 dhcp start");
				}

				IsLoading = false;
			});

		/// <summary>
		/// Execute when debug log enabled or disabled
		/// </summary>
		private void OnIsDebugLogEnabledChanged()
		{
			BackLog.SetDebugLogEnabled(IsDebugLogEnabled);
		}

		private void ProgressReporter_ProgressChanged(object sender, DownloadBytesProgress downloadBytesProgress)
		{
			DownloadPercentComplete = downloadBytesProgress.PercentComplete;
		}

		/// <summary>
		/// Start subscriptions on events
		/// </summary>
		public override void Start()
		{
			base.Start();
			if (AppClient != null)
			{
				AppClient.DownloadProgressChanged += ProgressReporter_ProgressChanged;
			}
		}

		/// <summary>
		/// Stop subscriptions on events
		/// </summary>
		public override void Stop()
		{
			if (AppClient != null)
			{
				AppClient.DownloadProgressChanged -= ProgressReporter_ProgressChanged;
			}
			base.Stop();
		}
	}
}
