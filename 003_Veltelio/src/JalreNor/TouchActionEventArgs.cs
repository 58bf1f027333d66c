using System;

namespace JalreNor
{
    /// <summary>
    /// The arguments of TouchActionEventHandler. No view raises that event, so they carry no
    /// data.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
    }
}
