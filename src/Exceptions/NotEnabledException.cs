/*
 * Thrown by the terminal API services when they are called while disabled or unconfigured.
 */
using System;

namespace AlohaSatelliteListener.Exceptions
{
    class NotEnabledException : Exception
    {
        public NotEnabledException()
            : base()
        { }
    }
}
