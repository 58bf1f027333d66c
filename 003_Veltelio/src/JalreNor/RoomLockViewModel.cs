/*
 * View model for the room lock screen. It exposes air and heat sub view models, a
 * day/evening/night segmented control for the room light, and the alarm currently shown. Start
 * subscribes to every alarm in Alarms and to PatientSignalAlarm, and pushes the initial state
 * through Alarm_Update. Stop detaches the same handlers before calling base.Stop. A patient signal
 * alarm while IsPresent opens the room panel instead of showing an alarm item. The screen's
 * keep-on state follows whether an alarm item is visible.
 */
using System.Collections.Generic;
using Veltelio;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Veltelio.UnityWebService.Client;
using Xamarin.Essentials;

namespace JalreNor
{
    public class RoomLockViewModel : BaseRoomPanelViewModel
    {
        private CustomizeAirViewModel _customizeAirViewModel;
        private CustomizeHeatViewModel _customizeHeatViewModel;
        private AlarmViewModel _alarmItem;
        private IEnumerable<SegmentedControlItem> _segmentedControlItems;


        public CustomizeAirViewModel CustomizeAirViewModel
        {
            get
            {
                return _customizeAirViewModel;
            }

            set
            {
                if (Equals(_customizeAirViewModel, value))
                {
                    return;
                }
                _customizeAirViewModel = value;
                OnPropertyChanged(nameof(CustomizeAirViewModel));
            }
        }

        public CustomizeHeatViewModel CustomizeHeatViewModel
        {
            get
            {
                return _customizeHeatViewModel;
            }

            set
            {
                if (Equals(_customizeHeatViewModel, value))
                {
                    return;
                }
                _customizeHeatViewModel = value;
                OnPropertyChanged(nameof(CustomizeHeatViewModel));
            }
        }

        public AlarmViewModel AlarmItem
        {
            get
            {
                return _alarmItem;
            }

            set
            {
                if (Equals(_alarmItem, value))
                {
                    return;
                }

                _alarmItem = value;
                // IsAlarmVisible is derived from AlarmItem, so it is notified together with it.
                OnPropertyChanged(nameof(IsAlarmVisible));
                OnPropertyChanged(nameof(AlarmItem));
            }
        }

        public bool IsAlarmVisible => AlarmItem != null;

        /// <summary>
        /// Layout depends on how many functions the room has. For example, a FuctionsCount of 3
        /// gives a horizontal row with small spacing, and 2 gives a vertical stack with spacing 0.
        /// </summary>
        public StackOrientation BlindsOrientation => FuctionsCount >= 3 ? StackOrientation.Horizontal : StackOrientation.Vertical;

        public double BlindsSpacing => FuctionsCount >= 3 ? UIUtils.SmallButtonsLayoutSpacing : 0;


        public IEnumerable<SegmentedControlItem> SegmentedControlItems
        {
            get
            {
                return _segmentedControlItems;
            }

            set
            {
                if (Equals(SegmentedControlItems, value))
                {
                    return;
                }
                _segmentedControlItems = value;
                OnPropertyChanged(nameof(SegmentedControlItems));
            }
        }

        public RoomLockViewModel()
        {
            // Each segment invokes the matching room light action. When RoomLight is null the
            // segments are still built, with null parameters.
            SegmentedControlItems = new List<SegmentedControlItem>
            {
                new SegmentedControlItem { Icon = "sun.png", Text = AppResources.Day, Command = InvokeFunctionCommand, CommandParameter = RoomLight?.NormalAction},
                new SegmentedControlItem { Icon = "sunset.png", Text = AppResources.Evening, Command = InvokeFunctionCommand, CommandParameter = RoomLight?.DimmedAction},
                new SegmentedControlItem { Icon = "moon.png", Text = AppResources.Night, Command = InvokeFunctionCommand, CommandParameter = RoomLight?.NightAction},
            };
            // Requested once at construction, so the lock screen keeps the device awake.
            Utils.NativeService.WakeLockScreenOn();
        }

        /// <summary>
        /// Shared handler for the patient signal alarm and for every alarm in Alarms. If the
        /// patient signal is raised while IsPresent, the room panel opens on the main thread and
        /// the alarm item is left untouched. Otherwise AlarmItem becomes whatever OnAlarmUpdated
        /// returns for this alarm and the current item, and keep-screen-on follows the result.
        /// </summary>
        private void Alarm_Update(object sender, UpdateEventArgs e)
        {
            Alarm alarm = (Alarm)sender;
            if (alarm is null)
            {
                return;
            }

            if (alarm.AlarmType == AlarmType.PatientSignalAlarmState)
            {
                if (IsPresent)
                {
                    Device.BeginInvokeOnMainThread(() => ViewRoomPanelCommand.Execute(null));
                    return;
                }
            }

            AlarmItem = OnAlarmUpdated(alarm, AlarmItem);
            OnPropertyChanged(nameof(IsAlarmVisible));
            SetKeepScreenOn(IsAlarmVisible);
        }

        private void Alarms_Update(object sender, UpdateEventArgs e)
        {
            Alarm alarm = (Alarm)sender;
            if (alarm is null)
            {
                return;
            }
            // Logs the alarm name and status before forwarding to the shared handler.
            BackLog.AddBackLogInfo("ALARMS STATE UPDATED  " + alarm.FriendlyName + " " + alarm.Status);
            Alarm_Update(alarm, null);
        }

        public override void Start()
        {
            base.Start();

            CustomizeAirViewModel?.Start();
            CustomizeHeatViewModel?.Start();

            // Only alarms whose Status is above Inactive are pushed at start, but every alarm is
            // subscribed, so later activations still arrive.
            Alarms?.ForEach(alarm =>
            {
                if (alarm.Status > AlarmStateCodes.Inactive)
                {
                    Alarm_Update(alarm, null);
                }

                alarm.Update += Alarms_Update;
            });

            if (PatientSignalAlarm != null)
            {
                // The patient signal alarm is pushed once at start whatever its status, then
                // subscribed.
                Alarm_Update(PatientSignalAlarm, null);
                PatientSignalAlarm.Update += Alarm_Update;
            }
        }

        /// <summary>
        /// Detaches the same handler methods that Start attached. The sub view models stop before
        /// the base class.
        /// </summary>
        public override void Stop()
        {
            CustomizeAirViewModel?.Stop();
            CustomizeHeatViewModel?.Stop();

            Alarms?.ForEach(alarm =>
            {
                alarm.Update -= Alarms_Update;
            });

            if (PatientSignalAlarm != null)
            {
                PatientSignalAlarm.Update -= Alarm_Update;
            }

            base.Stop();
        }
    }
}
