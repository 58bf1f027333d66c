/*
 * Exception for controller-client failures, with a subtype for traffic-server clients; both carry
 * only a message.
 */
using System;

namespace Veltelio
{
	public class ControllerClientException : Exception
	{
		public ControllerClientException(string message) : base(message)
		{
		}
	}

	public class TrafficServerClientException : ControllerClientException
	{
		public TrafficServerClientException(string message) : base(message)
		{
		}
	}
}
