/*
 * Reports a rehashing failure by pairing the related project-change event data with an exception,
 * so a handler receives both together.
 */
using System;
using Veltelio.UnityWebService.Client;

namespace Veltelio {
    public class RehashingFailedEventArgs : EventArgs {

        public ProjectModifiedEventArgs ProjectModifiedEventArgs { get; protected set; }

        public Exception Exception { get; protected set; }

        public RehashingFailedEventArgs(ProjectModifiedEventArgs e, Exception exception) {
            this.ProjectModifiedEventArgs = e;
            Exception = exception;
        }
    }
}
