/*
 * Base event data that holds an operation identifier shared by the modification events.
 */
using System;

namespace Veltelio {
    public class BaseEventArgs : EventArgs {
        public string OperationId { get; protected set; }

        public BaseEventArgs(string operationId) {
            OperationId = operationId;
        }
    }
}
