/*
 * Data for a reconnect attempt: the triggering exception, the attempt count and the disconnect
 * details.
 */
using System;

namespace Veltelio
{
	public class ControllerClientReconnectingEventArgs : EventArgs
	{
		public ControllerClientReconnectingEventArgs(Exception exception, int attempts, bool shouldReconnect, 
			ControllerClientDisconnectedEventArgs disconnectedEventArgs)
		{
			Exception = exception;
			Attempts = attempts;
			ShouldReconnect = shouldReconnect;
			DisconnectedEventArgs = disconnectedEventArgs;
		}

        public Exception Exception { get; internal set; }
		public int Attempts { get; internal set; }
		/// <summary>
		/// ShouldReconnect and RetryIn are publicly settable. RetryIn starts as TimeSpan.Zero
		/// because the constructor leaves it unset.
		/// </summary>
		public bool ShouldReconnect { get; set; }
		public TimeSpan RetryIn { get; set; }
        public ControllerClientDisconnectedEventArgs DisconnectedEventArgs { get; protected set; }

    }
}
