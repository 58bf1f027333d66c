/*
 * An exception that carries a message together with the ControllerMessage it concerns, kept for
 * handlers.
 */
using System;

namespace Veltelio
{
    public class SmuxException : Exception
    {
        public SmuxException(string message, ControllerMessage controllerMessage)
            : base(message)
        {
            ControllerMessage = controllerMessage;
        }

        public ControllerMessage ControllerMessage { get; protected set; }
    }
}
