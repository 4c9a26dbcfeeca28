/*
 * Sets up the bool version of GenericValueEditor. Its static constructor points the default style
 * key at BoolEditor and overrides two inherited defaults: the value is left aligned, and the value
 * column has a minimum width of 40.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public class BoolEditor : GenericValueEditor<bool>
    {
        #region Private fields

        private const HorizontalAlignment DefaultValueAlignment = HorizontalAlignment.Left;
        private const double DefaultColumnValueMinWidth = 40.0;

        #endregion

        #region Construtor

        static BoolEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BoolEditor), new FrameworkPropertyMetadata(typeof(BoolEditor)));
            ValueAlignmentProperty.OverrideMetadata(typeof(BoolEditor), new UIPropertyMetadata(DefaultValueAlignment));
            ColumnValueMinWidthProperty.OverrideMetadata(typeof(BoolEditor), new FrameworkPropertyMetadata(DefaultColumnValueMinWidth));
        }

        #endregion
    }
}
