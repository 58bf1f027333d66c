/*
 * Event arguments that carry an operation ID; only derived classes can change it.
 */
using System;

namespace Veltelio
{
	
	public class BaseEventArgs : EventArgs
	{
		public string OperationId { get; protected set; }

		public BaseEventArgs(string operationId)
		{
			OperationId = operationId;
		}
	}
}
