/*
 * Templated control with no logic of its own; all of its look comes from the default style keyed
 * by its type.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public class NotificationArrow : Control
    {
        static NotificationArrow()
        { 
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata
            (typeof(NotificationArrow), new FrameworkPropertyMetadata(typeof(NotificationArrow)));
        }
    }
}
