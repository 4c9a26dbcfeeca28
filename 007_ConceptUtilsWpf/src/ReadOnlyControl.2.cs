#region Using Directives

using System.Windows;

#endregion

namespace Concept.Utils.Wpf
{
    /// <summary>
    ///   Provide base class with ReadOnly property.
    /// </summary>
    public abstract class ReadOnlyControl : ControlNotifyPropertyChanged
    {
        /// <summary>
        ///   Identifies the IsReadOnly dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof (bool?), typeof (ReadOnlyControl));

        /// <summary>
        ///   Gets or sets a value indicating whether editing is permitted on this instance.
        ///   To be use alone prefer to listen for PropertyChanged and check for both Instance->IsReadOnly and CommonSettings->IsReadonly.
        /// </summary>
        /// <value> <c>true</c> if IsReadOnly; otherwise, <c>false</c> . </value>
        public bool? IsReadOnly
        {
            // Null means the instance sets no value. The read-only converters then fall back to
            // the common setting.
            get { return (bool?) GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
    }
}
