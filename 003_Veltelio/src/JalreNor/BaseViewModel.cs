/*
 * Gives every screen the same view onto the zone: the zone objects are read through App.Client on
 * each access, so they are all null while there is no client, and the availability flags and the
 * function count follow from them. A subclass adds its controller objects to
 * ModelControllerObjects, Start hands that list to the manager for subscribing, and Stop is where
 * a subclass unhooks its events. Commands run controller actions, move between pages and show
 * dialogs on the main page, and a failed action is logged and shown in the error strip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// Base of the screens' view models: the zone's controller objects through the client's
    /// ControllerClientManager, the navigation commands, the dialogs and the error strip. Start
    /// subscribes ModelControllerObjects on the controller.
    /// </summary>
    public class BaseViewModel : ObservableObject
    {
        private bool _isError;
        private string _errorState;
        private Color _errorStateColor = UIUtils.RedColor;
        private bool _isSliderVisible;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first tap never counts as the second of a pair.
        /// </summary>
        private DateTime _lastTapTime;
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Null entries are allowed; the manager skips them when subscribing.
        /// </summary>
        public List<ControllerObject> ModelControllerObjects { get; } = new List<ControllerObject>();

        public bool IsChild { get; set; }

        public JalreNorClient AppClient => App.Client;

        public ControllerClientManager CCManager => AppClient?.ControllerClientManager;

        #region Zone

        public Alarm PatientSignalAlarm => CCManager?.PatientSignalAlarm;

        public List<Alarm> Alarms => CCManager?.Alarms;

        public RoomLightModus RoomLight => CCManager?.RoomLight;

        public Blinds Blind => CCManager?.Blind;

        public AirFlowModus AirFlowModus => CCManager?.AirFlowModus;

        public Thermostat Thermostat => CCManager?.Thermostat;

        public ThermostatModusSettings ThermostatModusSettings => CCManager?.ThermostatModusSettings;

        public bool IsRoomLightAvailable => RoomLight != null;

        public bool IsBlindsAvailable => Blind != null;

        public bool IsAirFlowModusAvailable => AirFlowModus != null;

        /// <summary>
        /// Heat counts only when both the thermostat and its modus settings exist.
        /// </summary>
        public bool IsThermostatAvailable => Thermostat != null && ThermostatModusSettings != null;

        /// <summary>
        /// How many of lights, blinds, air and heat the zone has.
        /// </summary>
        public int FuctionsCount => new[] { IsRoomLightAvailable, IsBlindsAvailable, IsAirFlowModusAvailable, IsThermostatAvailable }.Count(isAvailable => isAvailable);

        /// <summary>
        /// True when FuctionsCount is at least one; with lights and heat but no blinds or air the
        /// count is 2.
        /// </summary>
        public bool IsFunctionsNotEmpty => FuctionsCount > 0;

        /// <summary>
        /// False when the zone has no patient signal alarm.
        /// </summary>
        public bool IsPresent => PatientSignalAlarm?.Status == AlarmStateCodes.Present;

        public string RoomName => App.Zone?.Name;

        public string UserName => AppClient?.UserState;

        public string AppVersion => Utils.AppVersion();

        #endregion

        #region Error strip

        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        public string ErrorState
        {
            get => _errorState;
            set => SetProperty(ref _errorState, value);
        }

        public Color ErrorStateColor
        {
            get => _errorStateColor;
            set => SetProperty(ref _errorStateColor, value);
        }

        #endregion

        public bool IsSliderVisible
        {
            get => _isSliderVisible;
            set => SetProperty(ref _isSliderVisible, value);
        }

        /// <summary>
        /// Made on first use and again after DisposeCancellationToken.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource => _cancellationTokenSource ?? (_cancellationTokenSource = new CancellationTokenSource());

        public void DisposeCancellationToken()
        {
            // Cancelling before disposing lets work holding the token see the cancellation;
            // clearing the field makes the next read create a fresh source.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
        }

        public virtual void Start()
        {
            // The subscription is not awaited: the manager queues it behind earlier registrations,
            // and nothing happens when there is no client.
            CCManager?.SubscribeAsync(ModelControllerObjects);
        }

        /// <summary>
        /// Empty so subclasses can unhook their handlers here and call it last.
        /// </summary>
        public virtual void Stop()
        {
        }

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new Command.
        /// </summary>
        public ICommand InvokeFunctionCommand => new Command<ControllerAction>(async action =>
        {
            // A null action, such as one taken from a missing zone object, does nothing.
            if (action == null)
            {
                return;
            }

            try
            {
                await action.InvokeAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // The failure is logged with the action's name, and its message is shown in the
                // error strip.
                BackLog.AddBackLogError("InvokeFunction " + action.Name + ": " + e.Message);
                ErrorState = e.Message;
                IsError = true;
            }
        });

        public ICommand PopAsyncCommand => new Command(async () => await UIUtils.NavigationPopAsync(Application.Current.MainPage.Navigation));

        public ICommand ViewRoomPanelCommand => new Command(async () => await PushAsync(new RoomPanelPage()));

        public ICommand ViewInfoPanelCommand => new Command(async () => await PushAsync(new InfoPanelPage()));

        public ICommand ViewInfoPanelSettingsCommand => new Command(async () => await PushAsync(new InfoPanelSettingsPage()));

        public ICommand ViewGlobalSettingsCommand => new Command(async () => await PushAsync(new GlobalSettingsPage()));

        public ICommand ShowLoggingToolCommand => new Command(async () => await PushAsync(new LoggingPage()));

        /// <summary>
        /// Opens the settings of the zone's light, air or heat; with more than one of them the user
        /// chooses.
        /// </summary>
        public ICommand ViewSettingsCommand => new Command(async () =>
        {
            var pages = new List<(string Name, Func<Page> Create)>();
            if (IsRoomLightAvailable)
            {
                pages.Add((AppResources.Light, () => new CustomizeLightPage()));
            }
            if (IsAirFlowModusAvailable)
            {
                pages.Add((AppResources.Airflow, () => new CustomizeAirPage()));
            }
            if (IsThermostatAvailable)
            {
                pages.Add((AppResources.Heating, () => new CustomizeHeatPage()));
            }

            // With exactly one page it opens at once; otherwise the user picks from an action
            // sheet, so a zone with none still gets a sheet holding only cancel. With light and
            // heat present the sheet lists Light and Heating.
            var name = pages.Count == 1 ? pages[0].Name : await DisplayActionSheet(string.Empty, AppResources.Cancel, pages.Select(p => p.Name).ToArray());
            // Cancel, or a sheet with no entries, matches no name and leaves the default tuple,
            // whose Create is null, so nothing is pushed.
            var chosen = pages.FirstOrDefault(p => p.Name == name);
            if (chosen.Create != null)
            {
                await PushAsync(chosen.Create());
            }
        });

        /// <summary>
        /// Runs the command given as parameter when the second tap follows the first within half a
        /// second.
        /// </summary>
        public ICommand CustomDoubleTapCommand => new Command<ICommand>(command =>
        {
            var now = DateTime.UtcNow;
            // The time is stored on every tap, so three taps 300 ms apart run the command twice,
            // on the second and third tap, while taps 600 ms apart never run it.
            if (now - _lastTapTime < TimeSpan.FromMilliseconds(500))
            {
                command?.Execute(null);
            }
            _lastTapTime = now;
        });

        /// <summary>
        /// Only shows the slider; nothing here hides it again.
        /// </summary>
        public ICommand ShowSliderCommand => new Command(() => IsSliderVisible = true);

        private static Task PushAsync(Page page)
        {
            return Application.Current.MainPage.Navigation.PushAsync(page);
        }

        #endregion

        #region Dialogs

        public void DisplayMessage(string title, string message)
        {
            // Returns at once; the alert is queued on the main thread and the caller does not wait
            // for it to close.
            Device.BeginInvokeOnMainThread(async () => await Application.Current.MainPage.DisplayAlert(title, message, AppResources.OK));
        }

        public void DisplayMessage(string message)
        {
            DisplayMessage(string.Empty, message);
        }

        /// <summary>
        /// The extra choice, when given, follows the buttons. Returns the chosen text, or the cancel
        /// text.
        /// </summary>
        public Task<string> DisplayActionSheet(string title, string cancel, string[] buttons, string extra = null)
        {
            // With buttons A and B and extra More the sheet lists A, B, More; no destructive
            // button is passed.
            var choices = extra == null ? buttons : buttons.Concat(new[] { extra }).ToArray();
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayActionSheet(title, cancel, null, choices));
        }

        public Task<string> DisplayPromptAsync(string title, string message, string initialValue)
        {
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayPromptAsync(title, message, AppResources.OK, AppResources.Cancel, initialValue: initialValue));
        }

        public Task<bool> DisplayYesNoMessageAsync(string title, string message)
        {
            // True for Yes, false for No.
            return Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayAlert(title, message, AppResources.Yes, AppResources.No));
        }

        #endregion

        #region Alarms

        /// <summary>
        /// The item to show for an alarm that changed: the alarm while it is in any state but
        /// Inactive; once Inactive, nothing if it was the one shown, else the item already shown.
        /// </summary>
        public AlarmViewModel OnAlarmUpdated(Alarm alarm, AlarmViewModel alarmItem)
        {
            // Relies on every active state ordering after Inactive, and each such update builds a
            // new item. With alarm A shown and alarm B turning Inactive, A stays shown.
            if (alarm.Status > AlarmStateCodes.Inactive)
            {
                return new AlarmViewModel(alarm);
            }

            return alarmItem?.Alarm == alarm ? null : alarmItem;
        }

        public void SetKeepScreenOn(bool isKeepScreenOn)
        {
            Device.BeginInvokeOnMainThread(() => DeviceDisplay.KeepScreenOn = isKeepScreenOn);
        }

        /// <summary>
        /// The siren loops during an emergency call and a call for assistance sounds once; in any
        /// other state the sound stops.
        /// </summary>
        public void PlayAlarmSoundIfRequired(Alarm alarm)
        {
            // A null alarm falls to the default case and stops the sound; nothing plays when no
            // media service is set.
            switch (alarm?.Status)
            {
                case AlarmStateCodes.EmergencyCall:
                    Utils.MediaService?.StartPlaying("EMERGENCY", true);
                    break;
                case AlarmStateCodes.Assistance:
                    Utils.MediaService?.StartPlaying("STATE", false);
                    break;
                default:
                    Utils.MediaService?.StopPlaying();
                    break;
            }
        }

        #endregion
    }
}
