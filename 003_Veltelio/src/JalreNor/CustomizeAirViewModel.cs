/*
 * A view model for an air flow screen that copies AirFlowModus state into a slider value and a
 * mode index, and turns user actions back into calls on AirFlowModus. Start fills the values by
 * calling AirFlow_Update directly, then attaches it to the Update events of AirFlowModus and its
 * AirFlow. Stop detaches the same handlers, so the two calls must stay paired. The mode index is
 * shifted by 2 from the raw status in both directions: AirFlow_Update subtracts 2, and
 * ChangeAirFlowModusStatusCommand adds 2 back.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace JalreNor {
    public class CustomizeAirViewModel : BaseViewModel {

        double _SliderValue;

        #region Properties

        /// <summary>
        /// The setter also raises changes for SliderValueText, which is derived from this value. It
        /// raises one for DimmerDragCompletedCommand too, whose getter builds a new Command on each
        /// read, so a binding then fetches a fresh instance.
        /// </summary>
        public double SliderValue {
            set {
                if(_SliderValue != value) {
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


        int _MaxValue;
        public int MaxValue {
            set {
                if(_MaxValue != value) {
                    _MaxValue = value;
                    OnPropertyChanged(nameof(MaxValue));
                }
            }
            get {
                return _MaxValue;
            }
        }


        int _MinValue;
        public int MinValue {
            set {
                if(_MinValue != value) {
                    _MinValue = value;
                    OnPropertyChanged(nameof(MinValue));
                }
            }
            get {
                return _MinValue;
            }
        }


        /// <summary>
        /// Starts at -1 and keeps it until AirFlow_Update assigns an index from the AirFlow status.
        /// </summary>
        int _AirFlowModusStatusInt = -1;
        public int AirFlowModusStatusInt {
            set {
                if (_AirFlowModusStatusInt != value) {
                    _AirFlowModusStatusInt = value;
                    OnPropertyChanged(nameof(AirFlowModusStatusInt));
                }
            }
            get {
                return _AirFlowModusStatusInt;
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
                // "F0" formats with no decimal places, so a slider value of 42.6 shows as "43".
                return SliderValue.ToString("F0");
            }
        }


        public string MaxValueString {
            get {
                return AppResources.FullAir;
            }
        }

        public string MinValueString {
            get {
                return AppResources.NoAir;
            }
        }


        #region Commands

        /// <summary>
        /// The parameter is the mode index used by the view, and adding 2 turns it back into the
        /// raw value, so index 0 is looked up as raw 2. A type that matches none of the four cases
        /// executes nothing.
        /// </summary>
        public ICommand ChangeAirFlowModusStatusCommand {
            get {
                return new Command<int>(rawStatus => {

                    switch (Veltelio.AirFlowModus.GetAirFlowModusTypeFromRawValue(rawStatus + 2)) {
                        case Veltelio.AirFlowModusType.Normal:
                            InvokeFunctionCommand.Execute(AirFlowModus.NormalAction);
                            break;
                        case Veltelio.AirFlowModusType.Dimmed:
                            InvokeFunctionCommand.Execute(AirFlowModus.DimmedAction);
                            break;
                        case Veltelio.AirFlowModusType.Night:
                            InvokeFunctionCommand.Execute(AirFlowModus.NightAction);
                            break;
                        case Veltelio.AirFlowModusType.Away:
                            InvokeFunctionCommand.Execute(AirFlowModus.AwayAction);
                            break;
                    }
                });
            }
        }


        /// <summary>
        /// Task.Run sends the current SliderValue off the UI thread. The task is not awaited, so
        /// the command returns at once.
        /// </summary>
        public ICommand DimmerDragCompletedCommand {
            get {
                return new Command(() => {
                    System.Threading.Tasks.Task.Run(() => AirFlowModus.SetAsync(SliderValue));
                });
            }
        }


        public ICommand SaveCurrentSceneCommand {
            get {
                return new Command(() => {
                    // The prompt names the scene for the current AirFlow status. If AirFlowModus
                    // or AirFlow is null, the status falls back to Unknown, which gives an empty
                    // name. The save action runs only from the yes callback.
                    UIUtils.GetYesNoDialog(string.Empty, string.Format(AppResources.SaveLightSceneConfirm, GetSceneNameByAirFlowModusType(AirFlowModus?.AirFlow?.Status ?? Veltelio.AirFlowModusType.Unknown)), () => {
                        InvokeFunctionCommand.Execute(AirFlowModus?.SaveAction);
                    });
                });
            }
        }

        /// <summary>
        /// Away maps to the NightLight text, and every other value, Unknown included, maps to an
        /// empty string.
        /// </summary>
        string GetSceneNameByAirFlowModusType(Veltelio.AirFlowModusType airFlowModusType) {
            switch (airFlowModusType) {
                case Veltelio.AirFlowModusType.Normal:
                    return AppResources.Day;
                case Veltelio.AirFlowModusType.Dimmed:
                    return AppResources.Evening;
                case Veltelio.AirFlowModusType.Night:
                    return AppResources.Night;
                case Veltelio.AirFlowModusType.Away:
                    return AppResources.NightLight;
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region Init & Cleanup

        /// <summary>
        /// The slider range is fixed at 0 to 100. The second entry added to ModelControllerObjects
        /// is null when AirFlowModus or its AirFlow is null.
        /// </summary>
        public CustomizeAirViewModel() {
            MaxValue = 100;
            MinValue = 0;

            ModelControllerObjects.Add(AirFlowModus);
            ModelControllerObjects.Add(AirFlowModus?.AirFlow);
        }


        /// <summary>
        /// Reads AirFlowModus.State without a null check, so it must only run when AirFlowModus
        /// exists, which Start ensures through IsAirFlowModusAvailable. A raw status of 2 gives
        /// index 0, and 3 gives index 1.
        /// </summary>
        void AirFlow_Update(object sender, Veltelio.UpdateEventArgs e) {
            SliderValue = AirFlowModus.State;
            if (AirFlowModus.AirFlow != null) {
                AirFlowModusStatusInt = ((int)AirFlowModus.AirFlow.Status) - 2;
            }
        }

        #endregion


        #region ViewModel Lifetime

        public override void Start() {
            base.Start();

            if(IsAirFlowModusAvailable) {
                //Initialize with the current value
                AirFlow_Update(null, null);
                // The handler is attached only after the direct call above, so the view starts
                // with the current values and then follows later updates.
                AirFlowModus.Update += AirFlow_Update;
                if (AirFlowModus.AirFlow != null) {
                    AirFlowModus.AirFlow.Update += AirFlow_Update;
                }
            }
        }


        public override void Stop() {
            if(IsAirFlowModusAvailable) {
                AirFlowModus.Update -= AirFlow_Update;
                // AirFlow is checked again because Start attaches to it only when it is non-null.
                if (AirFlowModus.AirFlow != null) {
                    AirFlowModus.AirFlow.Update -= AirFlow_Update;
                }
            }
            base.Stop();
        }

        #endregion
    }
}
