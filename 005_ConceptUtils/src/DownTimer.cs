/*
 * A countdown in milliseconds based on Timer.Tick: setting Time starts it, reading Time gives what
 * remains, and Elapsed is true once that reaches 0.
 */
using System;

namespace Concept.Utils
{
  public class DownTimer
  {
    private uint _start;
    private uint _duration;

    public DownTimer()
    {
      this.Time = 0;
    }

    public DownTimer(uint initialTime)
    {
      this.Time = initialTime;
    }

    public DownTimer(int initialTime)
    {
      // A negative time is treated as 0, which leaves the timer elapsed.
      if (initialTime >= 0)
        this.Time = (uint)initialTime;
      else
        this.Time = 0;
    }

    public DownTimer(TimeSpan initialTime)
      : this((int)initialTime.TotalMilliseconds)
    {
    }

    public uint Time
    {
      get
      {
        if (_duration > 0)
        {
          // Unsigned subtraction stays correct across a Tick wraparound: with _start 4294967000
          // and Tick 200, diff is 496.
          uint diff = Timer.Tick - _start;
          if (diff < _duration)
            return _duration - diff;
          else
          {
            // Clearing the duration once it has expired keeps the timer at 0 even after Tick later
            // wraps around.
            _duration = 0;
            return 0;
          }
        }
        return 0;
      }
      set
      {
        if (value > 0)
        {
          _start = Timer.Tick;
          _duration = value;
        }
        else
          _duration = 0;
      }
    }

    public void Reset()
    {
      this.Time = 0;
    }

    public bool Elapsed
    {
      get { return this.Time == 0; }
    }
  }
}
