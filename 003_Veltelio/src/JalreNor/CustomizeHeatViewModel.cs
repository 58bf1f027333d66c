/*
 * A view model for a thermostat screen that shows current and target temperatures from Thermostat.
 * It also holds a slider for the temperature stored for the active mode (Comfort, Saving or
 * FrostProtection) and a mode index of 0, 1 or 2. Start fills every value through the update
 * handlers, then attaches them to Update on Thermostat, ThermostatModusSettings and its
 * ThermostatModus, and Stop detaches them. Finishing a slider drag writes to the stored
 * temperature of whichever mode is active, and the mode command switches the mode through its
 * async methods. The slider range comes from the thermostat limits, or 0 to 100 when there is no
 * thermostat.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalreNor {
    public class CustomizeHeatViewModel : BaseViewModel {

        double _SliderValue;

        double _CurrentTempValue;

        double _TargetTempValue;

        int _MaxValue;

        int _MinValue;

        #region Properties

        /// <summary>
        /// Besides itself, the setter raises SliderValueText, which is derived from this value, and
        /// DimmerDragCompletedCommand, whose getter returns a new Command on each read.
        /// </summary>
        public double SliderValue {
            set {
                if (_SliderValue != value) {
                    _SliderValue = value;
                    OnPropertyChanged(nameof(SliderValueText));
                    OnPropertyChanged(nameof(DimmerDragCompletedCommand));
                    OnPropertyChanged(nameof(SliderValue));
                }
            }
            get {
                return _SliderValue;
            }
        }

        public double CurrentTempValue {
            set {
                if (_CurrentTempValue != value) {
                    _CurrentTempValue = value;
                    OnPropertyChanged(nameof(CurrentTempValue));
                }
            }
            get {
                return _CurrentTempValue;
            }
        }

        public double TargetTempValue {
            set {
                if (_TargetTempValue != value) {
                    _TargetTempValue = value;
                    OnPropertyChanged(nameof(TargetTempValue));
                }
            }
            get {
                return _TargetTempValue;
            }
        }

        /// <summary>
        /// Also raises MaxValueString because that label embeds this number. MinValue does the same
        /// for MinValueString.
        /// </summary>
        public int MaxValue {
            set {
                if (_MaxValue != value) {
                    _MaxValue = value;
                    OnPropertyChanged(nameof(MaxValueString));
                    OnPropertyChanged(nameof(MaxValue));
                }
            }
            get {
                return _MaxValue;
            }
        }

        public int MinValue {
            set {
                if (_MinValue != value) {
                    _MinValue = value;
                    OnPropertyChanged(nameof(MinValueString));
                    OnPropertyChanged(nameof(MinValue));
                }
            }
            get {
                return _MinValue;
            }
        }

        /// <summary>
        /// Stays -1 until ThermostatModus_Update sees one of the three known modes. Any other
        /// status leaves the last index in place.
        /// </summary>
        int _ThermostatModusStatusInt = -1;
        public int ThermostatModusStatusInt {
            set {
                if (_ThermostatModusStatusInt != value) {
                    _ThermostatModusStatusInt = value;
                    OnPropertyChanged(nameof(ThermostatModusStatusInt));
                }
            }
            get {
                return _ThermostatModusStatusInt;
            }
        }

        string _FriendlyName;
        public string FriendlyName {
            set {
                if (!string.Equals(_FriendlyName, value)) {
                    _FriendlyName = value;
                    OnPropertyChanged(nameof(FriendlyName));
                }
            }
            get {
                return _FriendlyName;
            }
        }

        bool _IsFriendlyNameVisible;
        public bool IsFriendlyNameVisible {
            set {
                if (_IsFriendlyNameVisible != value) {
                    _IsFriendlyNameVisible = value;
                    OnPropertyChanged(nameof(IsFriendlyNameVisible));
                }
            }
            get {
                return _IsFriendlyNameVisible;
            }
        }

        #endregion

        public string SliderValueText {
            get {
                // Uses default number formatting, so 21.5 shows as "21.5°" and 20 shows as "20°".
                return $"{SliderValue}°";
            }
        }

        public string MaxValueString {
            get {
                return $"max {MaxValue}°";
            }
        }

        public string MinValueString {
            get {
                return $"min {MinValue}°";
            }
        }


        #region Commands
        
        /// <summary>
        /// Unlike the slider index, rawStatus is passed to GetThermostatModusTypeFromRawValue
        /// unchanged. The null-conditional chain skips the call when the settings or the mode
        /// object is missing. Each call runs on a task that is not awaited.
        /// </summary>
        public ICommand ChangeThermostatModusStatusCommand {
            get {
                return new Command<int>(rawStatus => {

                    switch (Veltelio.ThermostatModus.GetThermostatModusTypeFromRawValue(rawStatus)) {
                        case Veltelio.ThermostatModusType.Comfort:
                            System.Threading.Tasks.Task.Run(() => ThermostatModusSettings?.ThermostatModus?.ComfortAsync());
                            break;
                        case Veltelio.ThermostatModusType.Saving:
                            System.Threading.Tasks.Task.Run(() => ThermostatModusSettings?.ThermostatModus?.SavingAsync());
                            break;
                        case Veltelio.ThermostatModusType.FrostProtection:
                            System.Threading.Tasks.Task.Run(() => ThermostatModusSettings?.ThermostatModus?.FrostProtectionAsync());
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// The target setter is chosen from the mode's Status at the moment the command runs. A
        /// null or other status sends nothing. SliderValue is read when the task runs, not when the
        /// command is created.
        /// </summary>
        public ICommand DimmerDragCompletedCommand {
            get {
                return new Command(() => {
                    switch (ThermostatModusSettings?.ThermostatModus?.Status) {
                        case Veltelio.ThermostatModusType.Comfort:
                            System.Threading.Tasks.Task.Run(() => ThermostatModusSettings.SetComfortTemperatureAsync(SliderValue));
                            break;
                        case Veltelio.ThermostatModusType.Saving:
                            System.Threading.Tasks.Task.Run(() => ThermostatModusSettings.SetSavingTemperatureAsync(SliderValue));
                            break;
                        case Veltelio.ThermostatModusType.FrostProtection:
                            System.Threading.Tasks.Task.Run(() => ThermostatModusSettings.SetFrostProtectionTemperatureAsync(SliderValue));
                            break;
                    }
                });
            }
        }

        #endregion

        #region Init & Cleanup

        /// <summary>
        /// When Thermostat is null, both limits fall back to 100 and 0. Setting them here also
        /// raises the label changes through the property setters.
        /// </summary>
        public CustomizeHeatViewModel() {
            MaxValue = (int?)Thermostat?.MaxTemperature ?? 100;
            MinValue = (int?)Thermostat?.MinTemperature ?? 0;

            // Entries may be null when Thermostat, the settings or the mode object is missing.
            ModelControllerObjects.Add(Thermostat);
            ModelControllerObjects.Add(ThermostatModusSettings);
            ModelControllerObjects.Add(ThermostatModusSettings?.ThermostatModus);
        }


        /// <summary>
        /// Reads Thermostat without a null check, so it is only called or attached when
        /// IsThermostatAvailable is true.
        /// </summary>
        void Thermostat_Update(object sender, Veltelio.UpdateEventArgs e) {
            CurrentTempValue = Thermostat.Temperature;
            TargetTempValue = Thermostat.TargetTemperature;
        }

        /// <summary>
        /// New stored temperatures show on the slider for the current mode.
        /// </summary>
        void ThermostatModusSettings_Update(object sender, Veltelio.UpdateEventArgs e) {
            // Passes sender and args through unchanged; the mode handler ignores both.
            ThermostatModus_Update(sender, e);
        }

        /// <summary>
        /// Dereferences ThermostatModusSettings without a check, so callers must ensure it is
        /// non-null, as Start does. For example, in Saving mode with no SavingTemperature and a
        /// MinValue of 5, the slider is set to 5 and the index to 1.
        /// </summary>
        void ThermostatModus_Update(object sender, Veltelio.UpdateEventArgs e) {
            var thermostatModus = ThermostatModusSettings.ThermostatModus?.Status;

            if(thermostatModus == Veltelio.ThermostatModusType.Comfort) {
               
                // A stored temperature of null falls back to MinValue, so the slider always gets a
                // number within its range floor.
                SliderValue = ThermostatModusSettings.ComfortTemperature ?? MinValue;
                ThermostatModusStatusInt = 0;

            }else if (thermostatModus == Veltelio.ThermostatModusType.Saving) {
              
                SliderValue = ThermostatModusSettings.SavingTemperature ?? MinValue;
                ThermostatModusStatusInt = 1;

            } else if (thermostatModus == Veltelio.ThermostatModusType.FrostProtection) {
                
                SliderValue = ThermostatModusSettings.FrostProtectionTemperature ?? MinValue;
                ThermostatModusStatusInt = 2;
            }
        }

        #endregion


        #region ViewModel Lifetime

        public override void Start() {
            base.Start();

            if (IsThermostatAvailable) {
                //Initialize with the current value
                Thermostat_Update(null, null);
                Thermostat.Update += Thermostat_Update;
            }

            if(ThermostatModusSettings != null) {
                // Both calls end in ThermostatModus_Update, so it runs twice during Start before
                // the handlers are attached.
                ThermostatModusSettings_Update(null, null);
                ThermostatModus_Update(null, null);
                ThermostatModusSettings.Update += ThermostatModusSettings_Update;
                // The mode object may be null, so the handler is attached only when it exists;
                // Stop checks it the same way.
                if (ThermostatModusSettings.ThermostatModus != null) {
                    ThermostatModusSettings.ThermostatModus.Update += ThermostatModus_Update;
                }
            }
        }


        /// <summary>
        /// Detaches the same handlers as Start, under the same conditions, before base.Stop.
        /// </summary>
        public override void Stop() {
            if (IsThermostatAvailable) {
                Thermostat.Update -= Thermostat_Update;
            }

            if (ThermostatModusSettings != null) {
                ThermostatModusSettings.Update -= ThermostatModusSettings_Update;
                if (ThermostatModusSettings.ThermostatModus != null) {
                    ThermostatModusSettings.ThermostatModus.Update -= ThermostatModus_Update;
                }
            }

            base.Stop();
        }

        #endregion
    }
}
