/*
 * Edits an enum value through GenericValueEditor<object>. The overridden Value metadata adds a
 * change callback that throws NotSupportedException for any non-null value that is not an Enum;
 * null is accepted.
 */
using System;
using System.Windows;

namespace Concept.Utils.Wpf
{
    public class EnumEditor : GenericValueEditor<object>
    {
        static EnumEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EnumEditor), new FrameworkPropertyMetadata(typeof(EnumEditor)));
            ValueProperty.OverrideMetadata(typeof(EnumEditor), new FrameworkPropertyMetadata((s, e) => ((EnumEditor)s).OnValueChanged(e)));
        }

        private void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && !(e.NewValue is Enum)) throw new NotSupportedException("The EnumEditor only supports an Enum as Value property.");
        }
    }
}
