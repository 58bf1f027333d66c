/*
 * Keeps a percentage slider in step with a Dimmer in both directions. Dimmer update events write
 * the dimmer's level into SliderValue, but only while _isAllowDimmerUpdate is true. The drag-start
 * command clears that flag through a one-second loop. The drag-completed command sends the slider
 * level with SetAsync and starts a five-second wait that sets the flag again. Start shows the
 * current level and subscribes to updates, Stop removes the subscription, and a successful send
 * marks the parent CustomizeLightViewModel as changed.
 */
using Veltelio;
using System;
using Xamarin.Forms;
using System.Windows.Input;
using System.Threading.Tasks;

namespace JalreNor
{
    public partial class LightDimmerViewModel : ObservableObject
    {
        #region Service Provider

        private Dimmer _dimmer;
        public Dimmer Dimmer
        {
            get
            {
                return _dimmer;
            }
            // Enabled and FriendlyName read through Dimmer, so their change events are raised too;
            // assigning the same instance raises nothing.
            private set
            {
                if (Equals(_dimmer, value))
                {
                    return;
                }
                _dimmer = value;
                OnPropertyChanged("Enabled");
                OnPropertyChanged("FriendlyName");
                OnPropertyChanged("Dimmer");
            }
        }

        #endregion

        #region Properties
        private double _value;
        /// <summary>
        /// Written both by the user's slider binding and by Dimmer_Update, and each change also
        /// refreshes SliderValueText.
        /// </summary>
        public double SliderValue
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
                _value = value;
                OnPropertyChanged("SliderValueText");
                _isAllowServerUpdate = false;
                OnPropertyChanged("SliderValue");
            }
        }

        private int _maxValue;
        public int MaxValue
        {
            get
            {
                return _maxValue;
            }
            set
            {
                if (_maxValue == value)
                {
                    return;
                }
                _maxValue = value;
                OnPropertyChanged("MaxValue");
            }
        }

        private int _minValue;
        public int MinValue
        {
            get
            {
                return _minValue;
            }
            set
            {
                if (_minValue == value)
                {
                    return;
                }
                _minValue = value;
                OnPropertyChanged("MinValue");
            }
        }

        public bool Enabled
        {
            get { return Dimmer.Enabled;  }
        }

        public string FriendlyName
        {
            get { return Dimmer.FriendlyName; }
        }

        public string SliderValueText
        {
            get
            {
                // F0 rounds to a whole number, so a level of 42.6 shows as "43%".
                return string.Format("{0:F0}%", SliderValue);
            }
        }

        #endregion

        #region Setup

        private CustomizeLightViewModel _parentViewModel;

        public LightDimmerViewModel(CustomizeLightViewModel parentViewModel, Dimmer dimmer)
        {
            // Fixed slider range of 0 to 100, which SliderValueText shows with a percent sign.
            MaxValue = 100;
            MinValue = 0;
            // Allowing dimmer updates from the start lets the first Start put the current level on
            // the slider straight away.
            _isAllowDimmerUpdate = true;
            _isAllowServerUpdate = false;
            _parentViewModel = parentViewModel;
            Dimmer = dimmer;
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each get builds a new command. Starting a drag runs the one-second loop so dimmer
        /// readings stop moving the slider under the user's finger.
        /// </summary>
        public ICommand DimmerDragStartedCommand
        {
            get
            {
                return new Xamarin.Forms.Command(() =>
                {
                    _isServerUpdateTimerOn = true;
                    _isDimmerUpdateTimerOn = false;
                    StartServerUpdateTimer();
                });
            }
        }

        public ICommand DimmerDragCompletedCommand
        {
            get
            {
                return new Xamarin.Forms.Command(async () =>
                {
                    // Clearing this flag ends the one-second loop at its next check, within about
                    // a second.
                    _isServerUpdateTimerOn = false;
                    _isDimmerUpdateTimerOn = true;
                    StartUIUpdateTimer();

                    try
                    {
                        // If SetAsync throws, the exception is swallowed and the parent is not
                        // marked as changed; the slider keeps the user's level until a later
                        // allowed dimmer update overwrites it.
                        await Dimmer.SetAsync(SliderValue).ConfigureAwait(false);
                        _parentViewModel.IsHasValueChanged = true;
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        private bool _isServerUpdateTimerOn;
        /// <summary>
        /// Runs for as long as the drag lasts: each second it flips _isAllowServerUpdate and keeps
        /// _isAllowDimmerUpdate false, so Dimmer_Update leaves the slider alone.
        /// </summary>
        private async void StartServerUpdateTimer()
        {
            // Timer expired = its time for work
            while (_isServerUpdateTimerOn)
            {
                await Task.Delay(1000);
                _isAllowServerUpdate = !_isAllowServerUpdate;
                _isAllowDimmerUpdate = false;
            }
        }

        private bool _isDimmerUpdateTimerOn;
        private async void StartUIUpdateTimer()
        {
            // The flag is checked once, then after five seconds Dimmer_Update may move the slider
            // again.
            if (_isDimmerUpdateTimerOn)
            {
                await Task.Delay(5000);
                _isAllowDimmerUpdate = true;
            }
        }

        private bool _isAllowServerUpdate;
        private bool _isAllowDimmerUpdate;


        #endregion

        #region ReadValues

        /// <summary>
        /// Shows the controller's level, except while the user drags and for 5 s after.
        /// </summary>
        private void Dimmer_Update(object sender, UpdateEventArgs e)
        {
            if (_isAllowDimmerUpdate)
            {
                // A null dimmer level shows as 0.
                SliderValue = Dimmer.Value ?? 0;
            }
        }

        public void Start()
        {
            if (Dimmer != null)
            {
                // The handler ignores its arguments, so calling it with nulls puts the current
                // level on the slider before the first event arrives.
                Dimmer_Update(null, null);
                // Each Start adds another handler, so each one needs a matching Stop.
                Dimmer.Update += Dimmer_Update;
            }
        }

        public void Stop()
        {
            if (Dimmer != null)
            {
                Dimmer.Update -= Dimmer_Update;
            }
        }

        #endregion
    }
}
