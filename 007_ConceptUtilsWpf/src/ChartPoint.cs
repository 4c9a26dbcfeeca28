namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Represents a pair <see cref="Key"/> - <see cref="Value"/>.
    /// </summary>
    public class ChartPoint : KeyValueProvider
    {
        #region Fields (private)

        private object _key;
        private object _value;
        #endregion // Fields (private)

        #region Concstructor
        /// <summary>
        /// Constructs the instance with the given key and value
        /// </summary>
        /// <param name="key">X part of chart serie</param>
        /// <param name="value">Y part of chart serie</param>
        public ChartPoint(int key, int value)
        {
            // Both ints are stored boxed as object.
            _key = key;
            _value = value;
        }
        #endregion // Concstructor

        #region Behavior (public)

        #region KeyValueProvider impl.
        /// <summary>
        /// Implements <see cref="KeyValueProvider.Key"/>
        /// </summary>
        public override object Key
        {
            get
            {
                // Key is handed out as a string while Value stays a boxed int, so callers
                // comparing keys see text, for example "3" rather than 3.
                return _key.ToString();
            }
        }

        /// <summary>
        /// Implements <see cref="KeyValueProvider.Value"/>
        /// Y part of chart serie
        /// </summary>
        public override object Value
        {
            get
            {
                return _value;
            }
        }
        #endregion // KeyValueProvider impl.
        #endregion // Behavior (public)
    }
}
