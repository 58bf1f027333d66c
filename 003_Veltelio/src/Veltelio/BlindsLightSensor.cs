/*
 * Models a blinds light sensor as a controller object that owns four actions (enable, set,
 * increase and decrease the light limit) and two child objects for the enable flag and the limit.
 * SetObjectRepository must run before any command, because the actions reach the controller
 * through the client it assigns. Each command marks the object as Changing before invoking; on
 * failure it clears that flag and rethrows.
 */
using System.Threading.Tasks;

namespace Veltelio
{
	public enum LightSensorState
	{
		Disabled = 0,
		Enabled = 1
	}

	public class BlindsLightSensor : ControllerObject
    {
        public BlindsLightSensor(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        public ControllerAction DecLightLimitAction { get; set; }
        public ControllerAction IncLightLimitAction { get; set; }
        public ControllerAction SetEnableSensorAction { get; set; }
        public ControllerObject EnableSensor { get; set; }
        public ControllerObject LightLimit { get; set; }
        public ControllerAction SetLightLimitAction { get; set; }

        public override void SetObjectRepository(IObjects client)
        {
            // Only the four actions receive the client, and EnableSensor and LightLimit are left
            // untouched. Every action must already be non-null.
            SetEnableSensorAction.Client = IncLightLimitAction.Client = DecLightLimitAction.Client = SetLightLimitAction.Client = client;
        }

        public double? Value
        {
            get
            {
                // A value is reported only when there is exactly one and it is a boxed double:
                // {12.5} gives 12.5, while {12.5, 3} or a boxed int 12 give null.
                if (Values?.Length == 1 && Values[0] is double)
                {
                    return (double)Values[0];
                }
                return null;
            }
        }

        public double? LightLimitValue
        {
            get
            {
                if (LightLimit.Values?.Length == 1 && LightLimit.Values[0] is double)
                {
                    return (double)LightLimit.Values[0];
                }
                return null;
            }
        }

        public LightSensorState EnableSensorStatus => (LightSensorState)EnableSensor?.State;

        /// <summary>
        /// A value of 1 sends state 1; any other value, such as 2 or -1, sends state 0.
        /// </summary>
        public async Task EnableSensorActionAsync(int value)
        {
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                if (value == 1)
                {
                    await SetEnableSensorAction.Client.InvokeStateAsync(SetEnableSensorAction, 1).ConfigureAwait(false);
                }
                else
                {
                    await SetEnableSensorAction.Client.InvokeStateAsync(SetEnableSensorAction, 0).ConfigureAwait(false);
                }
            }
            catch
            {
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task SetLightLimitActionAsync(double value)
        {
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                // The limit is cast to int, truncating toward zero, so 12.9 is sent as 12; it is
                // passed as an argument rather than as a state.
                await SetLightLimitAction.InvokeAsync((int)value).ConfigureAwait(false);
            }
            catch
            {
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task DecLightLimitAsync(double value)
        {
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                // Uses the state call, unlike SetLightLimitActionAsync, with the value truncated
                // the same way.
                await DecLightLimitAction.InvokeStateAsync((int)value).ConfigureAwait(false);
            }
            catch
            {
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task IncLightLimitAsync(double value)
        {
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await IncLightLimitAction.InvokeStateAsync((int)value).ConfigureAwait(false);
            }
            catch
            {
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public void ChangeLightLimitTo( int value)
        {
            SetLightLimitActionAsync(value).ConfigureAwait(false);
        }
    }
}
