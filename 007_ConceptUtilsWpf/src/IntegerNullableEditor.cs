using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// An numeric editor for integer values.
	/// </summary>
	public class IntegerNullableEditor : GenericSimpleUnitNumberEditor<int?>
	{
		/// <summary>
		/// Defines the drag increment value by default.
		/// </summary>
		private const double DefaultDragIncrement = 1;

		/// <summary>
		/// Initializes the <see cref="IntegerNullableEditor" /> class.
		/// </summary>
		static IntegerNullableEditor()
		{
			// Set the default theme
			DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerNullableEditor), new FrameworkPropertyMetadata(typeof(IntegerNullableEditor)));

			// Set the default drag increment.
			DragIncrementProperty.OverrideMetadata(typeof(IntegerNullableEditor), new UIPropertyMetadata(DefaultDragIncrement));
		}

		/// <summary>
		/// Builds the base typed validation rule.
		/// </summary>
		/// <returns>
		/// The base typed validation rule.
		/// </returns>
		public override ValidationRule BaseValidationRule
		{
			// A new rule is created on each read. It accepts null, so the editor can hold an empty
			// value, and it parses with the invariant culture.
			get { return new IntegerNullableValidationRule(); }
		}

		/// <summary>
		/// Keeps the typed text on the input binding, a new instance for each binding.
		/// </summary>
		protected override IValueConverter InputConverter
		{
			get { return new IntegerNullableToStringKeeperConverter(); }
		}
	}
}
