/*
 * Models a controller scheduler whose Values array holds one packed slot per entry after the
 * first. Each UniversalSchedulerSlot decodes its own entry into time, week days, modus and
 * occupancy. Set keeps Slots sized to the value count before calling base.Set. The async methods
 * forward changes to the repository given in SetObjectRepository, so that call must come first.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

namespace Veltelio
{
	/// <summary>
	/// A scheduler that applies rules to one or more devices according to time of day, week day, etc.
	/// </summary>
	public class UniversalScheduler : ControllerObject
	{
		public UniversalSchedulerSlot[] Slots { get; protected set; } = new UniversalSchedulerSlot[0];
		IObjects _objects;

		public UniversalScheduler(long id, string name = null, string friendlyName = null) : base(id, name, friendlyName) { }

		public override void Set(string name, ControllerObjectType type, bool enabled, int state, ControllerObjectDataState dataState, object[] values)
		{
			// Slots are rebuilt only when their count differs from values.Length - 1. Existing
			// slot objects are kept by position, so going from 3 to 5 slots reuses slots 1 to 3
			// and adds new ones with indexes 4 and 5.
			if (Slots == null || Slots.Length != (values.Length - 1)) {
				Slots = values.Skip(1).Select((v,i) => i < Slots?.Length ? Slots[i] : new UniversalSchedulerSlot(this, i + 1)).ToArray();
			}
			base.Set(name, type, enabled, state, dataState, values);
		}

		public override void SetObjectRepository(IObjects objects)
		{
			_objects = objects;
		}

		public async Task SetSlotAsync(UniversalSchedulerSlot slot, IModusType type, WeekDays weekDays, TimeSpan timeOfDay, bool isOccupied)
		{
            await _objects.SetUniversalSchedulerSlotAsync(slot, type, weekDays, timeOfDay, isOccupied).ConfigureAwait(false);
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

	public class UniversalSchedulerSlot
	{
		public UniversalSchedulerSlot(UniversalScheduler scheduler, int index)
		{
			Scheduler = scheduler;
			Index = index;
		}

		public UniversalScheduler Scheduler { get; protected set; }
		public int Index { get; protected set; }


		/// <summary>
		/// Each value packs bits 0-3 as the occupied flag, bits 4-7 as the modus, bits 8-19 as
		/// minutes and bits 20 and up as week days. For 0x1F1C211 this gives 450 minutes (7:30),
		/// modus 1, occupied true and week days 0x1F.
		/// </summary>
		public TimeSpan? TimeOfDay
		{
			get
			{
				if (Scheduler.Values == null) {
					return null;
				}
				else if (Index < Scheduler.Values.Length && Scheduler.Values[Index] is int) {
					return new System.TimeSpan(0, ((int)Scheduler.Values[Index] >> 8) & 0xFFF, 0); //mask: 0b 1111 1111 1111
				}
				else {
					return null;
				}
			}
		}

		public WeekDays? WeekDays
		{
			get
			{
				if (Scheduler.Values == null) {
					return null;
				}
				else if (Index < Scheduler.Values.Length && Scheduler.Values[Index] is int) {
					return (WeekDays)((int)Scheduler.Values[Index] >> 20);
				}
				else {
					return null;
				}
			}
		}

		public int? RawModusType
		{
			get
			{
				if (Scheduler.Values == null) {
					return null;
				}
				else if (Index < Scheduler.Values.Length && Scheduler.Values[Index] is int) {
					return ((int)Scheduler.Values[Index] >> 4) & 0xF; //mask: 0b1111
				}
				else {
					return null;
				}
			}
		}

		public bool? IsOccupied
		{
			get
			{
				if (Scheduler.Values == null) {
					return null;
				}
				else if (Index < Scheduler.Values.Length && Scheduler.Values[Index] is int) {
					return ((int)Scheduler.Values[Index] & 0xF) != 0; //mask: 0b1111
				}
				else {
					return null;
				}
			}
		}
    }
}
