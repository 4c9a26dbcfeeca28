/*
 * A templated control whose look comes from a default style keyed on NotificationArrow's own type.
 */
using System.Windows.Controls;
using System.Windows;

namespace Concept.Utils.Wpf
{
    public class NotificationArrow : Control
    {
        static NotificationArrow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NotificationArrow), new FrameworkPropertyMetadata(typeof(NotificationArrow)));
        }
    }
}
