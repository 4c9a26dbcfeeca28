/*
 * Carries a single exception, held in a settable Exception property, as event data.
 */
using System;

namespace Concept.Ocf
{
    public class OcfExceptionEventArgs
    {
        public OcfExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; set;  }
    }
}
