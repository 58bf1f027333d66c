/*
 * Describes a zone change by zone id, a numeric change type and a timestamp. The operation
 * identifier comes from BaseEventArgs and defaults to null.
 */
using System;

namespace Veltelio {
    public class ZoneModifiedEventArgs : BaseEventArgs {
        public Guid ZoneId {
            get;
            protected set;
        }
        /// <summary>
        /// Kept as a raw int; no mapping of its values appears here.
        /// </summary>
        public int ZoneChangeType {
            get;
            protected set;
        }
        public DateTime TimeStamp {
            get;
            protected set;
        }
        public ZoneModifiedEventArgs(Guid zoneId, int zoneChangeType, DateTime timeStamp, string operationId = null) : base (operationId) {
            ZoneId = zoneId;
            ZoneChangeType = zoneChangeType;
            TimeStamp = timeStamp;
        }
    }
}
