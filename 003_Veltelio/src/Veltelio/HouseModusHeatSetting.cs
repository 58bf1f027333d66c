/*
 * A ControllerObject whose heat setting is read from the first entry of Values and changed through
 * its Action. Status accepts only a double holding a whole number from 0 to 3 and otherwise
 * reports Unknown. SetAsync records the target and sets the Changing flag, so ImmediateStatus
 * shows the requested value at once until something else clears Changing; if sending fails, both
 * are rolled back and the exception is rethrown.
 */
using System;
using System.Threading.Tasks;
using static System.String;

namespace Veltelio
{
    public class HouseModusHeatSetting : ControllerObject
    {
        public HouseModusHeatSetting(ModusSettingType type, long id, string name = null, string friendlyName = null)
            : base(id, name, friendlyName) => ModusSettingType = type;

        public ControllerAction Action { get; set; }

        public ModusSettingType ModusSettingType { get; set; }

        /// <summary>
        /// For Values[0] of 2.0 the result is status 2; 2.5, 4.0 or a boxed int all give Unknown,
        /// because the entry must be a double whose truncation equals itself.
        /// </summary>
        public HeatModusSettingStatus Status => Values is object[] vs && vs.Length > 0 && vs[0] is double v && (int)v is var lv && lv == v && 0 <= lv && lv <= 3 ? (HeatModusSettingStatus)lv : HeatModusSettingStatus.Unknown;

        public HeatModusSettingStatus ImmediateStatus => DataState.HasFlag(ControllerObjectDataState.Changing) ? _changingTo : Status;

        private HeatModusSettingStatus _changingTo;

        public async Task SetAsync(HeatModusSettingStatus status)
        {
            // Keeps the previous target so a failed send restores it exactly.
            var oldChangingTo = _changingTo;
            _changingTo = status;
            DataState |= ControllerObjectDataState.Changing;
            try
            {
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
        /// Passes the repository to Action rather than storing it here, so Action must be assigned
        /// before this object is registered.
        /// </summary>
        public override void SetObjectRepository(IObjects client) => Action.Client = client;
    }
}
