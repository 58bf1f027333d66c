using System;
using Veltelio.UnityWebService.Client;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Veltelio
{
    /// <summary>
    /// Object representing a Dimmer instance as in SETS 'User Dimmer Objects'.
    /// </summary>
    public class Dimmer : GenericLight
    {
        public Dimmer(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        /// <summary>
        /// The action to set the light level of the dimmer.
        /// </summary>
        public SetControllerAction SetAction { get; set; }
        double _changingTo;

        /// <summary>
        /// Gets the immediate value.
        /// </summary>
        /// <value>The immediate value.</value>
        public double? ImmediateValue
        {
            // While a change is pending this returns the requested level, otherwise the last level
            // reported by the controller.
            get => this.DataState.HasFlag(ControllerObjectDataState.Changing) ? this._changingTo : Value;

        }

        /// <summary>
        /// Gets the Dimmer Value.
        /// </summary>
        /// <value>The Dimmer Value.</value>
        public double? Value
        {
            // Only a single double counts as a level; an int or any other shape gives null.
            get => (Values?.Length == 1 && Values[0] is double) ? (double)Values[0] : (double?)null;
        }

        /// <summary>
        /// Gets the value for the dimmer in a given scene (as we show the value for the current scene)
        /// </summary>
        /// <param name="State">The Scene index to show</param>
        /// <returns></returns>
        public double? ValueForScene(int State)
        {
            // The scene levels are only used when exactly four are present; any other shape means
            // no per-scene level is known.
            if (Scenes == null)
            {
                return null;
            }

            if (Scenes.Values == null)
            {
                return null;
            }

            if (Scenes.Values.Length != 4)
            {
                return null;
            }


            return (double)Scenes.Values[State];
        }

        public bool SetValueForScene(int state, double newValue)
        {
            if (Scenes == null)
            {
                return false;
            }

            if (Scenes.Values == null)
            {
                return false;
            }

            if (Scenes.Values.Length != 4)
            {
                return false;
            }

            // The local level is updated before the controller write, so the view shows the new
            // scene level at once.
            var values = Scenes.Values;
            var oldValue = values[state];
            values[state] = newValue;
            // This call is not awaited, so the method returns true before the write completes; on
            // failure the earlier local level is restored.
            Scenes.SetMemoryAction.InvokeAsync(state, values[state]).ContinueWith(t =>
            {
                if (Equals(values[state], newValue))
                {
                    values[state] = oldValue;
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
            return true;
        }

#pragma warning disable CS1591

        public async Task SetAsync(double value)
        {
            var oldChangingTo = _changingTo;
            // Levels below 1 become 0 and others are rounded to whole numbers, e.g. 0.6 gives 0
            // and 42.5 gives 42 under banker's rounding.
            value = value < 1 ? 0 : Math.Round(value,0);
            // The requested level is stored before the flag is raised so ImmediateValue never
            // shows a stale target.
            this._changingTo = value;

            this.DataState |= ControllerObjectDataState.Changing;
            try
            {
                await SetAction.InvokeAsync(value).ConfigureAwait(false);
            }
            catch
            {
                // On failure the earlier target and the flag are both restored before rethrowing,
                // so the confirmed level shows again.
                this._changingTo = oldChangingTo;
                this.DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public override void SetObjectRepository(IObjects client)
        {
            // Both actions are used without null checks, so this dimmer needs a set action and
            // scenes with a memory action.
            SetAction.Client = client;
            Scenes.SetMemoryAction.Client = client;
        }
#pragma warning restore CS1591
    }
}
