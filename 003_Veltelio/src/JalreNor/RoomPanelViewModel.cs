/*
 * View model for the room panel opened for a patient signal. It exposes the present, normal,
 * emergency and assistance functions from CCManager, plus button states derived from
 * PatientSignalAlarm.Status. The constructor sets IsLoading and fires the present function's
 * reset. Alarm_Update keeps the screen on while the alarm is active and pops the page once it
 * turns inactive after loading. It also plays the alarm sound if required and refreshes the
 * derived states. Start and Stop attach and detach that handler on PatientSignalAlarm.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltelio;
using Xamarin.Forms;
using Veltelio.UnityWebService.Client;

namespace JalreNor
{
    public class RoomPanelViewModel : BaseRoomPanelViewModel
    {
        private bool _isPresentActive = true;
        public Alarm PresentFunction => CCManager?.PresentFunction;
        public Alarm NormalFunction => CCManager?.NormalFunction;
        public Alarm EmergencyFunction => CCManager?.EmergencyFunction;
        public Alarm AssistanceFunction => CCManager?.AssistanceFunction;
        /// <summary>
        /// A missing alarm counts as Inactive. Normal is available unless the status is Assistance
        /// or EmergencyCall. For example, Assistance gives IsNormalActive false, IsAssistanceActive
        /// true and IsAssistanceCurrent true.
        /// </summary>
        public bool IsNormalActive => (PatientSignalAlarm?.Status ?? AlarmStateCodes.Inactive) != AlarmStateCodes.Assistance && (PatientSignalAlarm?.Status ?? AlarmStateCodes.Inactive) != AlarmStateCodes.EmergencyCall;
        public bool IsPresentActive
        {
            get
            {
                return _isPresentActive;
            }

            set
            {
                if (_isPresentActive == value)
                    return;

                _isPresentActive = value;
                OnPropertyChanged(nameof(IsPresentActive));
            }
        }
        public bool IsEmergencyActive
        {
            get
            {
                return _isEmergencyActive;
            }

            set
            {
                if (_isEmergencyActive == value)
                    return;

                _isEmergencyActive = value;
                OnPropertyChanged(nameof(IsEmergencyActive));
            }
        }
        /// <summary>
        /// Only an emergency call disables assistance. While assistance is current, assistance
        /// stays available.
        /// </summary>
        public bool IsAssistanceActive => (PatientSignalAlarm?.Status ?? AlarmStateCodes.Inactive) != AlarmStateCodes.EmergencyCall;
        public bool IsEmergencyCurrent => (PatientSignalAlarm?.Status ?? AlarmStateCodes.Inactive) == AlarmStateCodes.EmergencyCall;
        public bool IsAssistanceCurrent => (PatientSignalAlarm?.Status ?? AlarmStateCodes.Inactive) == AlarmStateCodes.Assistance;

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
        public StackOrientation BlindsOrientation => StackOrientation.Horizontal;
        public double BlindsSpacing => UIUtils.SmallButtonsLayoutSpacing;


        private IEnumerable<SegmentedControlItem> _segmentedControlItems;
        private bool _isEmergencyActive = true;

        public RoomPanelViewModel()
        {
            SegmentedControlItems = new List<SegmentedControlItem>
            {
                new SegmentedControlItem { Icon = string.Empty, Text = AppResources.Day, Command = InvokeFunctionCommand, CommandParameter = RoomLight?.NormalAction},
                new SegmentedControlItem { Icon = string.Empty, Text = AppResources.Evening, Command = InvokeFunctionCommand, CommandParameter = RoomLight?.DimmedAction},
                new SegmentedControlItem { Icon = string.Empty, Text = AppResources.Night, Command = InvokeFunctionCommand, CommandParameter = RoomLight?.NightAction},
            };
            IsLoading = true;
            // The reset action runs on a pool thread and is not awaited. IsLoading set just above
            // makes the following status updates clear loading instead of closing the page.
            Task.Run(() => PresentFunction.ResetAction.InvokeAsync());
            SetKeepScreenOn(false);
        }

        /// <summary>
        /// The sender is ignored and PatientSignalAlarm is always read, which is why Start can pass
        /// null. Start subscribes this only after checking that PatientSignalAlarm is non-null.
        /// </summary>
        private void Alarm_Update(object sender, UpdateEventArgs e)
        {
            BackLog.AddBackLogDebug("ALARM STATE UPDATED " + PatientSignalAlarm.Status);
            if ((PatientSignalAlarm?.Status ?? AlarmStateCodes.Inactive) == AlarmStateCodes.Inactive)
            {
                // While IsLoading is set, an inactive status does not close the page. Only an
                // inactive update that arrives after loading has been cleared pops it.
                if (!IsLoading)
                {
                    SetKeepScreenOn(false);
                    Device.BeginInvokeOnMainThread(() => PopAsyncCommand.Execute(null));
                }
            }
            else
            {
                SetKeepScreenOn(true);
            }

            // Cleared by the first update, so the next inactive status closes the page.
            IsLoading = false;
            PlayAlarmSoundIfRequired(PatientSignalAlarm);
            // These properties are derived from the alarm status, so each update re-raises them
            // for the bound buttons.
            OnPropertyChanged(nameof(IsPresent));

            OnPropertyChanged(nameof(IsAssistanceCurrent));
            OnPropertyChanged(nameof(IsEmergencyCurrent));
            OnPropertyChanged(nameof(IsNormalActive));
            OnPropertyChanged(nameof(IsAssistanceActive));
        }

        public override void Start()
        {
            base.Start();
            if (PatientSignalAlarm != null)
            {
                // Pushes the current status once before subscribing, so the view starts in sync.
                Alarm_Update(null, null);
                PatientSignalAlarm.Update += Alarm_Update;
            }
        }


        public override void Stop()
        {
            // The same check as Start ensures the handler is detached only when it could have been
            // attached.
            if (PatientSignalAlarm != null)
            {
                PatientSignalAlarm.Update -= Alarm_Update;
            }

            base.Stop();
        }
    }
}
