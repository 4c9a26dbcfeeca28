/*
 * Integer number editor. Its static constructor sets its own default style key and a drag
 * increment of 1, and it supplies an IntegerValidationRule and an IntegerToStringKeeperConverter
 * for the input binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    public class IntegerEditor : GenericSimpleUnitNumberEditor<int>
    {
        #region Private fields

        private const double DefaultDragIncrement = 1D;

        #endregion

        #region Construtor

        static IntegerEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerEditor), new FrameworkPropertyMetadata(typeof(IntegerEditor)));
            DragIncrementProperty.OverrideMetadata(typeof(IntegerEditor), new UIPropertyMetadata(DefaultDragIncrement));
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Builds a new IntegerValidationRule on every read, just as InputConverter below builds a
        /// new converter, so no instance is shared between bindings.
        /// </summary>
        public override ValidationRule BaseValidationRule
        {
            get
            {
                return new IntegerValidationRule();
            }
        }

        /// <summary>
        /// Keeps the typed text on the input binding, a new instance for each binding.
        /// </summary>
        protected override IValueConverter InputConverter
        {
            get { return new IntegerToStringKeeperConverter(); }
        }

        #endregion
    }
}
