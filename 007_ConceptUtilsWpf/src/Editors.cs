/*
 * Defines an attached IsReadOnly flag, false by default, that any element can carry.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public sealed class Editors : Control
    {
        public static bool GetIsReadOnly(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsReadOnlyProperty);
        }

        public static void SetIsReadOnly(DependencyObject obj, bool value)
        {
            obj.SetValue(IsReadOnlyProperty, value);
        }

        /// <summary>
        /// The Inherits option makes a value set on a container flow down to its descendants in the
        /// element tree, unless a descendant sets its own value.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.RegisterAttached(
                "IsReadOnly",
                typeof(bool),
                typeof(Editors),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.Inherits));
    }
}
