/*
 * Models a thermostat's operating mode as the single double in Values, mapped to Comfort, Saving
 * or FrostProtection, with one action per mode. ComfortAsync, SavingAsync and FrostProtectionAsync
 * record the target in _changingTo and raise the Changing flag before invoking, so ImmediateStatus
 * shows the target at once, and they restore both on failure. ThermostatSchedulerSlot also uses
 * the raw-value mapping to decode a slot's mode bits.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Veltelio
{
    public class ThermostatModus : ControllerObject
    {
        public ThermostatModus(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        public ControllerAction ComfortAction { get; set; }
        public ControllerAction SavingAction { get; set; }
        public ControllerAction FrostProtectionAction { get; set; }
        public bool IsSavingFunction { get; set; } = false;

        /// <summary>
        /// Only non-null actions receive the client. A mode method whose action is null throws
        /// inside its try, and its catch rolls the pending state back.
        /// </summary>
        public override void SetObjectRepository(IObjects client) 
        {
            if (ComfortAction != null)
                ComfortAction.Client = client;
            if (SavingAction != null)
                SavingAction.Client = client;
            if (FrostProtectionAction != null)
                FrostProtectionAction.Client = client;
        }
        public ThermostatModusType Status
        {
            get
            {
                if (Values?.Length == 1 && Values[0] is double val)
                    return GetThermostatModusTypeFromRawValue(val);
                return ThermostatModusType.Unknown;
            }
        }

        /// <summary>
        /// Truncates to int, so 1.7 gives Saving and -0.5 gives Comfort, while values at or below
        /// -1, or 3 and above, give Unknown.
        /// </summary>
        internal static ThermostatModusType GetThermostatModusTypeFromRawValue(double rawValue)
        {
            switch ((int)rawValue)
            {
                case 0: return ThermostatModusType.Comfort;
                case 1: return ThermostatModusType.Saving;
                case 2: return ThermostatModusType.FrostProtection;
                default: return ThermostatModusType.Unknown;
            }
        }

        /// <summary>
        /// Inverse of the mapping above; Unknown or any other type gives -1.
        /// </summary>
        internal static int GetRawValueFromThermostatModusType(ThermostatModusType type)
        {
            switch (type)
            {
                case ThermostatModusType.Comfort: return 0;
                case ThermostatModusType.Saving: return 1;
                case ThermostatModusType.FrostProtection: return 2;
                default: return -1;
            }
        }

        public ThermostatModusType ImmediateStatus => (DataState.HasFlag(ControllerObjectDataState.Changing) ? _changingTo : Status);

        private ThermostatModusType _changingTo;

        /// <summary>
        /// The old target is saved so a failed invoke can restore it. On success Changing stays
        /// set, so ImmediateStatus keeps reporting Comfort until the flag is cleared.
        /// </summary>
        public async Task ComfortAsync()
        {
            
            var oldChangingTo = _changingTo;
            _changingTo = ThermostatModusType.Comfort;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await ComfortAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task SavingAsync()
        {
            
            var oldChangingTo = _changingTo;
            _changingTo = ThermostatModusType.Saving;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await SavingAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task FrostProtectionAsync()
        {
            
            var oldChangingTo = _changingTo;
            _changingTo = ThermostatModusType.FrostProtection;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await FrostProtectionAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        /// <summary>
        /// Builds a new list on each call. The names match ThermostatModusType member names, and
        /// FrostProtection is left out when IsSavingFunction is true.
        /// </summary>
        public List<string> GetActionsList()
        {
            if (IsSavingFunction)
                return new List<string> { "Comfort", "Saving" };
            else
                return new List<string> { "Comfort", "Saving", "FrostProtection" };
        }
    }
}
