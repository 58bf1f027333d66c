/*
 * Represents a thermostat schedule whose Values begin with one entry that is skipped, followed by
 * one packed int per slot. Set keeps Slots in step with that array before passing the data on, and
 * each ThermostatSchedulerSlot decodes its own entry on demand from the scheduler's current
 * Values. Changes go through the IObjects repository stored by SetObjectRepository, which must run
 * before SetSlotAsync, EnableAsync or DisableAsync.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Veltelio
{
    public class ThermostatScheduler : ControllerObject
    {
        public ThermostatScheduler(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        public ThermostatSchedulerSlot[] Slots { get; protected set; } = new ThermostatSchedulerSlot[0];

        public override void Set(string name, ControllerObjectType type, bool enabled, int state, ControllerObjectDataState dataState, object[] values)
        {
            // Slots is rebuilt only when its count differs from values.Length - 1. Existing slots
            // are reused by position and new ones get index i + 1, so with 5 values and 2 old
            // slots the result keeps both and adds slots 3 and 4, each indexing Values directly.
            if (Slots == null || Slots.Length != values.Length - 1)
                Slots = values.Skip(1).Select((v, i) => (Slots?.Length > i ? Slots[i] : (new ThermostatSchedulerSlot(this, (i + 1))))).ToArray();
            base.Set(name, type, enabled, state, dataState, values);
        }

        private IObjects _objects;

        public override void SetObjectRepository(IObjects objects)
        {
            _objects = objects;
        }

        public async Task SetSlotAsync(ThermostatSchedulerSlot slot, ThermostatModusType type, WeekDays weekDays, TimeSpan timeOfDay, bool isOccupied)
                       => await _objects.SetThermostatSchedulerSlotAsync(slot, type, weekDays, timeOfDay, isOccupied).ConfigureAwait(false);

        public async Task EnableAsync()
            => await _objects.SetEnableAsync(this, true).ConfigureAwait(false);
        public async Task DisableAsync()
            => await _objects.SetEnableAsync(this, false).ConfigureAwait(false);
    }

    public class ThermostatSchedulerSlot
    {
        public ThermostatSchedulerSlot(ThermostatScheduler scheduler, int index)
        {
            Scheduler = scheduler;
            Index = index;
        }

        public ThermostatScheduler Scheduler { get; protected set; }
        public int Index { get; protected set; }

        /// <summary>
        /// Bits 8 to 19 hold minutes: for 1171473, which is (1 &lt;&lt; 20) | (480 &lt;&lt; 8) | (1
        /// &lt;&lt; 4) | 1, this gives 480 minutes, or 08:00. WeekDays reads 1, the mode bits read
        /// 1 and map to Saving, and the low bits read 1, so IsOccupied is true.
        /// </summary>
        public TimeSpan? TimeOfDay
        {
            get
            {
                if (Scheduler.Values == null)
                    return null;
                if (Index < Scheduler.Values.Length && Scheduler.Values[Index] is int val)
                    return new TimeSpan(0, (val>>8) & 4095, 0);
                return null;
            }
        }

        public WeekDays? WeekDays
        {
            get
            {
                if (Scheduler.Values == null)
                    return null;
                if (Index < Scheduler.Values.Length && Scheduler.Values[Index] is int val)
                    return (WeekDays)(val >> 20);
                return null;
            }
        }

        public ThermostatModusType? ThermostatModusType
        {
            get
            {
                if (Scheduler.Values == null)
                    return null;
                if (Index < Scheduler.Values.Length && Scheduler.Values[Index] is int val)
                    return ThermostatModus.GetThermostatModusTypeFromRawValue((val >> 4) & 15);
                return null;
            }
        }

        public bool? IsOccupied
        {
            get
            {
                if (Scheduler.Values == null)
                    return null;
                if (Index < Scheduler.Values.Length && Scheduler.Values[Index] is int val)
                    return (val & 15) != 0;
                return null;
            }
        }
    }
}
