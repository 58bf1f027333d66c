/*
 * A ControllerObject whose light setting is read from the first entry of Values and changed
 * through its Action. Status accepts only a double holding a whole number from 0 to 7, otherwise
 * Unknown. SetAsync sets the target and the Changing flag so ImmediateStatus reports the request
 * at once, and undoes both if sending throws.
 */
using System;
using System.Threading.Tasks;
using static System.String;

namespace Veltelio
{
	public class HouseModusLightSetting : ControllerObject
	{
		public HouseModusLightSetting(ModusSettingType type, long id, string name = null, string friendlyName = null) : base(id, name, friendlyName) => ModusSettingType = type;

		public ControllerAction Action { get; set; }

		public ModusSettingType ModusSettingType { get; set; }

		/// <summary>
		/// For Values[0] of 5.0 the result is status 5, while 8.0, 5.5 or a non-double entry give
		/// Unknown.
		/// </summary>
		public LightModusSettingStatus Status => Values is object[] vs && vs.Length > 0 && vs[0] is double v && (int)v is var lv && lv == v && 0 <= lv && lv <= 7 ? (LightModusSettingStatus)lv : LightModusSettingStatus.Unknown;

		public LightModusSettingStatus ImmediateStatus => DataState.HasFlag(ControllerObjectDataState.Changing) ? _changingTo : Status;
		private LightModusSettingStatus _changingTo;

		public async Task SetAsync(LightModusSettingStatus status)
		{
			var oldChangingTo = _changingTo;
			_changingTo = status;
			DataState |= ControllerObjectDataState.Changing;
			try
			{
				// The enum is sent as its int value, so the action's command carries the numbers 0
				// to 7 seen by Status.
				await Action.InvokeAsync((int)status).ConfigureAwait(false);
			}
			catch
			{
				_changingTo = oldChangingTo;
				DataState &= ~ControllerObjectDataState.Changing;

				throw;
			}
		}

		/// <summary>
		/// Action must be set before registration, since the repository is handed straight to it.
		/// </summary>
		public override void SetObjectRepository(IObjects client) => Action.Client = client;
	}
}
