using System;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Shown in place of a view that could not be built: it displays the exception raised.
    /// </summary>
    public class ConceptElementErrorEditor : Control
    {
        public static readonly DependencyProperty ExceptionProperty = DependencyProperty.Register("Exception", typeof(Exception), typeof(ConceptElementErrorEditor), new UIPropertyMetadata(null));

        public Exception Exception
        {
            get { return (Exception)GetValue(ExceptionProperty); }
            set { SetValue(ExceptionProperty, value); }
        }

        static ConceptElementErrorEditor()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptElementErrorEditor), new FrameworkPropertyMetadata(typeof(ConceptElementErrorEditor)));
        }
    }
}
