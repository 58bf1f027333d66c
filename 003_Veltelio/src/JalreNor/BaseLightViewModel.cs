/*
 * Drives the room-light controls from the zone's RoomLightModus: Start subscribes it, shows its
 * current modus at once and then follows its Update event, turning the modus into a selector index
 * and the all-on and all-off flags. Choosing a scene runs that scene's controller action through
 * the base InvokeFunctionCommand, and saving asks first and then runs the matching save action.
 * Both paths clear IsHasValueChanged, which hides the save menu.
 */
using System;
using System.Windows.Input;
using Veltelio;
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// The zone's room light modus: all on/off, the day/evening/night scenes and saving the
    /// current scene. The scene index is the modus value less 2, as the selectors list Day
    /// (Normal, 2), Evening (Dimmed, 3), Night (4) and Away (5).
    /// </summary>
    public class BaseLightViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays -1 until the first update from the room light.
        /// </summary>
        private int _roomLightStatusInt = -1;
        private bool _isHasValueChanged;

        public bool IsReactOnNightLight { get; set; }

        public Action<bool> NightLightChanged { get; set; }

        public StackOrientation LightsOrientation { get; set; }

        public int RoomLightStatusInt
        {
            get => _roomLightStatusInt;
            set => SetProperty(ref _roomLightStatusInt, value);
        }

        /// <summary>
        /// With no room light both flags are false, since a null status equals no modus.
        /// </summary>
        public bool IsLightAllOn => RoomLight?.Status == RoomLightModusType.AllOn;

        public bool IsLightAllOff => RoomLight?.Status == RoomLightModusType.AllOff;

        /// <summary>
        /// Set when a dimmer or switch was changed, which offers saving the scene.
        /// </summary>
        public bool IsHasValueChanged
        {
            get => _isHasValueChanged;
            set => SetProperty(ref _isHasValueChanged, value, onChanged: () => OnPropertyChanged(nameof(IsSaveMenuVisible)));
        }

        public bool IsSaveMenuVisible => IsHasValueChanged;

        /// <summary>
        /// A raw value that maps to none of the four scenes runs nothing but still clears
        /// IsHasValueChanged; a scene whose action is null is ignored by InvokeFunctionCommand.
        /// </summary>
        public ICommand ChangeRoomLightStatusCommand => new Command<int>(rawStatus =>
        {
            switch (RoomLightModus.GetRoomLightModusTypeFromRawValue(rawStatus))
            {
                case RoomLightModusType.Normal:
                    InvokeFunctionCommand.Execute(RoomLight?.NormalAction);
                    break;
                case RoomLightModusType.Dimmed:
                    InvokeFunctionCommand.Execute(RoomLight?.DimmedAction);
                    break;
                case RoomLightModusType.Night:
                    InvokeFunctionCommand.Execute(RoomLight?.NightAction);
                    break;
                case RoomLightModusType.Away:
                    InvokeFunctionCommand.Execute(RoomLight?.AwayAction);
                    break;
            }
            // Cleared as soon as the action is started, not when it finishes.
            IsHasValueChanged = false;
        });

        /// <summary>
        /// Asks, then stores the lights' levels as the scene that is on.
        /// </summary>
        public ICommand RoomLightSaveCommand => new Command(async () =>
        {
            // With no room light the status is Unknown, which GetScene maps to no save action, so
            // the command returns before asking.
            var status = RoomLight?.Status ?? RoomLightModusType.Unknown;
            var (name, saveAction) = GetScene(status);
            if (saveAction == null)
            {
                return;
            }

            if (await DisplayYesNoMessageAsync(string.Empty, string.Format(AppResources.SaveLightSceneConfirm, name)))
            {
                InvokeFunctionCommand.Execute(saveAction);
                IsHasValueChanged = false;
            }
        });

        /// <summary>
        /// RoomLight is read directly here; a scene status only reaches this switch when RoomLight
        /// exists, since a missing light gives Unknown and the default case.
        /// </summary>
        private (string, ControllerAction) GetScene(RoomLightModusType status)
        {
            switch (status)
            {
                case RoomLightModusType.Normal:
                    return (AppResources.Day, RoomLight.SaveNormalAction);
                case RoomLightModusType.Dimmed:
                    return (AppResources.Evening, RoomLight.SaveDimmedAction);
                case RoomLightModusType.Night:
                    return (AppResources.Night, RoomLight.SaveNightAction);
                case RoomLightModusType.Away:
                    return (AppResources.Away, RoomLight.SaveAwayAction);
                default:
                    return (string.Empty, null);
            }
        }

        public BaseLightViewModel()
        {
            // The light is read once, when the view model is made; a null one is skipped when
            // Start subscribes the list.
            ModelControllerObjects.Add(RoomLight);
        }

        private void RoomLight_Update(object sender, UpdateEventArgs e)
        {
            // Night, raw 4, gives index 2, the third selector entry; Day, raw 2, gives 0.
            RoomLightStatusInt = (int)RoomLight.Status - 2;
            OnPropertyChanged(nameof(IsLightAllOn));
            OnPropertyChanged(nameof(IsLightAllOff));
            if (IsReactOnNightLight)
            {
                NightLightChanged?.Invoke(RoomLight.Status == RoomLightModusType.Night);
            }
        }

        public override void Start()
        {
            base.Start();
            if (RoomLight != null)
            {
                // Called with null arguments to show the current modus before the first event; the
                // handler does not use them.
                RoomLight_Update(null, null);
                RoomLight.Update += RoomLight_Update;
            }
        }

        public override void Stop()
        {
            if (RoomLight != null)
            {
                // Unhooked before base.Stop, so no further update reaches this view model.
                RoomLight.Update -= RoomLight_Update;
            }
            base.Stop();
        }
    }
}
