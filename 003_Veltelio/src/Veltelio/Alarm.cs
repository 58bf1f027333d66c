using Veltelio.UnityWebService.Client;

using System.Collections.Generic;
using System.Threading.Tasks;

namespace Veltelio
{
    /// <summary>
    /// Object representing an Alarm instance as in SETS 'Alarm Objects'.
    /// </summary>
    public class Alarm : ControllerObject
    {
        private AlarmStateCodes _changingTo;

        /// <summary>
        /// Gets or sets Valid modes Dictionary
        /// </summary>
        public Dictionary<int, AlarmValidMode> AlarmValidModes { get; set; } = new Dictionary<int, AlarmValidMode>();

        /// <summary>
        /// Initializes a new instance of the <see cref="Alarm"/> class.
        /// </summary>
        /// <param name="type">The type of the alarm</param>
        /// <param name="healthcareAlarmTypeCode">The healthcare alarm type code of the alarm</param>
        /// <param name="id">The unique identifier</param>
        /// <param name="name">The Name of this object</param>
        /// <param name="friendlyName">A human-friendly name of the object</param>
        public Alarm(AlarmType type, AlarmTypeCodes healthcareAlarmTypeCode, long id, string name = null, string friendlyName = null) : base(id, name, friendlyName)
        {
            this.AlarmType = type;
            this.HealthcareAlarmTypeCode = healthcareAlarmTypeCode;
        }

        /// <summary>
        /// Gets or sets the Value reference of the Alarm enabled.
        /// </summary>
        public ControllerObject AlarmEnabled { get; set; }

        /// <summary>
        /// Gets or sets the Value reference of the Alarm condition count.
        /// </summary>
        public ControllerObject AlarmCondCnt { get; set; }

        /// <summary>
        /// Gets or sets the Variable type of the alarm
        /// </summary>
        public AlarmType AlarmType { get; set; }

        /// <summary>
        /// Gets or sets the Healthcare alarm type code of the alarm, set by the user in Studio
        /// </summary>
        public AlarmTypeCodes HealthcareAlarmTypeCode { get; set; }

        /// <summary>
        /// Gets the status of the alarm.
        /// </summary>
        /// <value>
        /// The status of the alarm, or if the status is unknown <c>null</c>.
        /// </value>
        public AlarmStateCodes? Status
        {
            get
            {
                // Only a whole number is accepted, so 2.0 maps to a state code while 2.5 or a
                // non-double value gives null.
                if (Values?.Length == 1 && Values[0] is double boxedValue
                    && (int)boxedValue == boxedValue)
                {
                    // Codes outside the listed states fall through to null, so an unknown
                    // controller code never surfaces as an undefined enum value.
                    switch ((AlarmStateCodes)(int)boxedValue)
                    {
                        case AlarmStateCodes.Inactive:
                        case AlarmStateCodes.Active:
                        case AlarmStateCodes.EmergencyCall:
                        case AlarmStateCodes.AlarmCall:
                        case AlarmStateCodes.Present:
                        case AlarmStateCodes.Assistance:
                            return (AlarmStateCodes)(int)boxedValue;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is active;otherwise, <c>false</c>.
        /// </value>
        public bool IsActive
        {
            get
            {
                // For patient-signal alarms every state above Active counts as active; a null
                // Status compares false here.
                if (this.AlarmType == AlarmType.PatientSignalAlarmState && this.Status > AlarmStateCodes.Active)
                {
                    return true;
                }

                // For normal alarms only the exact Active state counts; any other alarm type is
                // never active.
                return this.AlarmType == AlarmType.NormalAlarmState
                      && this.Status == AlarmStateCodes.Active;
            }
        }

        public bool IsEnabled
        {
            get
            {
                // Enabled only when the linked value is exactly the whole number 1; a missing
                // reference, 0, 2 or 1.5 all read as disabled.
                if (this.AlarmEnabled?.Values?.Length == 1 && this.AlarmEnabled?.Values[0] is double boxedValue
                   && (int)boxedValue == boxedValue)
                {
                    return (int)boxedValue == 1;
                }

                return false;
            }
        }

        public int ConditionCount
        {
            get
            {
                // A missing reference or a fractional value reads as zero conditions, so callers
                // cannot tell "none" from "unknown".
                if (this.AlarmCondCnt?.Values?.Length == 1 && this.AlarmCondCnt?.Values[0] is double boxedValue
                   && (int)boxedValue == boxedValue)
                {
                    return (int)boxedValue;
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the immediate status.
        /// </summary>
        /// <value>
        /// The immediate status.
        /// </value>
        public AlarmStateCodes? ImmediateStatus
        {
            // While a change is pending this shows the requested state instead of the last
            // confirmed one, so the view updates before the controller confirms.
            get => this.DataState.HasFlag(ControllerObjectDataState.Changing) ? this._changingTo : Status;
        }

        /// <summary>
        /// Gets of sets the alarm reset action
        /// </summary>
        public ControllerAction ResetAction { get; set; }

        /// <summary>
        /// Gets the countdown timer (if any)
        /// </summary>
        public AlarmCountdown Countdown { get; set; }

#pragma warning disable CS1591

        /// <summary>
        /// Only the reset action talks to the controller, so it is the only member that needs the
        /// client.
        /// </summary>
        public override void SetObjectRepository(IObjects client)
        {
            if (this.ResetAction != null)
            {
                this.ResetAction.Client = client;
            }
        }

        /// <summary>
        /// Changes the alarm to the reset state.
        /// </summary>
        /// <returns></returns>
        public async Task ResetAsync()
        {
            // Kept so a failed reset can restore the earlier pending target rather than leave
            // Inactive behind.
            var oldChangingTo = this._changingTo;

            // The flag is raised before the call so ImmediateStatus already shows Inactive while
            // the reset is in flight.
            this.DataState |= ControllerObjectDataState.Changing;
            this._changingTo = AlarmStateCodes.Inactive;
            try
            {
                // On success the Changing flag stays set; it is cleared elsewhere once the
                // controller reports the new state.
                await this.ResetAction.InvokeAsync().ConfigureAwait(false);
            }
            catch
            {
                // A failed request undoes the optimistic state before rethrowing, so the view
                // falls back to the confirmed status.
                this.DataState &= ~ControllerObjectDataState.Changing;
                this._changingTo = oldChangingTo;
                throw;
            }
        }
#pragma warning restore CS1591
    }
}
