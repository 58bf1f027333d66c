/*
 * Models a binary input whose on/off state comes from the inherited State and whose measured
 * value, delay and timestamp come from the Values arrays of itself and of the linked Delay and
 * Timestamp objects. The getters only read those arrays and fall back to a fixed marker (null, -1,
 * 0 or an empty string) when a slot is missing or has the wrong type. The on and off actions can
 * reach the controller only after SetObjectRepository has given them a client.
 */
using System.Threading.Tasks;

namespace Veltelio
{
    public class BinaryInput : ControllerObject
    {
        public BinaryInput(BinaryInputType type, long id, string name = null, string friendlyName = null, ApiFunctionType? functionType = null, string functionProperties = null) : base(id, name, friendlyName)
        {
            BinaryInputType = type;
            FunctionType = functionType;
            FunctionUnit = functionProperties;
        }

        public BinaryInputType BinaryInputType { get; set; }

        public ControllerAction ActionOn { get; set; }
        public ControllerAction ActionOff { get; set; }
        public ControllerObject Delay { get; set; }

        public ApiFunctionType? FunctionType { get; set; }

        public string FunctionUnit { get; set; }

        public ControllerObject Timestamp { get; set; }

        /// <summary>
        /// Any nonzero State counts as on, so 2 or -1 read true just as 1 does.
        /// </summary>
        public bool Value
        {
            get
            {
                return this.State != 0;
            }
        }

        public double? UnitValue
        {
            get
            {
                if (Values?.Length == 1 && Values[0] is double val)
                    return val;
                return null;
            }
        }

        private double _changingTo;

        public double? UnitImmediateValue => DataState.HasFlag(ControllerObjectDataState.Changing) ? _changingTo : UnitValue;

        /// <summary>
        /// Reads the second delay slot only when Delay.Values has exactly two entries and that slot
        /// is a boxed int; every other case gives -1.
        /// </summary>
        public int DelayValue
        {
            get
            {
                if (Delay?.Values != null)
                {
                    if (Delay.Values.Length == 2 && Delay.Values[1] is int val)
                        return val;
                }

                return -1;
            }
        }

        public double ImmediateDelayValue => Delay?.DataState!=null && Delay!.DataState.HasFlag(ControllerObjectDataState.Changing) ? _changingTo : DelayValue;

        /// <summary>
        /// Parses the first delay slot from its text form; a missing Delay, an empty array or an
        /// unparsable value all give 0, since TryParse writes 0 on failure.
        /// </summary>
        public int GetTimerValue()
        {
            if (this.Delay == null)
                return 0;

            int result = 0;
            if (this.Delay.Values?.Length >= 1)
                int.TryParse(this.Delay.Values[0].ToString(), out result);

            return result;
        }

        public int GetCountdownValue()
        {
            if (this.Delay == null)
                return -1;

            int result = -1;
            if (this.Delay.Values?.Length == 2)
                int.TryParse(this.Delay.Values[1].ToString(), out result);

            // A failed parse also writes 0 into result, so a failed parse and a real zero
            // countdown both come back as -1.
            if (result == 0)
                result = -1;

            return result;
        }

        public override void SetObjectRepository(IObjects client)
        {
            if (ActionOn != null)
                ActionOn.Client = client;
            if (ActionOff != null)
                ActionOff.Client = client;
        }

        public string GetTimestampValue()
        {
            if (this.Timestamp == null)
                return "";

            if (this.Timestamp.Values?.Length >= 1)
                if (this.Timestamp.Values[0] != null)
                    return this.Timestamp.Values[0].ToString();

            return "";
        }

        /// <summary>
        /// ActionOn must be set and have a client; any exception from the action reaches the caller
        /// unchanged.
        /// </summary>
        public async Task ActionOnAsync()
        {
            try
            {
                await this.ActionOn.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {              
              throw;
            }
        }
        public async Task ActionOffAsync()
        {
            try
            {
                await this.ActionOff.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {               
               throw;
            }
        }
    }
}
