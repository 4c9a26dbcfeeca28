using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Animation data.
    /// </summary>
    public class AnimationParameters
    {
        /// <summary>
        /// Sets an object to animate. Recommanded: use a ViewModel.
        /// </summary>
        public DependencyObject ObjectToAnimate { get; set; }

        /// <summary>
        /// Sets a DependencyProperty to animate. The DependencyObject must
        /// be DependencyPropertyAnimatable.
        /// </summary>
        public DependencyProperty PropertyToAnimate { get; set; }
    }
}
