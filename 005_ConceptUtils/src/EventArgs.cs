using System;

namespace Concept.Utils
{
    /// <summary>
    /// Very simple generic EventArgs implementation, 
    /// used to avoid creating a new class (xxxEventArgs) for each type of event.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and read-only afterwards, so handlers all see the same
        /// value.
        /// </summary>
        private T _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="EventArgs{T}"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public EventArgs(T value)
        {
            _value = value;
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public T Value
        {
            get { return _value; }
        }
    }
}
