using System.Windows;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Base of the converters returning a WPF visibility. The visibility returned when the converted
	/// state is disabled is "Collapsed" by default.
	/// </summary>
	public abstract class BaseVisibilityConverter : BaseConverterMarkupExtension
	{
		#region Constructors

		/// <summary>
		/// Constructor of the class.
		/// </summary>
		public BaseVisibilityConverter()
		{
			// Collapsed also frees the element's layout space. Set Hidden in XAML to keep the
			// space while invisible.
			VisibilityWhenDisable = Visibility.Collapsed;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The visibility returned when the converted state is disabled.
		/// </summary>
		public Visibility VisibilityWhenDisable { get; set; }

		#endregion
	}
}
