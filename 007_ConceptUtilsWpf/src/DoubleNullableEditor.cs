using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// An numeric editor for double values.
	/// </summary>
	public class DoubleNullableEditor : GenericSimpleUnitNumberEditor<double?>
	{
		/// <summary>
		/// Defines the drag increment value by default.
		/// </summary>
		private const double DefaultDragIncrement = 0.1;

		/// <summary>
		/// Initializes the <see cref="DoubleNullableEditor" /> class.
		/// </summary>
		static DoubleNullableEditor()
		{
			// Set the default theme
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleNullableEditor), new FrameworkPropertyMetadata(typeof(DoubleNullableEditor)));

			// Set the default drag increment.
			DragIncrementProperty.OverrideMetadata(typeof(DoubleNullableEditor), new UIPropertyMetadata(DefaultDragIncrement));
		}

		/// <summary>
		/// Builds the base typed validation rule.
		/// </summary>
		/// <returns>
		/// The base typed validation rule.
		/// </returns>
		public override ValidationRule BaseValidationRule
		{
			// A new rule is created on each read. It accepts null, which lets the editor hold an
			// empty value, and it parses with the current culture.
			get { return new DoubleNullableValidationRule(); }
		}

		/// <summary>
		/// Keeps the typed text on the input binding, a new instance for each binding.
		/// </summary>
		protected override IValueConverter InputConverter
		{
			get { return new DoubleNullableToStringKeeperConverter(); }
		}
	}
}
