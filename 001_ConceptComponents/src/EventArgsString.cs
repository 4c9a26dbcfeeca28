/*
 * Wraps one string as event data; only the constructor sets it, and null is accepted.
 */
using System;

namespace Concept.Components
{
    public class EventArgsString : EventArgs
    {
        public string Message { get; private set; }
        public EventArgsString(string message)
        {
            Message = message;
        }
    }
}
