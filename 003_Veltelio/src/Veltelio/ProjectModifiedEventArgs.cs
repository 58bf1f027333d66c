/*
 * Signals a project change together with its previous timestamp. The operation identifier defaults
 * to null when none is given.
 */
using System;

namespace Veltelio {
    public class ProjectModifiedEventArgs : BaseEventArgs {
        public DateTime PreviousTimestamp { get; protected set; }

        public ProjectModifiedEventArgs(DateTime previousTimestamp, string operationId = null) : base(operationId) {
            PreviousTimestamp = previousTimestamp;
        }
    }
}
