/*
 * Estimates a rate of change from timestamped samples, held in a LimitedStack whose capacity is
 * set at construction (10 by default). Initialize clears the samples and arms the next reading.
 * The first read of AverageValue after that computes and caches the result; later reads return the
 * cache until Initialize is called again.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace Concept.Utils.Wpf
{
    public class Velocity
    {
        #region Private Fields

        private double _averageValue;
        private bool _isInitialized;
        private readonly LimitedStack<KeyValuePair<DateTime, double>> _values;

        #endregion

        /// <summary>
        /// size caps how many samples the stack holds.
        /// </summary>
        public Velocity(int size = 10)
        {
            _values = new LimitedStack<KeyValuePair<DateTime, double>>(size);
        }

        public void Initialize()
        {
            _values.Clear();
            _isInitialized = true;
        }

        public void AddValue(double value)
        {
            // Samples added before Initialize are discarded when it clears the stack.
            _values.Push(new KeyValuePair<DateTime, double>(DateTime.Now, value));
        }

        public double AverageValue
        {
            get
            {
                if (_isInitialized && _values.Count > 0)
                {
                    // The divisor starts at the number of samples other than the reference one.
                    int count = _values.Count - 1;
                    // Reading the average drains the stack. Times are full timestamps in
                    // milliseconds.
                    KeyValuePair<DateTime, double> pop = _values.Pop();

                    // Worked example: reference 30 at 200 ms, then 10 at 100 ms and 0 at 0 ms.
                    // That gives 20/100 = 0.2 and 30/200 = 0.15, and the result is 0.35/2 = 0.175
                    // units per ms.
                    double time = pop.Key.Ticks / (double)TimeSpan.TicksPerMillisecond;
                    double value = pop.Value;

                    double velocity = 0;

                    while (_values.Count > 0)
                    {
                        KeyValuePair<DateTime, double> otherValue = _values.Pop();
                        double elapsed = time - otherValue.Key.Ticks / (double)TimeSpan.TicksPerMillisecond;
                        // A sample with the same timestamp as the reference would divide by zero,
                        // so it is skipped and left out of the divisor. If every sample is
                        // skipped, the result is 0.
                        if (elapsed == 0)
                        {
                            count--;
                            continue;
                        }
                        velocity += (value - otherValue.Value) / elapsed;
                    }

                    // Averaged over the older samples taken before the newest one.
                    _averageValue = count > 0 ? velocity / count : 0;

                    // Disarms recomputation, so the value stays cached until the next Initialize.
                    _isInitialized = false;
                }

                return _averageValue;
            }
        }
    }
}
