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
            Assert.InRange(up.Time, 100u, 5000u);
        }
    }
}
