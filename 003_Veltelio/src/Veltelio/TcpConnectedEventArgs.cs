/*
 * Event argument carrying one IsConnected flag set by its constructor.
 */
using System;

namespace Veltelio
{
	public class TcpConnectedEventArgs : EventArgs
	{
		public bool IsConnected;

		public TcpConnectedEventArgs(bool isConnected) => IsConnected = isConnected;
	}
}
