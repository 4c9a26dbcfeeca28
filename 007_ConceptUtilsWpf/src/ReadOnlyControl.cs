/*
 * Base for controls with a nullable IsReadOnly dependency property. Null means neither value is
 * set, and DateEditor treats null as editable by testing IsReadOnly == true.
 */
using System.Windows;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Implements WPF Control, with a IsReadOnly Property.
    /// </summary>
    public abstract class ReadOnlyControl : ControlNotifyPropertyChanged
    {
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool?), typeof(ReadOnlyControl));
        public bool? IsReadOnly
        {
            get { return (bool?)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
    }
}
