/*
 * Models a room's lighting mode. The current mode is the single double in Values, mapped to a
 * RoomLightModusType, and each named mode has its own action plus a save counterpart. The
 * mode-switching methods share one pattern: they record the target in _changingTo, set the
 * Changing flag so ImmediateStatus reports the target at once, invoke the action, and on failure
 * restore the previous target and clear the flag. TriggerAction and TriggerActionByType dispatch
 * to those methods by string or enum without waiting for them. Custom scenes are reached through
 * CustomLightScenes, whose Properties text is parsed as the integer passed to that scene's action.
 */
using Veltelio.ControllerObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Veltelio
{
    public class RoomLightModus : ControllerObject
    {
        public RoomLightModus(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        public ControllerAction NormalAction { get; set; }
        public ControllerAction SaveNormalAction { get; set; }
        public ControllerAction DimmedAction { get; set; }
        public ControllerAction SaveDimmedAction { get; set; }
        public ControllerAction NightAction { get; set; }
        public ControllerAction SaveNightAction { get; set; }
        public ControllerAction AwayAction { get; set; }
        public ControllerAction SaveAwayAction { get; set; }
        public ControllerAction AllOnAction { get; set; }
        public ControllerAction AllOffAction { get; set; }

        /// <summary>
        /// CustomSceneSetAsync takes a position in this list; the number sent comes from the
        /// entry's Properties, not from that position.
        /// </summary>
        public List<CustomLightScene> CustomLightScenes { get; set; }

        public ControllerAction SaveAction { get; set; }

        /// <summary>
        /// Only non-null actions are wired. CustomLightScenes itself may be null, but each entry's
        /// CustomSceneAction is assigned unchecked and must exist.
        /// </summary>
        public override void SetObjectRepository(IObjects client)
        {
            if (NormalAction != null)
                NormalAction.Client = client;
            if (SaveNormalAction != null)
                SaveNormalAction.Client = client;
            if (DimmedAction != null)
                DimmedAction.Client = client;
            if (SaveDimmedAction != null)
                SaveDimmedAction.Client = client;
            if (NightAction != null)
                NightAction.Client = client;
            if (SaveNightAction != null)
                SaveNightAction.Client = client;
            if (AwayAction != null)
                AwayAction.Client = client;
            if (SaveAwayAction != null)
                SaveAwayAction.Client = client;
            if (AllOnAction != null)
                AllOnAction.Client = client;
            if (AllOffAction != null)
                AllOffAction.Client = client;
            if (CustomLightScenes != null)
                CustomLightScenes.ForEach(obj => obj.CustomSceneAction.Client = client);
       }
        /// <summary>
        /// Reads the mode only when Values holds exactly one boxed double; any other shape gives
        /// Unknown.
        /// </summary>
        public RoomLightModusType Status
        {
            get
            {
                if (Values?.Length == 1 && Values[0] is double val)
                    return GetRoomLightModusTypeFromRawValue(val);
                return RoomLightModusType.Unknown;
            }
        }

        /// <summary>
        /// Maps a live mode value after truncating it to int, so 3.9 gives Dimmed and -0.5 gives
        /// AllOff. Values 6 to 17 all collapse into CustomScene, and anything outside 0 to 17 gives
        /// Unknown.
        /// </summary>
        internal static RoomLightModusType GetRoomLightModusTypeFromRawValue(double rawValue)
        {
            switch ((int)rawValue)
            {
                case 0: return RoomLightModusType.AllOff;
                case 1: return RoomLightModusType.AllOn;
                case 2: return RoomLightModusType.Normal;
                case 3: return RoomLightModusType.Dimmed;
                case 4: return RoomLightModusType.Night;
                case 5: return RoomLightModusType.Away;
                case 6: return RoomLightModusType.CustomScene;
                case 7: return RoomLightModusType.CustomScene;
                case 8: return RoomLightModusType.CustomScene;
                case 9: return RoomLightModusType.CustomScene;
                case 10: return RoomLightModusType.CustomScene;
                case 11: return RoomLightModusType.CustomScene;
                case 12: return RoomLightModusType.CustomScene;
                case 13: return RoomLightModusType.CustomScene;
                case 14: return RoomLightModusType.CustomScene;
                case 15: return RoomLightModusType.CustomScene;
                case 16: return RoomLightModusType.CustomScene;
                case 17: return RoomLightModusType.CustomScene;

                default: return RoomLightModusType.Unknown;
            }
        }
        /// <summary>
        /// Uses the same table as the live mapping except that 0 and 1 are swapped: here 0 means
        /// AllOn and 1 means AllOff, so a schedule value must not be decoded with
        /// GetRoomLightModusTypeFromRawValue.
        /// </summary>
        internal static RoomLightModusType GetScheduleRoomLightModusTypeFromRawValue(double rawValue)
        {
            switch ((int)rawValue)
            {
                case 0: return RoomLightModusType.AllOn;
                case 1: return RoomLightModusType.AllOff;
                case 2: return RoomLightModusType.Normal;
                case 3: return RoomLightModusType.Dimmed;
                case 4: return RoomLightModusType.Night;
                case 5: return RoomLightModusType.Away;
                case 6: return RoomLightModusType.CustomScene;
                case 7: return RoomLightModusType.CustomScene;
                case 8: return RoomLightModusType.CustomScene;
                case 9: return RoomLightModusType.CustomScene;
                case 10: return RoomLightModusType.CustomScene;
                case 11: return RoomLightModusType.CustomScene;
                case 12: return RoomLightModusType.CustomScene;
                case 13: return RoomLightModusType.CustomScene;
                case 14: return RoomLightModusType.CustomScene;
                case 15: return RoomLightModusType.CustomScene;
                case 16: return RoomLightModusType.CustomScene;
                case 17: return RoomLightModusType.CustomScene;

                default: return RoomLightModusType.Unknown;
            }
        }
        /// <summary>
        /// Inverse of the schedule mapping. CustomScene always becomes 6, so a schedule value of 9
        /// decodes to CustomScene and encodes back as 6; Unknown and any other type give -1.
        /// </summary>
        internal static int GetRawValueFromScheduleRoomLightModusType(RoomLightModusType type)
        {
            switch (type)
            {
                case RoomLightModusType.AllOn: return 0;
                case RoomLightModusType.AllOff: return 1;
                case RoomLightModusType.Normal: return 2;
                case RoomLightModusType.Dimmed: return 3;
                case RoomLightModusType.Night: return 4;
                case RoomLightModusType.Away: return 5;
                case RoomLightModusType.CustomScene: return 6;
                default: return -1;
            }
        }

        /// <summary>
        /// While Changing is set, this reports the last requested target from _changingTo instead
        /// of the value the controller has confirmed.
        /// </summary>
        public RoomLightModusType ImmediateStatus => (DataState.HasFlag(ControllerObjectDataState.Changing) ? _changingTo : Status);

        /// <summary>
        /// Returns the raw double behind Status, or -1 when Values is not a single double; custom
        /// scene values such as 12 pass through unmapped.
        /// </summary>
        public double ImmediateStatusValue
        {
            get
            {
                if (Values?.Length == 1 && Values[0] is double val)
                    return val;
                return -1;
            }
        }

        private RoomLightModusType _changingTo;

        /// <summary>
        /// Matches exact, case-sensitive names only; null, other casings and any custom scene name
        /// give Unknown.
        /// </summary>
        public static RoomLightModusType StringToType(string title)
        {
            switch (title)
            {
                case "Normal":
                    return RoomLightModusType.Normal;
                case "Dimmed":
                    return RoomLightModusType.Dimmed;
                case "Night":
                    return RoomLightModusType.Night;
                case "Away":
                    return RoomLightModusType.Away;
                case "AllOn":
                    return RoomLightModusType.AllOn;
                case "AllOff":
                    return RoomLightModusType.AllOff;
                default:
                    return RoomLightModusType.Unknown;
            }
        }

        /// <summary>
        /// Each call starts the mode method and returns without awaiting it, so the caller cannot
        /// tell when the action finishes, and an exception from it does not surface here. Titles
        /// not listed, including null, do nothing.
        /// </summary>
        public void TriggerAction(string title)
        {
            switch (title)
            {
                case "Normal":
                    NormalAsync().ConfigureAwait(false);
                    break;
                case "Dimmed":
                    DimmedAsync().ConfigureAwait(false);
                    break;
                case "Night":
                    NightAsync().ConfigureAwait(false);
                    break;
                case "Away":
                    AwayAsync().ConfigureAwait(false);
                    break;
                case "AllOn":
                    AllOnAsync().ConfigureAwait(false);
                    break;
                case "AllOff":
                    AllOffAsync().ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// CustomScene and Unknown have no case and are ignored; custom scenes are set through
        /// CustomSceneSetAsync.
        /// </summary>
        public void TriggerActionByType(RoomLightModusType type)
        {
            switch (type)
            {
                case RoomLightModusType.Normal:
                    NormalAsync().ConfigureAwait(false);
                    break;
                case RoomLightModusType.Dimmed:
                    DimmedAsync().ConfigureAwait(false);
                    break;
                case RoomLightModusType.Night:
                    NightAsync().ConfigureAwait(false);
                    break;
                case RoomLightModusType.Away:
                    AwayAsync().ConfigureAwait(false);
                    break;
                case RoomLightModusType.AllOn:
                    AllOnAsync().ConfigureAwait(false);
                    break;
                case RoomLightModusType.AllOff:
                    AllOffAsync().ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Only the upper bound is checked, so CustomLightScenes must be set and the index must not
        /// be negative. For a scene at index 2 whose Properties is "8", the action is invoked with
        /// 8; non-numeric Properties return without any change.
        /// </summary>
        public async Task CustomSceneSetAsync(int selectedSceneIndex)
        {
            if (selectedSceneIndex >= CustomLightScenes.Count)
                return;
            var selectedObject = CustomLightScenes[selectedSceneIndex];
            int stateToChangeTo = -1;
            if (!int.TryParse(selectedObject.Properties, out stateToChangeTo))
                return;

            // Only the Changing flag is raised here; _changingTo keeps whatever target it held
            // before.
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await selectedObject.CustomSceneAction.InvokeAsync(stateToChangeTo).ConfigureAwait(false);
            }
            catch
            {
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// The previous target is saved first so a failed invoke can put it back, and the target is
        /// written before the flag so that a reader who sees Changing already finds the new target.
        /// </summary>
        public async Task NormalAsync()
        {
            
            var oldChangingTo = _changingTo;
            _changingTo = RoomLightModusType.Normal;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                // NormalAction must be set. On success Changing stays set, so ImmediateStatus
                // keeps showing Normal until the flag is cleared.
                await NormalAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task DimmedAsync()
        {
            
            var oldChangingTo = _changingTo;
            _changingTo = RoomLightModusType.Dimmed;
            
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await DimmedAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task NightAsync()
        {
            
            var oldChangingTo = _changingTo;
            _changingTo = RoomLightModusType.Night;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await NightAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// If AwayAction is null, the awaited call throws inside the try after Changing was raised,
        /// and the catch restores the target and clears the flag before rethrowing.
        /// </summary>
        public async Task AwayAsync()
        {
            
            var oldChangingTo = _changingTo;
            _changingTo = RoomLightModusType.Away;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await AwayAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// AllOn corresponds to live value 1 but schedule value 0, so Status matches this target
        /// only once the controller reports 1.
        /// </summary>
        public async Task AllOnAsync()
        {
            
            var oldChangingTo = _changingTo;
            _changingTo = RoomLightModusType.AllOn;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await AllOnAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// AllOff shows up in Status once the controller reports a live value of 0.
        /// </summary>
        public async Task AllOffAsync()
        {
            
            var oldChangingTo = _changingTo;
            _changingTo = RoomLightModusType.AllOff;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await AllOffAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }
    }
}
