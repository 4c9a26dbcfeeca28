#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Keeps the last size samples and averages the rate between the newest sample and each older
    /// one.
    /// </summary>
    public class Velocity
    {
        #region Private Fields

        private double _averageValue;
        private bool _isInitialized;
        private readonly LimitedStack<KeyValuePair<DateTime, double>> _values;

        #endregion

        public Velocity(int size = 10)
        {
            _values = new LimitedStack<KeyValuePair<DateTime, double>>(size);
        }

        /// <summary>
        /// Must be called before each gesture. AverageValue computes once per Initialize and
        /// afterwards returns the cached result.
        /// </summary>
        public void Initialize()
        {
            _values.Clear();
            _isInitialized = true;
        }

        public void AddValue(double value)
        {
            _values.Push(new KeyValuePair<DateTime, double>(DateTime.Now, value));
        }

        public double AverageValue
        {
            get
            {
                if (_isInitialized && _values.Count > 0)
                {
                    int count = _values.Count;
                    // Reading the average drains the stack. Times come only from the Millisecond
                    // component of each timestamp.
                    KeyValuePair<DateTime, double> pop = _values.Pop();

                    long time = pop.Key.Millisecond;
                    double value = pop.Value;

                    double velocity = value / time;

                    while (_values.Count > 0)
                    {
                        KeyValuePair<DateTime, double> otherValue = _values.Pop();
                        velocity += (value - otherValue.Value) / (time - otherValue.Key.Millisecond);
                    }

                    // The count includes the newest sample.
                    _averageValue = velocity/count;

                    _isInitialized = false;
                }

                return _averageValue;
            }
        }
    }
}
