/*
 * Room panel base: it adds the patient signal alarm to the controller objects, and builds a child
 * light view model when a room light is available. The child's night light changes flow back
 * through OnNightLightChanged into IsNightLightOn. Start and Stop wrap the child's lifecycle
 * around the base one: the child starts after the base and stops before it.
 */
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xamarin.Forms;

namespace JalreNor
{
    public class BaseRoomPanelViewModel : BaseViewModel
    {
        private BaseLightViewModel _baseLightViewModel;
        private bool _isNightLightOn;


        public BaseLightViewModel BaseLightViewModel
        {
            get
            {
                return _baseLightViewModel;
            }

            set
            {
                if (Equals(_baseLightViewModel, value))
                {
                    return;
                }

                _baseLightViewModel = value;
                OnPropertyChanged(nameof(BaseLightViewModel));
            }
        }
        public bool IsNightLightOn
        {
            get
            {
                return _isNightLightOn;
            }

            set
            {
                if (_isNightLightOn == value)
                    return;


                _isNightLightOn = value;
                OnPropertyChanged(nameof(IsNightLightOn));
            }
        }
        public BaseRoomPanelViewModel()
        {
            ModelControllerObjects.Add(PatientSignalAlarm);
            if (IsRoomLightAvailable)
            {
                // The runtime type is already the derived one inside this base constructor, so the
                // check works for RoomLockViewModel. Only that lock view reacts to the night
                // light, and it stacks lights vertically when FuctionsCount is below 2 (for
                // example 1 gives Vertical, 2 gives Horizontal). Every other subclass gets
                // Horizontal.
                bool isRoomLockView = this is RoomLockViewModel;
                BaseLightViewModel = new BaseLightViewModel
                {
                    IsChild = true,
                    IsReactOnNightLight = isRoomLockView,
                    NightLightChanged = OnNightLightChanged,
                    LightsOrientation = isRoomLockView ? FuctionsCount < 2 ? StackOrientation.Vertical : StackOrientation.Horizontal : StackOrientation.Horizontal
                };
            }
        }

        /// <summary>
        /// Passed to the child as NightLightChanged, so the child's night light state is mirrored
        /// here for binding.
        /// </summary>
        public void OnNightLightChanged(bool value)
        {
            IsNightLightOn = value;
        }

        public override void Start()
        {
            base.Start();
            // The child exists only when IsRoomLightAvailable was true at construction, hence the
            // null-conditional call.
            BaseLightViewModel?.Start();
        }

        public override void Stop()
        {
            BaseLightViewModel?.Stop();
            base.Stop();
        }
    }
}
