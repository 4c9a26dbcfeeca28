/*
 * Abstract base for transitions that hide one element and show another; it only holds the
 * Duration, half a second unless changed, that subclasses read in Begin.
 */
using System;
using System.Windows;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Base class for view transition animations.
    /// </summary>
    public abstract class BaseTransitionV2
    {
        #region Constructor

        protected BaseTransitionV2()
        {
            Duration = TimeSpan.FromSeconds(.5);
        }
        #endregion

        #region Properties

        public TimeSpan Duration { get; set; }

        #endregion

        public abstract void Begin(FrameworkElement elementToHide, FrameworkElement elementToShow);
    }
}
