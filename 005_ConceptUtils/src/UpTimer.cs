using System;
using System.Threading;

namespace Concept.Utils
{
  /// <summary>
  /// A stop watch that counts up in milliseconds.
  /// </summary>
  public class UpTimer
  {
    private bool _started = false;
    private UInt32 _start = 0;
    private UInt32 _current = 0;

    #region Constructors

		/// <summary>
		/// Create the stopwatch without starting.
		/// </summary>
		public UpTimer()
    {
    }
    
		/// <summary>
		/// Create the stopwatch and specify whether or not to start the stopwatch.
		/// </summary>
		/// <param name="start">Whether or not the stopwatch should immediately start.</param>
		public UpTimer(bool start)
    {
      // Setting Started runs Start, which records the starting tick; false leaves the timer
      // stopped at zero.
      Started = start;
    }

    #endregion // Constructors

    /// <summary>
    /// Start the counter from the last time it was stopped
    /// </summary>
    public void Start()
    {
      // Calling Start again while running is ignored, so the base tick is not moved and counted
      // time is not lost.
      if ( !Started )
      {
        _start = Timer.Tick;
        _started = true;
      }
    }

    /// <summary>
    /// Halt the counter and remember the up count until the next time it starts.
    /// </summary>
    public void Stop()
    {
      if (_started)
      {
        // Time is read while _started is still true, so the running total is folded into _current
        // before the flag clears.
        _current = Time;
        _started = false;
      }
    }

    /// <summary>
    /// Set the 'up' timer to 0 milliseconds.
    /// </summary>
    public void Reset()
    {
      Time = 0;
    }

    /// <summary>
    /// Whether or not the up timer is started; this is equivalent to the Start and Stop methods.
    /// </summary>
    public bool Started
    {
      get
      {
        return _started;
      }
      set
      {
        if (value)
        {
          Start();
        }
        else
        {
          Stop();
        }
      }
    }

    /// <summary>
    /// Get the amount of time since the up timer was last started in milliseconds. Once the timer
    /// is stopped, this value will return the value of the 'current' time on that last tick. While
    /// thus timer counts up ('ticks') the time value will increase in a counting manner; if the 
    /// up timer is stopped, this value will not increase in a counting manner but will remain locked
    /// until the timer becomes unlocked.
    /// 
    /// Setting this value while the timer is stopped will set the starting time to which the
    /// property Time will build off of once the up timer is started. Setting this value while
    /// the timer is started restarts the count from the given value.
    /// </summary>
    public UInt32 Time
    {
      get
      {
        if (Started)
        {
          // The running total is the time since the last start plus what was stored at the last
          // stop: start 1000, tick 1500 and 200 stored give 700.
          return Timer.Tick - _start + _current;
        }
        else
        {
          return _current;
        }
      }
      set
      {
        if (Started)
        {
          // While running the base is moved to now, so counting restarts from the given value
          // instead of adding the time already run.
          _start = Timer.Tick;
        }

        // When stopped, only the stored total changes, and the next Start counts on from it.
        _current = value;
      }
    }
  }
}
