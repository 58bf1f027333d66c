/*
 * Holds the comfort, saving and frost-protection temperatures at Values indices 0, 1 and 2 and
 * writes each one through SetAction using that index. After a successful write, ActivateAction is
 * invoked only when the linked ThermostatModus currently reports the mode whose temperature
 * changed; otherwise the value is only stored.
 */
using System;
using System.Threading.Tasks;

namespace Veltelio
{
    public class ThermostatModusSettings : ControllerObject
    {
        public ThermostatModusSettings(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        public ControllerAction SetAction { get; set; }
        public ControllerAction ActivateAction { get; set; }

        public ThermostatModus ThermostatModus { get; set; }

        /// <summary>
        /// Both actions are assigned without null checks, so SetAction and ActivateAction must
        /// exist.
        /// </summary>
        public override void SetObjectRepository(IObjects client) => SetAction.Client = ActivateAction.Client = client;

        /// <summary>
        /// Null unless index 0 holds a boxed double.
        /// </summary>
        public double? ComfortTemperature
        {
            get
            {
                if (Values?.Length > 0 && Values[0] is double val)
                    return val;
                return null;
            }
        }
        public async Task SetComfortTemperatureAsync(double value)
        {
           
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                // ToString uses the current culture, so in a culture with a comma decimal
                // separator 21.5 becomes "21,5" and the replace sends "21.5". The Changing flag is
                // left set on success.
                await SetAction.InvokeAsync(0, value.ToString().Replace(",", ".")).ConfigureAwait(true);
            }
            catch
            {
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }

            // Status is the confirmed mode rather than ImmediateStatus, so a mode change that is
            // still pending does not trigger activation; a null ThermostatModus compares unequal
            // and skips it.
            if (ThermostatModus?.Status == ThermostatModusType.Comfort)
            {
                await ActivateAction.InvokeAsync().ConfigureAwait(false);
            }
        }

        public double? SavingTemperature
        {
            get
            {
                if (Values?.Length > 1 && Values[1] is double val)
                    return val;
                return null;
            }
        }
        public async Task SetSavingTemperatureAsync(double value)
        {
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                // Index 1 addresses the slot that SavingTemperature reads.
                await SetAction.InvokeAsync(1, value.ToString().Replace(",", ".")).ConfigureAwait(true);
            }
            catch
            {
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }

            if (ThermostatModus?.Status == ThermostatModusType.Saving)
            {
                await ActivateAction.InvokeAsync().ConfigureAwait(false);
            }
        }

        public double? FrostProtectionTemperature
        {
            get
            {
                if (Values?.Length > 2 && Values[2] is double val)
                    return val;
                return null;
            }
        }
        public async Task SetFrostProtectionTemperatureAsync(double value)
        {
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await SetAction.InvokeAsync(2, value.ToString().Replace(",", ".")).ConfigureAwait(true);
            }
            catch
            {
                // An exception from this send is rethrown, so the activation check is skipped.
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }

            if (ThermostatModus?.Status == ThermostatModusType.FrostProtection)
            {
                await ActivateAction.InvokeAsync().ConfigureAwait(false);
            }
        }
    }
}
