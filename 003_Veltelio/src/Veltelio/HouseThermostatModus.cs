/*
 * Controller object for a house-wide thermostat mode (comfort, saving or frost protection) tied to
 * a zone. The current mode is read from a single double in Values and mapped through the two
 * static conversion methods. Each Set*Async records its target mode and sets the Changing flag
 * before invoking the matching action with the raw number, so ImmediateStatus reports the
 * requested mode while the call runs. On failure it restores the previous target, clears the flag
 * and rethrows. On success the flag stays set until DataState is replaced, for example through a
 * base Set call.
 */
using System.Threading.Tasks;

namespace Veltelio
{
    public class HouseThermostatModus : ControllerObject
    {
        public HouseThermostatModus(
            long id,
            string name = null,
            string friendlyName = null)
            : base(id, name, friendlyName)
        {
        }

        public System.Guid ZoneId { get; set; }

        public SetControllerAction ComfortAction { get; set; }

        public SetControllerAction SavingAction { get; set; }

        public SetControllerAction FrostProtectionAction { get; set; }

        public override void SetObjectRepository(IObjects client)
        {
            // All three actions must be non-null at this point, or the chained assignment throws;
            // they share one client.
            ComfortAction.Client = SavingAction.Client = FrostProtectionAction.Client = client;
        }

        public HouseThermostatModusType Status
        {
            get
            {
                // Gives a mode only when Values holds exactly one element boxed as a double: {1.0}
                // gives Saving, but a boxed int {1} or a longer array gives Unknown.
                if (Values?.Length == 1 && Values[0] is double rawValue)
                {
                    return GetHouseThermostatModusTypeFromRawValue(rawValue);
                }

                return HouseThermostatModusType.Unknown;
            }
        }

        // Raw value mapping used here:
        //      0   comfort
        //      1   saving
        //      2   frost protection
        // That is the reason for not using an actual enum with constant numbers.
        internal static HouseThermostatModusType GetHouseThermostatModusTypeFromRawValue(double rawValue)
        {
            // The cast truncates toward zero, so 1.7 maps to Saving and -0.5 maps to Comfort.
            switch ((int)rawValue)
            {
                case 0:
                    return HouseThermostatModusType.Comfort;

                case 1:
                    return HouseThermostatModusType.Saving;

                case 2:
                    return HouseThermostatModusType.FrostProtection;

                default:
                    return HouseThermostatModusType.Unknown;
            }
        }

        // Raw value mapping used here:
        //      0   comfort
        //      1   saving
        //      2   frost protection
        // That is the reason for not using an actual enum with constant numbers.
        internal static int GetRawValueFromHouseThermostatModusType(HouseThermostatModusType type)
        {
            switch (type)
            {
                case HouseThermostatModusType.Comfort:
                    return 0;

                case HouseThermostatModusType.Saving:
                    return 1;

                case HouseThermostatModusType.FrostProtection:
                    return 2;

                default:
                    // Unknown, or any other value, maps to -1; the Set*Async methods never pass
                    // such a type, so they never send -1.
                    return -1;
            }
        }

        /// <summary>
        /// While Changing is set, this returns the requested target instead of the last reported
        /// value, so a change shows at once.
        /// </summary>
        public HouseThermostatModusType ImmediateStatus =>
            DataState.HasFlag(ControllerObjectDataState.Changing)
            ? _changingTo : Status;

        /// <summary>
        /// Meaningful only while Changing is set; otherwise it keeps the last requested target.
        /// </summary>
        private HouseThermostatModusType _changingTo;

        public async Task SetComfortAsync()
        {
            // The previous target is kept so that a failed call can restore it.
            var prevTo = _changingTo;
            var newTo = _changingTo = HouseThermostatModusType.Comfort;
            // Set before the await so that ImmediateStatus reflects the request for as long as the
            // call runs.
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await ComfortAction.InvokeAsync(GetRawValueFromHouseThermostatModusType(newTo)).ConfigureAwait(false);
            }
            catch
            {
                // On failure the target and the flag are rolled back, and the bare throw rethrows
                // the original exception with its stack.
                _changingTo = prevTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task SetSavingAsync()
        {
            var prevTo = _changingTo;
            // Same sequence as SetComfortAsync, using the saving action and raw value 1.
            var newTo = _changingTo = HouseThermostatModusType.Saving;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await SavingAction.InvokeAsync(GetRawValueFromHouseThermostatModusType(newTo)).ConfigureAwait(false);
            }
            catch
            {
                _changingTo = prevTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task SetFrostProtectionAsync()
        {
            var prevTo = _changingTo;
            // Same sequence again, using the frost protection action and raw value 2.
            var newTo = _changingTo = HouseThermostatModusType.FrostProtection;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await FrostProtectionAction.InvokeAsync(GetRawValueFromHouseThermostatModusType(newTo)).ConfigureAwait(false);
            }
            catch
            {
                _changingTo = prevTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }
    }
}
