/*
 * Double number editor. Its static constructor sets its own default style key and a 0.1 drag
 * increment, and it hands the base editor a DoubleValidationRule and a
 * DoubleToStringKeeperConverter for the input binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    public class DoubleEditor : GenericSimpleUnitNumberEditor<double>
    {
        #region Private fields

        private const double DefaultDragIncrement = 0.1D;

        #endregion

        #region Construtor

        static DoubleEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleEditor), new FrameworkPropertyMetadata(typeof(DoubleEditor)));
            DragIncrementProperty.OverrideMetadata(typeof(DoubleEditor), new UIPropertyMetadata(DefaultDragIncrement));
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Each read builds a new DoubleValidationRule; nothing is cached between reads.
        /// </summary>
        public override ValidationRule BaseValidationRule => new DoubleValidationRule();

        /// <summary>
        /// Keeps the typed text on the input binding, a new instance for each binding.
        /// </summary>
        protected override IValueConverter InputConverter => new DoubleToStringKeeperConverter();

        #endregion
    }
}
