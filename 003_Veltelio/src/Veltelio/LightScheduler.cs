/*
 * Mirrors a scheduler's raw values as slot objects and passes slot and enable changes to the
 * repository. Set resizes Slots to one slot per value after the first, keeping slot objects that
 * already exist. Each slot decodes its fields from Scheduler.Values on every read. The async
 * methods use the repository stored by SetObjectRepository, so that call has to come first.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Essentials;
using Newtonsoft.Json;

namespace Veltelio
{

    public class LightScheduler : ControllerObject
    {

        private IObjects _objects;

        public LightSchedulerSlot[] Slots { get; protected set; } = new LightSchedulerSlot[0];

        public LightScheduler(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
        }

        public override void Set(string name, ControllerObjectType type, bool enabled, int state, ControllerObjectDataState dataState,  object[] values)
        {
            // Example: values of length 5 with 2 existing slots gives 4 slots, the first two
            // reused and two new ones with Index 3 and 4; Index i+1 points each slot past the
            // skipped Values[0]. values must not be null.
            if (Slots == null || Slots.Length != values.Length - 1)
                Slots = values.Skip(1).Select((v, i) => i < Slots?.Length ? Slots[i] : new LightSchedulerSlot(this, i + 1)).ToArray();
            
            base.Set(name, type, enabled, state, dataState, values);
        }

        public override void SetObjectRepository(IObjects objects)
        {
            _objects = objects;
        }
        
        public async Task SetSlotAsync(LightSchedulerSlot slot, RoomLightModusType type, WeekDays weekDays, TimeSpan timeOfDay, bool isOccupied)
        {
            await _objects.SetLightSchedulerSlotAsync(slot, type, weekDays, timeOfDay, isOccupied).ConfigureAwait(false);
        }

        public async Task EnableAsync()
        {
            await _objects.SetEnableAsync(this, true).ConfigureAwait(false);
        }

        public async Task DisableAsync()
        {
            await _objects.SetEnableAsync(this, false).ConfigureAwait(false);
        }
    }

    public class LightSchedulerSlot
    {

        public LightSchedulerSlot(LightScheduler scheduler, int index)
        {
            Scheduler = scheduler;
            Index = index;
        }

        public LightScheduler Scheduler { get; protected set; }

        public int Index { get; protected set; }

        /// <summary>
        /// Bit layout, traced for 0x318621: bits 8-19 give minutes, 0x186 = 390, so 06:30; bits 20
        /// and up give weekdays 3; bits 4-7 give mode code 2; bits 0-3 are 1, so occupied. Every
        /// property here returns null unless Values[Index] is an int.
        /// </summary>
        public TimeSpan? TimeOfDay => (Scheduler.Values != null && Index < Scheduler.Values.Length && Scheduler.Values[Index] is int) ? TimeSpan.FromMinutes(((int)Scheduler.Values[Index] >> 8) & 0xFFF) : (TimeSpan?)null;

        public WeekDays? WeekDays => (Scheduler.Values != null && Index < Scheduler.Values.Length && Scheduler.Values[Index] is int) ? (WeekDays?)((int)Scheduler.Values[Index] >> 20) : null;

        public RoomLightModusType? RoomLightModusType => (Scheduler.Values != null && Index < Scheduler.Values.Length && Scheduler.Values[Index] is int) ? RoomLightModus.GetScheduleRoomLightModusTypeFromRawValue(((int)Scheduler.Values[Index] >> 4) & 0xF) : (RoomLightModusType?)null;

        public bool? IsOccupied => (Scheduler.Values != null && Index < Scheduler.Values.Length && Scheduler.Values[Index] is int) ? (((int)Scheduler.Values[Index] & 0xF) != 0) : (bool?)null;
    }
}
