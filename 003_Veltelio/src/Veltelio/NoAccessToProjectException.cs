/*
 * A plain Exception subtype that adds only constructors, with or without a message passed to the
 * base.
 */
using System;

namespace Veltelio
{
    public class NoAccessToProjectException : Exception
    {
        public NoAccessToProjectException()
        {
        }

        public NoAccessToProjectException(string message)
            : base(message)
        {
        }
    }
}
