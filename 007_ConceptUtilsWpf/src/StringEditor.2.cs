/*
 * Text editor for plain strings built on GenericTextValidatedEditor<string>. It selects its own
 * default style and sets a 120 px minimum width for the value column. Once the template is
 * applied, it selects the input text whenever the inner text box gains focus without the left
 * mouse button held, as with Tab.
 */
using System.Windows;

namespace Concept.Utils.Wpf
{
    public class StringEditor : GenericTextValidatedEditor<string>
    {
        private const double DefaultColumnValueMinWidth = 120.0;

        static StringEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (StringEditor), new FrameworkPropertyMetadata(typeof (StringEditor)));
            ColumnValueMinWidthProperty.OverrideMetadata(typeof (StringEditor), new FrameworkPropertyMetadata(DefaultColumnValueMinWidth));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (InputTextBox != null)
            {
                InputTextBox.GotFocus += (sender, e) =>
                                        {
                                            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Released)
                                                SelectText();
                                        };
            }
        }
    }
}
