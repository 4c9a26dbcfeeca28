using System.Windows;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Helper class for specifing the animation parameters
    /// </summary>
    public class AnimationParameters
    {
        /// <summary>
        /// Dependency object to be animated
        /// </summary>
        public DependencyObject ObjectToAnimate { get; set; }


        /// <summary>
        /// Dependency property on the object to animate.
        /// </summary>
        public DependencyProperty PropertyToAnimate { get; set; }


    }
}
