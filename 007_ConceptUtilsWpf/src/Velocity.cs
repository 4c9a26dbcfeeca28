using System;
using System.Collections.Generic;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// A velocity calculator
	/// </summary>
	public class Velocity
	{
		/// <summary>
		/// The last computed average value.
		/// </summary>
		private double _averageValue;

		/// <summary>
		/// The is initialized
		/// </summary>
		private bool _isInitialized;

		/// <summary>
		/// The values
		/// </summary>
		private readonly LimitedStack<KeyValuePair<DateTime, double>> _values;

		/// <summary>
		/// Initializes a new instance of the <see cref="Velocity"/> class.
		/// </summary>
		/// <param name="size">The size of the records to keep</param>
		public Velocity(int size = 10)
		{
			// The capacity is passed on to the stack. By default 10 samples are kept.
			_values = new LimitedStack<KeyValuePair<DateTime, double>>(size);
		}

		/// <summary>
		/// Clears the items and initialize the average velocity.
		/// </summary>
		public void Initialize()
		{
			_values.Clear();
			// The average is computed only on the first read after this call. Later reads return
			// the cached value until Initialize runs again.
			_isInitialized = true;
		}

		/// <summary>
		/// Adds a value to be calculated
		/// </summary>
		/// <param name="value">The value to be added</param>
		public void AddValue(double value)
		{
			_values.Push(new KeyValuePair<DateTime, double>(DateTime.Now, value));
		}

		/// <summary>
		/// Gets the velocity in pixels per millisecond.
		/// </summary>
		/// <returns>The velocity</returns>
		public double AverageValue
		{
			get
			{
				// Before Initialize, or with no samples, the previous result is returned, which is
				// 0 at first.
				if (_isInitialized && _values.Count > 0)
				{
					// Compute the average velocity.
					var averagingCount = 0.0;
					// Reading pops every sample, so the stack is empty afterwards.
					var item = _values.Pop();
					var currentMillisecond = item.Key.Ticks / (double)TimeSpan.TicksPerMillisecond;
					var currentValue = item.Value;
					var averageVelocity = 0.0;
					while (_values.Count > 0)
					{
						var kvp = _values.Pop();
						var elapsed = currentMillisecond - kvp.Key.Ticks / (double)TimeSpan.TicksPerMillisecond;
						if (elapsed > 0)
						{
							averageVelocity += (currentValue - kvp.Value) / elapsed;
							averagingCount++;
						}
					}

					// The sum is divided by the number of older samples taken at an earlier time
					// than the latest one.
					_averageValue = averagingCount > 0 ? averageVelocity / averagingCount : 0;
					_isInitialized = false;
				}
				return _averageValue;
			}
		}
	}
}
