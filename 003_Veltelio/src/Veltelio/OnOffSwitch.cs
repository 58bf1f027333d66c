/*
 * Represents a switchable output whose state is the single double in Values, with pending-change
 * tracking and four stored scene values. TurnOnAsync and TurnOffAsync record the target in
 * _changingTo and raise the Changing flag before invoking the action, so ImmediateStatus shows the
 * target at once and falls back to Status when the flag is clear. Scene values live in
 * Scenes.Values, which must hold exactly four entries. SetValueForScene updates that array locally
 * and sends the new entry through Scenes.SetMemoryAction, and SendValueForScene rolls the entry
 * back if the send faults.
 */
using System.Threading.Tasks;

namespace Veltelio
{
    public class OnOffSwitch : GenericLight
    {
        public OnOffSwitch(OnOffSwitchType type, long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
            OnOffSwitchType = type;
        }

        public OnOffSwitchType OnOffSwitchType { get; set; }

        public ControllerAction OnAction { get; set; }
        public ControllerAction OffAction { get; set; }

        /// <summary>
        /// All three actions are assigned without null checks, so OnAction, OffAction and
        /// Scenes.SetMemoryAction must exist before this runs.
        /// </summary>
        public override void SetObjectRepository(IObjects client)
        {
            OnAction.Client = OffAction.Client = client;
            Scenes.SetMemoryAction.Client = client;
        }

        public OnOffSwitchStatus Status
        {
            get
            {
                if (Values?.Length == 1 && Values[0] is double val)
                    if (val != 0)
                        return OnOffSwitchStatus.On;
                    else
                        return OnOffSwitchStatus.Off;

                return OnOffSwitchStatus.Unknown;
            }
        }

        private OnOffSwitchStatus _changingTo;

        public OnOffSwitchStatus ImmediateStatus => (DataState.HasFlag(ControllerObjectDataState.Changing) ? _changingTo : Status);

        /// <summary>
        /// State is used directly as the index, so it must be 0 to 3. The value is truncated to
        /// int: 1.0 or 1.6 give On, 0.4 gives Off, and a null entry keeps 999 and gives Unknown.
        /// </summary>
        public OnOffSwitchStatus ValueForScene(int State)
        {
            if (Scenes == null || Scenes.Values == null || Scenes.Values.Length != 4)
                return OnOffSwitchStatus.Unknown;

            double onOffValue = 999;

            if (Scenes.Values[State] != null)
                double.TryParse(Scenes.Values[State].ToString(), out onOffValue);

            switch ((int)onOffValue)
            {
                case 1: return OnOffSwitchStatus.On;
                case 0: return OnOffSwitchStatus.Off;
                default: return OnOffSwitchStatus.Unknown;
            }
        }

        /// <summary>
        /// Unknown, or a scene array without exactly four entries, gives false and leaves the array
        /// untouched.
        /// </summary>
        public bool SetValueForScene(int state, OnOffSwitchStatus newValue)
        {
            if (Scenes == null || Scenes.Values == null || Scenes.Values.Length != 4)
                return false;

            var oldValue = Scenes.Values[state];
            switch (newValue)
            {
                case OnOffSwitchStatus.On:
                    // The local copy is updated before the send, and the send is not awaited, so
                    // true is returned before the write completes.
                    Scenes.Values[state] = 1;
                    SendValueForScene(state, oldValue);
                    return true;
                case OnOffSwitchStatus.Off:
                    Scenes.Values[state] = 0;
                    SendValueForScene(state, oldValue);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// On a failed send the earlier local value is restored, unless a newer one replaced it.
        /// </summary>
        private void SendValueForScene(int state, object oldValue)
        {
            // The array itself is captured, so the rollback writes to the array the value was sent
            // from even if Scenes.Values is later replaced.
            var values = Scenes.Values;
            var newValue = values[state];
            Scenes.SetMemoryAction.InvokeAsync(state, newValue).ContinueWith(t =>
            {
                if (Equals(values[state], newValue))
                {
                    values[state] = oldValue;
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// On failure the earlier pending target is restored and Changing is cleared before
        /// rethrowing; on success the flag stays set.
        /// </summary>
        public async Task TurnOnAsync()
        {
            var oldChangingTo = _changingTo;
            _changingTo = OnOffSwitchStatus.On;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await OnAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task TurnOffAsync()
        {
            var oldChangingTo = _changingTo;
            _changingTo = OnOffSwitchStatus.Off;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
                await OffAction.InvokeAsync().ConfigureAwait(false);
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
