/*
 * Exposes a sensor whose current, minimum and maximum readings come from three linked
 * ControllerObjects, and whose limits are changed through two ControllerActions.
 * SetObjectRepository passes the repository client to the actions it holds. The status properties
 * and Get methods read only the first entry of a linked object's Values and fall back to -1 or
 * null. The Set methods mark this object as Changing and invoke the matching action. The min
 * setter also fires ActivateAction when one is set.
 */
using System;
using System.Threading.Tasks;

namespace Veltelio
{
	public class MinMaxSensor : ControllerObject
	{
		public MinMaxSensor(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
		{
		}

		public ControllerAction SetMinValueAction { get; set; }
		public ControllerAction SetMaxValueAction { get; set; }
        public ThermostatModusSettings ThermostatModusSettings { get; set; }
		public ControllerObject ActualValue { get; set; }
		public ControllerObject MinValue { get; set; }
        public ControllerObject MaxValue { get; set; }

		public int LowestMinValue { get; set; }
		
		public ControllerAction ActivateAction { get; set; }

		public override void SetObjectRepository(IObjects client)
		{
			// The min and max actions must be non-null here, or this throws a NullReferenceException;
			// ActivateAction is optional, as in the other methods.
			SetMinValueAction.Client = SetMaxValueAction.Client = client;
			if (ActivateAction != null)
				ActivateAction.Client = client;
		}

		/// <summary>
		/// Reads this sensor's own Values, not a linked object's; returns null when Values is null
		/// or empty, or when its first entry isn't a double.
		/// </summary>
		public double? IsEnabled
        {
			get
			{
				if (Values?.Length > 0 && Values[0] is double d)
					return d;

				return null;
			}
        }

		/// <summary>
		/// -1 means no reading: ActualValue is unset, its Values are null or empty, or the first
		/// entry isn't a double.
		/// </summary>
		public double ActualValueStatus
		{
            get
            {
                if (ActualValue?.Values != null && ActualValue.Values.Length > 0) 
                {
                    if (ActualValue.Values[0] is double d)
                       return d;
                }

                return -1;
            }
		}

        /// <summary>
        /// Same -1 fallback as ActualValueStatus, applied to MinValue.
        /// </summary>
        public double MinValueStatus
        {
            get
            {
                if (MinValue?.Values != null && MinValue.Values.Length > 0)
                {
                    if (MinValue.Values[0] is double d)
                        return d;
                }

                return -1;
            }
        }

        public double MaxValueStatus
        {
            get
            {
                if (MaxValue?.Values != null && MaxValue.Values.Length > 0)
                {
                    if (MaxValue.Values[0] is double d)
                        return d;
                }

                return -1;
            }
        }

        public async Task SetMinValueAsync(double value)
        {
            // Changing is raised before the call and cleared only if the action throws; after a
            // successful call the flag stays set.
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await SetMinValueAction.InvokeAsync(0, value).ConfigureAwait(false);
            }
            catch
            {
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }

            // Runs only after the min value was sent without error; if this call throws, Changing
            // is not cleared.
            if (ActivateAction != null)
                await ActivateAction.InvokeAsync().ConfigureAwait(false);
        }

        public async Task SetMaxValueAsync(double value)
        {
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await SetMaxValueAction.InvokeAsync(0, value).ConfigureAwait(false);
            }
            catch
            {
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
		}

        /// <summary>
        /// Stricter than MinValueStatus because it needs exactly one value: Values of {18.0, 20.0}
        /// gives MinValueStatus 18 but GetMinValue null.
        /// </summary>
        public double? GetMinValue()
        {
            if (MinValue?.Values != null && MinValue?.Values.Length == 1)
            {
                if (MinValue?.Values[0] is double mv)
                {                    
                    return mv;
                }
            }

            return null;
        }
        /// <summary>
        /// Same exactly-one-value rule as GetMinValue, applied to MaxValue.
        /// </summary>
        public double? GetMaxValue()
        {
            if (MaxValue?.Values != null && MaxValue?.Values.Length == 1)
            {
                if (MaxValue?.Values[0] is double mv)
                {
                    return mv;
                }
            }

            return null;
        }
    }
}
