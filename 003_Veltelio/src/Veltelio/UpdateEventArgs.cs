/*
 * Empty arguments raised with ControllerObject.Update; handlers read the changed state from the
 * sender.
 */
using System;

namespace Veltelio
{
    public class UpdateEventArgs : EventArgs
    {
    }
}
