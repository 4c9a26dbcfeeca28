/*
 * Runs kinetic scrolling for a TouchScrollViewerZone. Start takes a speed in units per
 * millisecond, and a 10 ms dispatcher timer moves the zone by speed × elapsed time on each axis.
 * After each step every component is slowed by Deceleration × elapsed. The timer stops when both
 * axis moves throw or the speed's length is zero or infinite.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    internal class ScrollViewerAnimation : DependencyObject
    {
        private const int TimerMilliseconds = 10;
        private const Double DefaultDeceleration = 0.001;

        private readonly TouchScrollViewerZone _touchScrollViewerZone;
        private readonly DispatcherTimer _timer;
        private Vector _speed;
        private DateTime _currentTime;


        public ScrollViewerAnimation(TouchScrollViewerZone touchScrollViewerZone)
        {
            Deceleration = DefaultDeceleration;
            _touchScrollViewerZone = touchScrollViewerZone;
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromMilliseconds(TimerMilliseconds);
            _timer.Tick += OnTimerTick;
        }

        public double Deceleration { get; set; }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Start(Vector speed)
        {
            _currentTime = DateTime.Now;

            _speed = speed;
            _timer.Start();
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            var newTime = DateTime.Now;
            // Elapsed time is measured on each tick rather than assumed to be 10 ms, because ticks
            // can arrive late.
            int elapsed = (int)newTime.Subtract(_currentTime).TotalMilliseconds;
            _currentTime = newTime;

            double moveX = _speed.X * elapsed;
            double moveY = _speed.Y * elapsed;

            bool isXError = false;
            bool isYError = false;

            try
            {
                _touchScrollViewerZone.ScrollViewerMoveHorizontal(moveX);
            }
            catch (Exception)
            {
                isXError = true;
            }
            try
            {
                _touchScrollViewerZone.ScrollViewerMoveVertical(moveY);
            }
            catch (Exception)
            {
                isYError = true;
            }
            // A failure on one axis does not stop the scroll; it stops only when both axes fail.
            if (isXError & isYError)
            {
                Stop();
            }
            _speed = DecelerateSpeed(_speed, Deceleration, elapsed);

            if (_speed.Length == 0 || _speed.Length == Double.NaN || Double.IsInfinity(_speed.Length))
            {
                Stop();
            }
        }

        private Vector DecelerateSpeed(Vector speed, double deceleration, int elapsedTime)
        {
            return new Vector(DecelerateSpeed(speed.X, deceleration, elapsedTime), DecelerateSpeed(speed.Y, deceleration, elapsedTime));
        }

        /// <summary>
        /// A positive component shrinks and a negative one grows by deceleration × elapsed, and a
        /// result that crosses zero becomes 0. Example with deceleration 0.001 over 10 ms: 0.5
        /// becomes 0.49, and 0.005 becomes 0 rather than -0.005.
        /// </summary>
        private double DecelerateSpeed(double speed, double deceleration, int elapsedTime)
        {
            double newSpeed;
            if (speed < 0)
            {
                newSpeed = speed + deceleration * elapsedTime;
            }
            else
            {
                newSpeed = speed - deceleration * elapsedTime;
            }
            if ((speed > 0 && newSpeed < 0) || (speed < 0 && newSpeed > 0))
            {
                newSpeed = 0;
            }
            return newSpeed;
        }

    }
}
