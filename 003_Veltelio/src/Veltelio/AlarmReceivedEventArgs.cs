/*
 * Carries one alarm notification: what kind of identifier the Guid is, the alarm type and its
 * state. All of these are set once in the constructor and are read-only to outside code.
 */
using System;
using Veltelio.UnityWebService.Client;

namespace Veltelio {
    public class AlarmReceivedEventArgs {
        public AlarmReceivedEventArgs(GuidType guidType, Guid guid, AlarmTypeCodes alarmCode, AlarmStateCodes status) {
            this.GuidType = guidType;
            Guid = guid;
            AlarmCode = alarmCode;
            Status = status;
        }

        public GuidType GuidType { get; protected set; }
        public Guid Guid { get; protected set; }
        public AlarmTypeCodes AlarmCode { get; protected set; }
        public AlarmStateCodes Status { get; protected set; }
    }
}
