/*
 * Event argument carrying one integer Count set by its constructor.
 */
using System;

namespace Veltelio
{
    public class HealthcareAlarmsAndAlertsCountUpdatedEventArgs : EventArgs
    {
        public int Count;

        public HealthcareAlarmsAndAlertsCountUpdatedEventArgs(int count) => Count = count;
    }
}
