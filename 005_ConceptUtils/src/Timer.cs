using System.Runtime.InteropServices;

namespace Concept.Utils
{
  public class Timer
  {
    static int _lastBeginPeriod = 0;

    /// <summary>
    /// Each timeBeginPeriod must be matched by a timeEndPeriod with the same period; the
    /// TickResolution setter keeps that pairing.
    /// </summary>
    [DllImport("winmm.dll")]
    private static extern int timeBeginPeriod(int period);

    [DllImport("winmm.dll")]
    private static extern int timeEndPeriod(int period);

    //  Returns a time value in milliseconds after some base moment
    //  typically (but not always) when the computer was started.
    [DllImport("winmm.dll")]
    private static extern int timeGetTime();

    private Timer() { }

    public static uint Tick
    {
      get
      {
        // Wraps every 2^32 ms (about 49.7 days). Callers take differences with unsigned
        // subtraction so the wrap cancels out.
        return (uint)timeGetTime();
      }
    }

    public static int TickResolution
    {
      get
      {
        // Reports 1 when the resolution was never set, not the system's actual resolution.
        if (_lastBeginPeriod == 0) return 1;
        else return _lastBeginPeriod;
      }
      set
      {
        int period;
        // Values below 1 are raised to 1.
        if (value < 1)
          period = 1;
        else
          period = value;
        if (period != _lastBeginPeriod)
        {
          if (_lastBeginPeriod != 0) timeEndPeriod(_lastBeginPeriod);
          timeBeginPeriod(period);
          _lastBeginPeriod = period;
        }
      }
    }

    /// <summary>Pause for one timer tick. Precise pause depends on TickResolution.</summary>
    public static void WaitTick()
    {
      Wait(1);
    }

    /// <summary>Pause for a given number of milliseconds. Difference between durations less than TickResolution is not guaranteed.</summary>
    /// <param name="duration">Pause duration in ms</param>
    public static void Wait(int duration)
    {
      System.Threading.Thread.Sleep(duration);
    }
  }

  /// <summary>
  /// Counts milliseconds while started; _current carries the total across stops and restarts.
  /// </summary>
  public class UpTimer
  {
    private bool _started;
    uint _start;
    uint _current;

    public UpTimer()
    {
    }

    public UpTimer(bool start)
    {
      Started = start;
    }

    public void Start()
    {
      if (!Started)
      {
        _start = Timer.Tick;
        _started = true;
      }
    }

    public void Stop()
    {
      if (_started)
      {
        _current = Time;
        _started = false;
      }
    }

    public void Reset()
    {
      Time = 0;
    }

    public bool Started
    {
      get { return _started; }
      // Starting an already started timer, or stopping a stopped one, does nothing.
      set { if (value) Start(); else Stop(); }
    }

    public uint Time
    {
      get
      {
        // Stopped at 300, restarted at tick 1000 and read at tick 1250, the result is 250 + 300 =
        // 550.
        if (Started)
          return Timer.Tick - _start + _current;
        else
          return _current;
      }
      set
      {
        // While running, the interval restarts so the time keeps counting up from the new value.
        if (Started)
          _start = Timer.Tick;
        _current = value;
      }
    }
  }
}
