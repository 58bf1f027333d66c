/*
 * Base event argument holding one HealthcareAlarmOrAlert, stored as a copy because it is a struct.
 */
using System;

namespace Veltelio
{
    public class HealthcareAlarmOrAlertEventArgs : EventArgs
    {
        public HealthcareAlarmOrAlert AlarmOrAlert;

        public HealthcareAlarmOrAlertEventArgs(HealthcareAlarmOrAlert alarmOrAlert) => AlarmOrAlert = alarmOrAlert;
    }
}
