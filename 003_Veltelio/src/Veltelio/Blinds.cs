/*
 * Models a controllable blind whose close, open, stop, down and up actions are invoked remotely
 * and whose state is read from the controller values. Each command records its target state and
 * sets the Changing flag before awaiting its action. This lets ImmediateStatus report the
 * requested state while Status still reflects the raw value. On failure the flag is cleared and
 * the exception rethrown. The static FindChildBlinds collects master or individual blinds of one
 * type from a zone and its direct children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Veltelio
{
    public class Blinds : ControllerObject
    {
        /// <summary>
        /// Target of the most recent command, reported by ImmediateStatus only while DataState
        /// carries the Changing flag.
        /// </summary>
        private BlindsState _changingTo;

        public Blinds(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        public ControllerAction CloseAction { get; set; }
        public ControllerAction OpenAction { get; set; }
        public ControllerAction StopAction { get; set; }
        public ControllerAction DownAction { get; set; }
        public ControllerAction UpAction { get; set; }

        public BlindsType BlindsType { get; set; }

        /// <summary>
        /// Hands the object repository to each configured action, skipping any action left null.
        /// </summary>
        public override void SetObjectRepository(IObjects client)
        {
            if (CloseAction != null) CloseAction.Client = client;
            if (OpenAction != null) OpenAction.Client = client;
            if (StopAction != null) StopAction.Client = client;
            if (DownAction != null) DownAction.Client = client;
            if (UpAction != null) UpAction.Client = client;
        }

        /// <summary>
        /// Collects blinds of the given type from a zone and, at level 0, from its children.
        /// Non-master mode takes IndividualBlinds; master mode takes every other Blinds and skips
        /// the zone whose id equals selectedZoneId. Descent stops one level down, because a
        /// recursive call runs with level 1 and adds only that child's own objects. Example: root R
        /// has a leaf child A and a child B with children, in master mode with B selected. R's and
        /// A's master blinds are added, and B's call adds nothing.
        /// </summary>
        public static List<Blinds> FindChildBlinds(Zone zone, Guid selectedZoneId, bool isMasterBlinds, int level = 0, BlindsType blindsType = BlindsType.Simple)
        {
            var list = new List<Blinds>();

            if (!isMasterBlinds)
            {
                list.AddRange(zone.ControllerObjects.OfType<IndividualBlinds>().Where(o => o.BlindsType == blindsType));
            }
            else if (isMasterBlinds && zone.Id != selectedZoneId)
            {
                list.AddRange(zone.ControllerObjects.OfType<Blinds>().Where(o => !(o is IndividualBlinds) && o.BlindsType == blindsType));
            }
            if (level == 0)
            {
                foreach (var child in zone.Children)
                {
                    // A childless child other than the selected one is read directly. The selected
                    // child, or a child with its own children, goes through the recursive call,
                    // which applies the same type and selection filters to it.
                    if (child.Id != selectedZoneId && child.Children.Count() == 0)
                    {
                        if (isMasterBlinds)
                        {
                            list.AddRange(child.ControllerObjects.OfType<Blinds>().Where(o => !(o is IndividualBlinds) && o.BlindsType == blindsType));
                        }
                        else
                        {
                            list.AddRange(child.ControllerObjects.OfType<IndividualBlinds>().Where(o => o.BlindsType == blindsType));
                        }
                    }
                    else
                    {
                        list.AddRange(FindChildBlinds(child, selectedZoneId, isMasterBlinds, level + 1, blindsType));
                    }
                }
            }

            return list;
        }

        public BlindsState Status
        {
            get
            {
                // Only a single numeric value is decoded; a null array, more than one value or a
                // non-double element gives Unknown.
                if (Values?.Length == 1 && Values[0] is double rawValue)
                {
                    return GetBlindsStatusFromRawValue(rawValue);
                }

                return BlindsState.Unknown;
            }
        }

        private static BlindsState GetBlindsStatusFromRawValue(double rawValue)
        {
            // The value is truncated toward zero before matching, so 1.9 maps to Open, 4.0 to Stop
            // and -0.5 to Close. Anything outside 0 to 4 after truncation is Unknown.
            switch ((int)rawValue)
            {
                case 0:
                    return BlindsState.Close;
                case 1:
                    return BlindsState.Open;
                case 4:
                    return BlindsState.Stop;
                case 2:
                    return BlindsState.Down;
                case 3:
                    return BlindsState.Up;
                default:
                    return BlindsState.Unknown;
            }
        }

        public BlindsState ImmediateStatus
        {
            get
            {
                // While a command is pending, this returns the requested target instead of the
                // last reported value.
                if (DataState.HasFlag(ControllerObjectDataState.Changing))
                {
                    return _changingTo;
                }

                return Status;
            }
        }

        public async Task CloseAsync()
        {
            var oldChangingTo = _changingTo;
            _changingTo = BlindsState.Close;
            // The flag is set before the await, so ImmediateStatus shows the target as soon as the
            // command starts.
            DataState |= ControllerObjectDataState.Changing;

            try
            {
                await CloseAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task OpenAsync()
        {
            var oldChangingTo = _changingTo;
            _changingTo = BlindsState.Open;
            DataState |= ControllerObjectDataState.Changing;

            try
            {
                await OpenAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                // On failure the previous target is put back and the Changing flag cleared before
                // rethrowing, so ImmediateStatus falls back to Status.
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task StopAsync()
        {
            var oldChangingTo = _changingTo;
            _changingTo = BlindsState.Stop;
            DataState |= ControllerObjectDataState.Changing;

            try
            {
                await StopAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }

        public async Task DownAsync()
        {
            var oldChangingTo = _changingTo;
            _changingTo = BlindsState.Down;
            DataState |= ControllerObjectDataState.Changing;

            try
            {
                await DownAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                _changingTo = oldChangingTo;
                DataState &= ~ControllerObjectDataState.Changing;
                throw;
            }
        }
        public async Task UpAsync()
        {
            var oldChangingTo = _changingTo;
            _changingTo = BlindsState.Up;
            DataState |= ControllerObjectDataState.Changing;

            try
            {
                await UpAction.InvokeAsync().ConfigureAwait(false);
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
