/*
 * Checks UpTimer, whose Time grows in milliseconds while it runs and holds while it is stopped.
 * Also checks DownTimer, which reports Elapsed once its Time has passed or after Reset.
 */
using System.Threading;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    public class TimerTests
    {
        [Fact]
        public void UpTimerCountsAndDownTimerElapses()
        {
            var up = new UpTimer();
            up.Start();
            var down = new DownTimer { Time = 50 };
            Assert.False(down.Elapsed);
            Thread.Sleep(120);
            Assert.True(down.Elapsed);
            // A 100 ms lower bound after a 120 ms sleep leaves slack for timer resolution.
            Assert.InRange(up.Time, 100u, 5000u);
        }

        [Fact]
        public void StoppedUpTimerKeepsItsTimeAndResetDownTimerIsElapsed()
        {
            var up = new UpTimer(true);
            Thread.Sleep(60);
            up.Stop();
            var stopped = up.Time;
            Thread.Sleep(60);
            Assert.Equal(stopped, up.Time);
            up.Start();
            Thread.Sleep(60);
            // Time resumes from the stopped value instead of zero, so 60 ms more gives at least
            // stopped + 40.
            Assert.InRange(up.Time, stopped + 40, stopped + 5000);

            var down = new DownTimer(10000);
            Assert.False(down.Elapsed);
            // Reset makes even a 10 s timer count as elapsed at once.
            down.Reset();
            Assert.True(down.Elapsed);
        }
    }
}
