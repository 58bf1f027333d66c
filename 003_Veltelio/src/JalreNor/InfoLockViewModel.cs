/*
 * Drives a room panel's lock screen. It shows either the current alarm or an image and caption
 * chosen from the room's panel state, with the user's picture when the state is Unknown. Alarm
 * events from the room alarms and from the patient signal alarm all reach AlarmUpdate. Room alarms
 * are ignored while the patient signal alarm is above Active. Zone info changes refresh the names
 * and picture and re-derive the image, and setters that affect the computed visibility flags raise
 * their notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalreNor
{
	public class InfoLockViewModel : BaseInfoPanelViewModel
	{
		internal static readonly object AlarmsAndAlertsSyncObject = new object();

		/// <summary>
		/// Lifted comparison: with no patient signal alarm this is false.
		/// </summary>
		public bool IsPatientSignalAlarmActive => PatientSignalAlarm?.Status > AlarmStateCodes.Active;

		public bool IsAlarmVisible => AlarmItem != null;

		/// <summary>
		/// An alarm hides both the background and the main image. Without one, the background shows
		/// only when no main image is set.
		/// </summary>
		public bool IsBackgroundVisible => !IsAlarmVisible && MainImageSource == null;

		public bool IsMainImageVisible => !IsAlarmVisible && MainImageSource != null;

		private bool _isAvatarVisible;

		public bool IsAvatarVisible
		{
			get
			{
				return _isAvatarVisible;
			}

			set
			{
				if (_isAvatarVisible == value)
				{
					return;
				}

				_isAvatarVisible = value;
				OnPropertyChanged(nameof(IsAvatarVisible));
			}
		}

		private string _stateString;
		public string StateString
		{
			get
			{
				return _stateString;
			}

			set
			{
				if (string.Equals(_stateString, value, StringComparison.Ordinal))
				{
					return;
				}

				_stateString = value;
				OnPropertyChanged(nameof(StateString));
			}
		}

		private ImageSource _mainImage;
		public ImageSource MainImageSource
		{
			get
			{
				return _mainImage;
			}

			set
			{
				if (_mainImage == value)
				{
					return;
				}

				_mainImage = value;
				OnPropertyChanged(nameof(IsBackgroundVisible));
				OnPropertyChanged(nameof(IsMainImageVisible));

				OnPropertyChanged(nameof(MainImageSource));
			}
		}

		private ImageSource _userPic;
		public ImageSource AvatarImageSource
		{
			get
			{
				return _userPic;
			}

			set
			{
				if (_userPic == value)
				{
					return;
				}

				_userPic = value;
				OnPropertyChanged(nameof(AvatarImageSource));
			}
		}

		private AlarmViewModel _alarmViewModel;

		public AlarmViewModel AlarmItem
		{
			get
			{
				return _alarmViewModel;
			}

			set
			{
				if (_alarmViewModel == value)
				{
					return;
				}

				_alarmViewModel = value;
				OnPropertyChanged(nameof(IsAlarmVisible));
				OnPropertyChanged(nameof(IsBackgroundVisible));
				OnPropertyChanged(nameof(IsMainImageVisible));
				OnPropertyChanged(nameof(AlarmItem));
			}
		}

		private LayoutOptions _imageVerticalOption;

		public LayoutOptions ImageVerticalOption
		{
			get
			{
				return _imageVerticalOption;
			}

			set
			{
				if (EqualityComparer<LayoutOptions>.Default.Equals(_imageVerticalOption, value))
				{
					return;
				}

				_imageVerticalOption = value;
				OnPropertyChanged(nameof(ImageVerticalOption));
			}
		}

		private string _imageGradient;
		public string ImageGradient
		{
			get
			{
				return _imageGradient;
			}

			set
			{
				if (string.Equals(_imageGradient, value, StringComparison.Ordinal))
				{
					return;
				}

				_imageGradient = value;
				OnPropertyChanged(nameof(ImageGradient));
			}
		}

		/// <summary>
		/// Each read builds a new image source. It opens a fresh memory stream over the client's
		/// picture bytes on each load, or falls back to a bundled file. It also raises a change for
		/// CornerRadius, whose value depends on whether that picture exists.
		/// </summary>
		public ImageSource UserPicImageSource
		{
			get
			{
				OnPropertyChanged(nameof(CornerRadius));
				if (AppClient?.UserPicStreamAsBytes != null)
				{
					return ImageSource.FromStream(() => new MemoryStream(AppClient?.UserPicStreamAsBytes));
				}

				return ImageSource.FromFile("group_7.png");
			}
		}

		public double CornerRadius
		{
			get
			{
				// Width in pixels over density gives device-independent units: a 1280-pixel
				// display at density 2 yields 640, and without a user picture the radius is 512.
				// Reading this property also sets IsAvatarVisible.
				var logoSize = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;
				if (AppClient?.UserPicStreamAsBytes == null)
				{
					IsAvatarVisible = false;
					return logoSize * 0.8;
				}
				else
				{
					IsAvatarVisible = true;
					return logoSize;
				}
			}
		}

		public InfoLockViewModel()
		{
			// Hooks the base class callbacks so room state and patient signal alarm updates reach
			// this class.
			RoomStateUpdateAction = SetImageByPanelState;
			AlarmUpdateAction = AlarmUpdate;

			SetKeepScreenOn(true);
		}

		void AlarmUpdate(Alarm alarm)
		{
			// OnAlarmUpdated picks the item to show from the new alarm and the current one. The
			// visibility notifications below are raised even when the setter skips an unchanged
			// item.
			AlarmItem = OnAlarmUpdated(alarm, AlarmItem);

			OnPropertyChanged(nameof(IsAlarmVisible));
			OnPropertyChanged(nameof(IsBackgroundVisible));
			OnPropertyChanged(nameof(IsMainImageVisible));
		}

		/// <summary>
		/// The occurrence of alarms and alerts
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Alarm_Update(object sender, UpdateEventArgs e)
		{
			// Sender is the alarm raising the event, or the alarm itself when Start replays it. A
			// null sender is ignored.
			var alarm = (Alarm)sender;

			if (alarm == null)
			{
				return;
			}

			BackLog.AddBackLogInfo($"InfoLockViewModel Alarm_Update{alarm.FriendlyName} {alarm.Status}");

			// A patient signal alarm above Active keeps precedence, so other room alarms do not
			// replace it.
			if (IsPatientSignalAlarmActive)
			{
				return;
			}

			AlarmUpdate(alarm);
		}

		void Client_ZoneInfoChanged()
		{
			OnPropertyChanged(nameof(RoomName));
			OnPropertyChanged(nameof(UserName));
			OnPropertyChanged(nameof(UserPicImageSource));

			SetImageByPanelState();
		}

		// Subscribing to the event ZoneInfoChanged
		/// <summary>
		/// Start processing data
		/// </summary>
		public override void Start()
		{
			base.Start();
			// base.Start has already shown the room state and patient signal alarm. Here alarms
			// above Inactive are replayed before subscribing, so one already raised is shown at
			// once.
			Alarms?.ForEach(alarm =>
			{
				if (alarm.Status > AlarmStateCodes.Inactive)
				{
					Alarm_Update(alarm, null);
				}

				alarm.Update += Alarm_Update;
			});

			if (AppClient != null)
			{
				BackLog.AddBackLogInfo("Subscribed to ZoneInfoChanged");
				AppClient.ZoneInfoChanged += Client_ZoneInfoChanged;
			}

			// Runs once so names, picture and image are filled before any zone change arrives.
			Client_ZoneInfoChanged();
		}

		// Unsubscribing to the event ZoneInfoChanged
		/// <summary>
		/// Stop processing data
		/// </summary>
		public override void Stop()
		{
			if (AppClient != null)
			{
				BackLog.AddBackLogInfo("UnSubscribed from ZoneInfoChanged");
				AppClient.ZoneInfoChanged -= Client_ZoneInfoChanged;
			}

			Alarms?.ForEach(alarm =>
			{
				alarm.Update -= Alarm_Update;
			});

			// Cancel is run on a worker thread so Stop does not wait for it.
			Task.Run(() => UserPicImageSource?.Cancel());

			base.Stop();
		}

		void SetImageByPanelState()
		{
			ImageSource mainImage = null; ;
			var roomState = RoomState?.Status ?? PanelState.Unknown;

			// Unknown lets the avatar fill the space, and every other state centers its image.
			ImageVerticalOption = roomState == PanelState.Unknown ? LayoutOptions.FillAndExpand : LayoutOptions.Center;

			// Statuses not listed here leave gradient and caption as they were and clear the main
			// image.
			switch (roomState)
			{
				case PanelState.Unknown:
					AvatarImageSource = UserPicImageSource;
					ImageGradient = null;
					StateString = string.Empty;
					break;
				case PanelState.Visit:
					mainImage = ImageSource.FromFile("visitors.png");
					ImageGradient = Application.Current.Resources["BeigeGradient"].ToString();
					StateString = AppResources.Visit;
					break;
				case PanelState.DoNotDisturb:
					mainImage = ImageSource.FromFile("do_not_disturb.png");
					ImageGradient = Application.Current.Resources["BeigeGradient"].ToString();
					StateString = AppResources.DoNotDisturb;
					break;
				case PanelState.Contagion:
					mainImage = ImageSource.FromFile("biohazard.png");
					ImageGradient = Application.Current.Resources["YellowGradient"].ToString();
					StateString = string.Empty;
					break;
				case PanelState.Cleaning:
					mainImage = ImageSource.FromFile("cleaning.png");
					ImageGradient = Application.Current.Resources["LightGreenGradient"].ToString();
					StateString = AppResources.Cleaning;
					break;
			}

			MainImageSource = mainImage;
		}
	}
}
