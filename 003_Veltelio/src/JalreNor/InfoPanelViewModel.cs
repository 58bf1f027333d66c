/*
 * Room info panel that exposes one flag per panel state for bindings. Through the base class room
 * state callback, it raises change notifications for all four flags whenever the room state
 * updates.
 */
using Veltelio;
namespace JalreNor
{
	public class InfoPanelViewModel : BaseInfoPanelViewModel
	{
		public bool IsVisit => RoomState?.Status == PanelState.Visit;
		public bool IsCleaning => RoomState?.Status == PanelState.Cleaning;
		public bool IsContagion => RoomState?.Status == PanelState.Contagion;
		public bool IsDoNotDisturb => RoomState?.Status == PanelState.DoNotDisturb;

		public InfoPanelViewModel()
		{
			RoomStateUpdateAction = RoomStateUpdate;
		}

		/// <summary>
		/// Room state update event
		/// </summary>
		public void RoomStateUpdate()
		{
			OnPropertyChanged(nameof(IsVisit));
			OnPropertyChanged(nameof(IsCleaning));
			OnPropertyChanged(nameof(IsContagion));
			OnPropertyChanged(nameof(IsDoNotDisturb));
		}
	}
}
