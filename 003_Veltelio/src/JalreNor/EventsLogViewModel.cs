/*
 * Lists a room's alarms as events, split into an active group and a past group for display. The
 * constructor registers each alarm's enabled flag, condition count, valid modes and their valid
 * times as controller objects, and OfType drops the nulls. GetItemsAsync rebuilds both groups on
 * each load and returns the full list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xamarin.Forms.Internals;

namespace JalreNor
{
	public class EventsLogViewModel : BaseListViewModel<AlarmViewModel>
	{
		/// <summary>
		/// A new collection is built on each read, which is why each group setter also raises a
		/// change for this property.
		/// </summary>
		public ObservableCollection<EventGroup> EventGroup => new ObservableCollection<EventGroup>() { EventGroupActive, EventGroupPast };

		private EventGroup _eventGroupActive;

		public EventGroup EventGroupActive
		{
			get => _eventGroupActive;
			set
			{
				if (Equals(_eventGroupActive, value))
				{
					return;
				}

				_eventGroupActive = value;
				OnPropertyChanged(nameof(EventGroup));
				OnPropertyChanged(nameof(EventGroupActive));
			}
		}

		private EventGroup _eventGroupPast;

		public EventGroup EventGroupPast
		{
			get => _eventGroupPast;
			set
			{
				if (Equals(_eventGroupPast, value))
				{
					return;
				}

				_eventGroupPast = value;
				OnPropertyChanged(nameof(EventGroup));
				OnPropertyChanged(nameof(EventGroupPast));
			}
		}

		public string Title => string.Format(AppResources.RoomSettings, RoomName);

		public EventsLogViewModel()
		{
			if (Alarms != null)
			{
				ModelControllerObjects.AddRange(Alarms.Select(a => a.AlarmEnabled).OfType<ControllerObject>());
				ModelControllerObjects.AddRange(Alarms.Select(a => a.AlarmCondCnt).OfType<ControllerObject>());
				ModelControllerObjects.AddRange(Alarms.SelectMany(a => a.AlarmValidModes.Values).OfType<ControllerObject>());
				ModelControllerObjects.AddRange(Alarms.SelectMany(a => a.AlarmValidModes.Values).OfType<AlarmValidMode>().Select(am => am.AlarmValidTime).OfType<ControllerObject>());
			}

			EventGroupActive = new EventGroup(AppResources.ActiveEvents.ToUpperInvariant());
			EventGroupPast = new EventGroup(AppResources.PastEvents.ToUpperInvariant());
		}

		/// <summary>
		/// Get items
		/// </summary>
		/// <returns>Return items</returns>

		protected override async Task<AlarmViewModel[]> GetItemsAsync()
		{
			var items = new List<AlarmViewModel>();
			// Waits three seconds before reading. If the token is cancelled, as Stop can do, the
			// delay throws and nothing is rebuilt.
			await Task.Delay(3000, CancellationTokenSource.Token);
			// Alarms with no AlarmEnabled object are left out. Example: three alarms, one without
			// it, one enabled and one disabled, give one active item, one past item and a
			// two-element result.
			Alarms.Where(alarm => alarm.AlarmEnabled != null).ForEach(alarm => items.Add(new AlarmViewModel(alarm)));

			EventGroupPast.Clear();
			EventGroupPast.AddRange(items.Where(vm => !vm.Alarm.IsEnabled));

			EventGroupActive.Clear();
			EventGroupActive.AddRange(items.Where(vm => vm.Alarm.IsEnabled));
			OnPropertyChanged(nameof(EventGroup));

			return items.ToArray();
		}

		/// <summary>
		/// Start processing data
		/// </summary>
		public override void Start()
		{
			IsLoading = true;
			base.Start();
		}

		/// <summary>
		/// Stop processing data
		/// </summary>
		public override void Stop()
		{
			base.Stop();
			DisposeCancellationToken();
		}
	}
}
