using Veltelio;
using Veltelio.UnityWebService.Client;
using Xunit;

namespace JalreNor.Tests
{
    /// <summary>
    /// Rules of the controller objects that the links to the Site do not reach.
    /// </summary>
    public class ControllerObjectTests
    {
        [Theory]
        [InlineData(AlarmType.PatientSignalAlarmState, 88.0, true)]
        [InlineData(AlarmType.PatientSignalAlarmState, 7.0, false)]
        [InlineData(AlarmType.NormalAlarmState, 7.0, true)]
        [InlineData(AlarmType.NormalAlarmState, 88.0, false)]
        [InlineData(AlarmType.PatientSignalAlarmState, 88.5, false)]
        public void AlarmIsActiveByItsTypeAndState(AlarmType type, double state, bool isActive)
        {
            var alarm = new Alarm(type, AlarmTypeCodes.PatientSignalAlarm, 1) { Values = new object[] { state } };

            Assert.Equal(isActive, alarm.IsActive);
        }
    }
}
