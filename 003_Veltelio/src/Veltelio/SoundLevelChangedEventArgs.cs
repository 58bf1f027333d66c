/*
 * Event argument carrying one IsLow flag set by its constructor.
 */
using System;

namespace Veltelio
{
	public class SoundLevelChangedEventArgs : EventArgs
	{
		public bool IsLow;

		public SoundLevelChangedEventArgs(bool isLow) => IsLow = isLow;
	}
}
