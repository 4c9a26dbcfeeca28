using System;
using System.Globalization;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// This converter allows to make a break point while debugging on the Convert and ConvertBack methods.
	/// </summary>
	public class DebuggingConverter : BaseConverterMarkupExtension
	{
		#region Attributes

		#endregion

		#region Properties

		/// <summary>
		/// The String parameters to put in the Converter when declaring it in XAML
		/// </summary>
		public string StringParameter { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Convert a value from a DependencyProperty linked into a GUI, to another type allowed by the GUI.
		/// </summary>
		/// <param name="value">Value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The class has no ValueConversion attribute and calls no check, so any source and
			// target type passes through.
			string debugMessage = string.Format("DebuggingConverter Convert() method entered with value {0} and targetType {1}", value, targetType.ToString());
			// Written on every update of the binding. It is the place to set a breakpoint and
			// inspect value and targetType.
			ConceptUtilsUtils.WriteDiagnostic(debugMessage);
			// Returns value unchanged, so inserting this converter into a binding never alters
			// what the target receives.
			return value;
		}

		/// <summary>
		/// Convert a value from the GUI into a DependencyProperty of the GUI.
		/// </summary>
		/// <param name="value">Value produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns></returns>
		public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string debugMessage = string.Format("DebuggingConverter ConvertBack() method entered with value {0} and targetType {1}", value, targetType.ToString());
			ConceptUtilsUtils.WriteDiagnostic(debugMessage);
			// Also a pass-through, so a two-way binding behaves as if no converter were set.
			return value;
		}

		#endregion
	}
}
