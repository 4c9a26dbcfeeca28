/*
 * Read-only variant of BoolEditor with two extra colour properties, ValueTrueColor and
 * ValueFalseColor, for its style to use for each state. The static constructor registers them,
 * points the default style key at this type and changes the inherited IsReadOnly default to true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    public class BoolDisplayer : BoolEditor
    {
        #region Construtor

        static BoolDisplayer()
        {
            // Both colour properties are registered with no metadata, so they have no default
            // value of their own and no change callback.
            ValueTrueColorProperty = DependencyProperty.Register("ValueTrueColor", typeof(Color), typeof(BoolDisplayer));
            ValueFalseColorProperty = DependencyProperty.Register("ValueFalseColor", typeof(Color), typeof(BoolDisplayer));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BoolDisplayer), new FrameworkPropertyMetadata(typeof(BoolDisplayer)));
            IsReadOnlyProperty.OverrideMetadata(typeof(BoolDisplayer), new UIPropertyMetadata(true));
        }

        #endregion

        #region Public Dependency Properties

        public static readonly DependencyProperty ValueTrueColorProperty;
        public static readonly DependencyProperty ValueFalseColorProperty;

        public Color ValueTrueColor
        {
            get { return (Color)GetValue(ValueTrueColorProperty); }
            set { SetValue(ValueTrueColorProperty, value); }
        }

        public Color ValueFalseColor
        {
            get { return (Color)GetValue(ValueFalseColorProperty); }
            set { SetValue(ValueFalseColorProperty, value); }
        }


        #endregion
    }
}
