using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Concept.Utils
{
  /// <summary>
  /// A static helper class to access the system timer and wait.
  /// 
  /// In a multi-tasking environment, it is important to remember that when
  /// calling a method like Thread.Sleep, the system is relinquishing control
  /// to other waiting tasks which are no necessarily part of the same program.
  /// 
  /// By default, the standard resolution of timer interrupts of Windows is
  /// not particularly fine. This means that Thread.Sleep can be trivially
  /// turned into an even longer sleep statement.
  /// 
  /// To adjust the frequency of the hardware interrupts at base, use the
  /// Timer.TickResolution property, setting it to the lowest tick time needed;
  /// the faster the time, more calls to Thread.Sleep will actually wake-up
  /// after the correct amount of time.
  /// </summary>
  public class Timer
  {
    #region Imports

    /// <summary>
    /// timeBeginPeriod and timeEndPeriod calls must be paired with the same period value;
    /// _lastBeginPeriod tracks the one still in effect.
    /// </summary>
    [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
    private static extern int timeBeginPeriod(int period);

    [DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
    private static extern int timeEndPeriod(int period);

    [DllImport("winmm.dll", EntryPoint = "timeGetTime")]
    private static extern int timeGetTime();

    #endregion // Imports

    #region Constructors

    // the constructor is private, this is a static class
    private Timer()
    {
    }

    #endregion // Constructors

    /// <summary>
    /// Zero means this class has not requested a resolution, so there is no period to end yet.
    /// </summary>
    static private int _lastBeginPeriod = 0;

    /// <summary>
    /// Return the Windows operating system's current tick; this is
    /// the milliseconds since the first Windows tick (hardware
    /// interrupt).
    /// </summary>
    static public UInt32 Tick
    {
      get
      {
        // timeGetTime counts milliseconds in 32 bits and wraps about every 49.7 days; callers rely
        // on unsigned subtraction to handle the wrap.
        return (UInt32)timeGetTime();
      }
    }

    /// <summary>
    /// Set or retrieve the desired timer resolution in milliseconds.
    /// </summary>
    static public Int32 TickResolution
    {
      get
      {
        // Before any request this reports 1 ms, even though the system resolution may be coarser.
        if (_lastBeginPeriod == 0)
          return 1;
        else 
          return _lastBeginPeriod;
      }
      set
      {
        // timeBeginPeriod(..) must be in range of (1..any)
        int period;

        // timer must always be set to at least one
        if (value < 1)
          period = 1;
        else
          period = value;

        // Only change the timer when necessary
        if (period != _lastBeginPeriod)
        {
          // Windows, by design, changes the time-slice resolution with each call
          // to timeBeginPeriod(..); to keep the operating system stable we must
          // suspend the previous specialized time slice.
          if (_lastBeginPeriod != 0)
            timeEndPeriod(_lastBeginPeriod);

          // mark new time slice period
          timeBeginPeriod(period);

          _lastBeginPeriod = (int)period;
        }
      }
    }

    /// <summary>
    /// Pause the current thread for tick. Effectively a wrapper around Thread.Sleep.
    /// </summary>
    static public void WaitTick()
    {
      // One millisecond is requested, but the actual pause depends on the current TickResolution
      // and the scheduler.
      Wait(1);
    }

    /// <summary>
    /// Pause the current thread for a duration. Effectively a wrapper around Thread.Sleep.
    /// </summary>
    /// <param name="duration">Time in milliseconds to wait for</param>
    static public void Wait(Int32 duration)
    {
      // Thread.Sleep(0) yields the rest of the time slice, and Timeout.Infinite (-1) blocks
      // forever.
      Thread.Sleep(duration);
    }
  }
}
