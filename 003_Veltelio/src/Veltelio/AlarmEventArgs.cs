/*
 * Event data carrying the Alarm passed at construction; only subclasses may replace it.
 */
using System;

namespace Veltelio
{
	public class AlarmEventArgs : EventArgs
	{
		public AlarmEventArgs(Alarm alarm)
		{
			Alarm = alarm;
		}

		public Alarm Alarm { get; protected set; }
	}
}
