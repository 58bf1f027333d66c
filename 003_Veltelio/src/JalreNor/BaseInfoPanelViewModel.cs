/*
 * Shared base for room info panels. It exposes the manager's room state and patient signal alarm,
 * and relays their update events to the RoomStateUpdateAction and AlarmUpdateAction callbacks that
 * a subclass assigns in its constructor. Start pushes the current values through those callbacks
 * once and then subscribes, and Stop unsubscribes. Two commands send a panel state or toggle
 * presence through the manager's reset actions, and they share one busy flag.
 */
using System;
using System.Windows.Input;
using Veltelio;
using Veltelio.UnityWebService.Client;
using Xamarin.Forms;

namespace JalreNor
{
	public class BaseInfoPanelViewModel : BaseViewModel
	{
		/// <summary>
		/// Shared by both commands, so a tap is ignored while either command is still running.
		/// </summary>
		private bool _isBusy = false;

		public RoomState RoomState => CCManager?.RoomState;

		public Action RoomStateUpdateAction;
		public Action<Alarm> AlarmUpdateAction;

		public BaseInfoPanelViewModel()
		{
			ModelControllerObjects.Add(PatientSignalAlarm);
			ModelControllerObjects.Add(RoomState);
		}
		/// <summary>
		/// Create command for set panel state.
		/// </summary>
		public ICommand SetPanelStateCommand
		{
			get => new Command<PanelState?>(async state =>
			 {
				 if (_isBusy) return;
				 if (RoomState == null) return;
				 _isBusy = true;
				 var panelState = state ?? PanelState.Unknown;
				 if (state != null)
				 {
					 // Choosing the state the room already has clears it: with Status Visit,
					 // passing Visit sends Unknown. A null parameter always sends Unknown.
					 panelState = RoomState.Status == panelState ? PanelState.Unknown : panelState;
				 }

				 await RoomState.ResetAction.InvokeAsync((int)panelState);
				 if (state != null)
				 {
					 // With a parameter the page is closed and the busy flag is left set. Without
					 // one the flag is cleared so the command can run again.
					 PopAsyncCommand.Execute(null);
				 }
				 else
				 {
					 _isBusy = false;
				 }
			 });
		}
		/// <summary>
		/// Create command for set present state.
		/// </summary>
		public ICommand SetPresentCommand
		{
			get => new Command<AlarmStateCodes?>(async state =>
			{
				if (_isBusy) return;
				_isBusy = true;
				// When present, presence is cleared through the normal function. Otherwise
				// presence is set only if a parameter was passed.
				if (IsPresent)
				{
					await CCManager?.NormalFunction.ResetAction.InvokeAsync();
				}
				else if (state != null)
				{
					if (CCManager?.PresentFunction?.ResetAction is ControllerAction item)
					{
						await item.InvokeAsync();
					}
				}

				if (state != null)
				{
					PopAsyncCommand.Execute(null);
				}
				else
				{
					_isBusy = false;
				}
			});
		}

		/// <summary>
		/// The occurrence of alarms and alerts
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Alarm_Update(object sender, UpdateEventArgs e)
		{
			OnPropertyChanged(nameof(IsPresent));
			AlarmUpdateAction?.Invoke(PatientSignalAlarm);
		}

		/// <summary>
		/// Room state update event
		/// </summary>
		/// <param name="sender"> Sender </param>
		/// <param name="e"> EventArgs</param>
		void RoomState_Update(object sender, UpdateEventArgs e)
		{
			RoomStateUpdateAction?.Invoke();
		}

		/// <summary>
		/// Start processing data
		/// </summary>
		public override void Start()
		{
			base.Start();

			if (RoomState != null)
			{
				// Called once with null arguments so the subclass sees the current state before
				// the first event arrives.
				RoomState_Update(null, null);
				RoomState.Update += RoomState_Update;
			}

			if (PatientSignalAlarm != null)
			{
				Alarm_Update(null, null);
				PatientSignalAlarm.Update += Alarm_Update;
			}
		}

		/// <summary>
		/// Stop processing data
		/// </summary>
		public override void Stop()
		{
			if (PatientSignalAlarm != null)
			{
				PatientSignalAlarm.Update -= Alarm_Update;
			}

			if (RoomState != null)
			{
				RoomState.Update -= RoomState_Update;
			}

			base.Stop();
		}
	}
}
