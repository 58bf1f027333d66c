/*
 * Models one car charger that reads its charge state from its own values and reads on/off and
 * power from two linked controller objects. Charging is switched through two actions.
 * SetObjectRepository gives the same client to both actions before ChargeOnAsync or ChargeOffAsync
 * invoke them. Each status property turns a missing or malformed reading into a fallback value
 * instead of throwing.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Veltelio
{
    public class CarCharger : ControllerObject
    {
        public CarCharger(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName) { }

        public Guid ZoneId
        {
            get; set;
        }

        public ControllerObject ChargePower
        {
            get; set;
        }

        public ControllerObject ChargeOn
        {
            get; set;
        }

        public ControllerAction ChargeOnAction
        {
            get; set;
        }

        public ControllerAction ChargeOffAction
        {
            get; set;
        }

        /// <summary>
        /// Route the incoming set of values from the client to service call.
        /// </summary>
        /// <param name="client">The Veltelio client which the device belongs to.</param>
        public override void SetObjectRepository(IObjects client)
        {
            // The chained assignment gives both actions one client; if either action is null, this
            // line throws a NullReferenceException.
            ChargeOnAction.Client = ChargeOffAction.Client = client;
        }
        
        public CarChargerType ChargeStateStatus
        {
            get
            {
                // A reading counts only as a one-element array holding a double, which is cast to
                // the enum, so 2.0 becomes the member with value 2. An empty, longer or non-double
                // array gives Unknown.
                if (Values?.Length == 1 && Values[0] is double)
                    return (CarChargerType)(double)Values[0];

                return CarChargerType.Unknown;
            }
        }

        public ChargeOnType ChargeOnStatus
        {
            get
            {
                // The same one-double rule applies, but to the values of the linked ChargeOn
                // object rather than this charger's own values.
                if (ChargeOn.Values?.Length == 1 && ChargeOn.Values[0] is double )
                    return (ChargeOnType)(double)ChargeOn.Values[0];

                return ChargeOnType.Unknown;
            }
        }

        public double ChargePowerValue
        {
            get
            {
                if (ChargePower?.Values != null && ChargePower.Values.Length == 1 && ChargePower.Values[0] is double)
                    return (double)ChargePower.Values[0];

                // -1 stands for a missing or malformed power reading.
                return (double)-1;
            }
        }

        public async Task ChargeOnAsync()
        {
            try
            {
                // The bare rethrow passes any invocation failure to the caller with its original
                // stack trace.
                await ChargeOnAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }

        public async Task ChargeOffAsync()
        {
            try
            {
                await ChargeOffAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                throw;
            }
        }
    }
}
