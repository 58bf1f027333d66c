/*
 * Binds a two-state switch control to an OnOffSwitch device. A user toggle sets Value, which runs
 * OnOffSwitchCommand to call TurnOnAsync or TurnOffAsync. IsLoading blocks further toggles until
 * that call ends, and a failed call flips the switch back on the main thread. Device Update events
 * write the status straight into the backing field, so no command is sent back to the device.
 * Start reads the current status and subscribes, and Stop unsubscribes.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Veltelio;

namespace JalreNor
{
    public class LightOnOffSwitchViewModel : ObservableObject
    {
        #region Service Provider

        private OnOffSwitch _onOffSwitch;
        public OnOffSwitch OnOffSwitch
        {
            get
            {
                return _onOffSwitch;
            }
            private set
            {
                // Enabled reads through OnOffSwitch, so its change event is raised along with
                // OnOffSwitch's; the same instance raises nothing.
                if (Equals(_onOffSwitch, value))
                {
                    return;
                }
                _onOffSwitch = value;
                OnPropertyChanged("Enabled");
                OnPropertyChanged("OnOffSwitch");
            }
        }

        #endregion

        #region Properties

        public bool _value;

        public bool Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (_value == value)
                {
                    return;
                }
                if (IsLoading)
                {
                    // The command drops a toggle made while a request is in flight, so keep the
                    // current state and let the binding read it back.
                    OnPropertyChanged("Value");
                    return;
                }
                _value = value;
                // _value is set before the command runs so the binding shows the new state at
                // once; a failed call reverts it.
                OnOffSwitchCommand.Execute(_value);
                OnPropertyChanged("Value");
            }
        }

        public bool Enabled
        {
            get { return OnOffSwitch.Enabled;  }
        }

        #endregion

        #region Setup

        private CustomizeLightViewModel _parentViewModel;

        public LightOnOffSwitchViewModel(CustomizeLightViewModel parentViewModel, OnOffSwitch onOffSwitch)
        {
            OnOffSwitch = onOffSwitch;
            _parentViewModel = parentViewModel;
        }

        #endregion

        #region Commands

        private void OnOffSwitch_Update(object sender, UpdateEventArgs e)
        {
            // Writes _value directly rather than through Value, so a device update never triggers
            // a Turn call.
            OnOffSwitchStatus newValue = OnOffSwitch.Status;
            // Off and the enum's default value both read as off; every other status reads as on.
            _value = ((newValue == OnOffSwitchStatus.Off || newValue == default(OnOffSwitchStatus)) ? false : true);
            OnPropertyChanged("Value");
            OnPropertyChanged("Enabled");
        }

        public ICommand OnOffSwitchCommand
        {
            get
            {
                return new Xamarin.Forms.Command<bool>(async (value) =>
                {
                    // A second execution while one is running is dropped; the Value setter handles
                    // the matching UI side.
                    if (IsLoading)
                    {
                        return;
                    }
                    IsLoading = true;
                    try
                    {
                        if (value == true)
                        {
                            await OnOffSwitch.TurnOnAsync().ConfigureAwait(false);
                        }
                        else
                        {
                            await OnOffSwitch.TurnOffAsync().ConfigureAwait(false);
                        }
                        _parentViewModel.IsHasValueChanged = true;
                    }
                    catch (Exception)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Reverting to !value restores the state before the toggle, so a
                            // failed TurnOnAsync leaves the switch off. The revert is marshalled
                            // to the main thread because after ConfigureAwait(false) the catch may
                            // run off the UI thread.
                            _value = !value;
                            OnPropertyChanged("Value");
                        });
                    }
                    // Reached after success or after a caught failure, so the next toggle is
                    // accepted.
                    IsLoading = false;
                });
            }
        }

        #endregion

        #region ReadValues

        public void Start()
        {
            if (OnOffSwitch != null)
            {
                // The handler ignores its arguments, so this shows the current status before the
                // subscription starts.
                OnOffSwitch_Update(null, null);
                OnOffSwitch.Update += OnOffSwitch_Update;
            }
        }

        public void Stop()
        {
            if (OnOffSwitch != null)
            {
                OnOffSwitch.Update -= OnOffSwitch_Update;
            }
        }

        #endregion
    }
}
