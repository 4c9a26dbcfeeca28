using System;
using System.Threading;

namespace Concept.Utils
{
  /// <summary>
  /// A stop watch that counts down in milliseconds.
  /// </summary>
  public class DownTimer
  {
    uint _start;
    uint _duration;

    #region Constructors

		/// <summary>
		/// Create a down timer with no initial time.
		/// </summary>
		public DownTimer()
    {
      Time = 0;
    }

		/// <summary>
		/// Create a down timer with the specified time in milliseconds.
		/// </summary>
		/// <param name="initialTime"></param>
		public DownTimer(UInt32 initialTime)
    {
      Time = initialTime;
    }

		/// <summary>
		/// Create a down timer with the specified time.
		/// </summary>
		/// <param name="initialTime">Negative time is treated as 0 for no initial time.</param>
		public DownTimer(Int32 initialTime)
		{
			// The int overload clamps negative values to zero, so a negative time gives an already
			// elapsed timer instead of a huge unsigned duration.
			if (initialTime >= 0)
			{
				Time = (UInt32)initialTime;
			}
			else
			{
				Time = 0;
			}
		}

		/// <summary>
		/// Create a down timer with the specified time
		/// </summary>
		/// <param name="initialTime"></param>
		public DownTimer(TimeSpan initialTime) : this((Int32)initialTime.TotalMilliseconds)
		{
		}

    #endregion // Constructors

    /// <summary>
		/// The number of milliseconds left before the down timer reaches 0 milliseconds. While
		/// thus timer counts down ("ticks"), the time to completion will decrease over time; if
		/// the timer is at 0 milliseconds, this property will return 0 and Elapsed will return
		/// true.
    /// </summary>
    public UInt32 Time
    {
      get
      {
        if (_duration > 0)
        {
          // Unsigned subtraction stays correct across a wrap of the tick counter: start 4294967290
          // and tick 6 give an elapsed time of 12.
          var elapsed = Timer.Tick - _start;

          if (elapsed < _duration)
          {
            return _duration - elapsed;
          }
          else
          {
            // Once expired the duration is cleared, so later reads return 0 without consulting the
            // clock and the timer stays elapsed.
            _duration = 0;

            return 0;
          }
        }
        else
        {
          return 0;
        }
      }
      set
      {
        // Setting zero stops the countdown; any positive value restarts it from the current tick.
        if (value > 0)
        {
          _start = Timer.Tick;
          _duration = value;
        }
        else
        {
          _duration = 0;
        }
      }
    }
    
    /// <summary>
    /// Set the 'down' timer to 0 milliseconds.
    /// </summary>
    public void Reset()
    {
      Time = 0;
    }

    /// <summary>
		/// Whether or not the down timer has passed into negative milliseconds. Effectively, this
		/// will return true only if the Time is 0.
    /// </summary>
    public bool Elapsed
    {
      get
      {
        return Time == 0;
      }
    }
  }
}
