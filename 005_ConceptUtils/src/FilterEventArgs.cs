using System;

namespace Concept.Utils
{
    /// <summary>
    /// Asks the handlers of a FilterEvent whether Item is accepted; a handler refuses it by
    /// setting Accept to false.
    /// </summary>
    public class FilterEventArgs<T> : EventArgs
    {
        public FilterEventArgs()
        {
            Accept = true;
        }

        public T Item { get; set; }

        public bool Accept { get; set; }
    }
}
