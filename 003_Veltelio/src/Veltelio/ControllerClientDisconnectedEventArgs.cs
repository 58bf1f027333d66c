/*
 * Describes why a controller client disconnected, with an optional exception, offline time,
 * failure reason and hostname. Values are fixed at construction, and only subclasses can change
 * them.
 */
using System;

namespace Veltelio
{
	public class ControllerClientDisconnectedEventArgs
	{
		/// <summary>
		/// Only the reason is required; the other arguments default to null.
		/// </summary>
		public ControllerClientDisconnectedEventArgs(ControllerClientDisconnectedReason reason, Exception exception = null, DateTime? controllerWentOfflineTime = default(DateTime?), string failedReason = null, string goToHostname=null)
		{
			Reason = reason;
			Exception = exception;
			ControllerWentOfflineTime = controllerWentOfflineTime;
			FailedReason = failedReason;
			GoToHostname = goToHostname;
		}

        public ControllerClientDisconnectedReason Reason { get; protected set; }
		public Exception Exception { get; protected set; }
		public DateTime? ControllerWentOfflineTime { get; protected set; }
		public string FailedReason { get; protected set; }
		public string GoToHostname { get; protected set; }
    }
}
