/*
 * Event argument for a newly created alarm or alert, adding an IsPossiblyOld flag that is false
 * unless the caller passes true.
 */
namespace Veltelio
{
    public class HealthcareAlarmOrAlertCreatedEventArgs : HealthcareAlarmOrAlertEventArgs
    {
        public bool IsPossiblyOld;

        public HealthcareAlarmOrAlertCreatedEventArgs(HealthcareAlarmOrAlert alarmOrAlert, bool isPossiblyOld = false) : base(alarmOrAlert) => IsPossiblyOld = isPossiblyOld;
    }
}
