using System.ComponentModel;
using System.Windows;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Editable control for number values with an additional suffix field
	/// </summary>
	public abstract class GenericSimpleUnitNumberEditor<T> : GenericNumberEditor<T>
	{
		#region Properties

		/// <summary>
		/// Suffix ('Unit') for the value
		/// </summary>
		[Category("Concept")]
		public string Unit
		{
			get
			{
				// The Unit property has no default metadata, so this is null until a unit is set.
				return (string)GetValue(UnitProperty);
			}
			set
			{
				SetValue(UnitProperty, value);
			}
		}

		#endregion Properties

		#region Dependency Properties

		/// <summary> Identifies the Unit dependency property </summary>
		public static readonly DependencyProperty UnitProperty =
			DependencyProperty.Register("Unit",
				typeof(string),
				typeof(GenericSimpleUnitNumberEditor<T>)
			);

		#endregion Dependency Properties
	}
}
