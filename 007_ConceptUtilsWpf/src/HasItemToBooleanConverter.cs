using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Returns true when the enumeration contains at least one item.
	/// </summary>
	[ValueConversion(typeof(IEnumerable), typeof(bool))]
	public class HasItemToBooleanConverter : BaseConverterMarkupExtension
	{
		#region Methods

		/// <summary>
		/// Converts an enumeration in a Boolean variable telling if it contains items.
		/// </summary>
		/// <param name="value">The value to convert.</param>
		/// <param name="targetType">The targetType of the convertor.</param>
		/// <param name="parameter">Useless in this converter.</param>
		/// <param name="culture">The culture info for converting the value.</param>
		/// <returns></returns>
		public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// No type check is done here. Any sequence counts, value-type and non-generic ones
			// included; anything else gives false.
			IEnumerable items = value as IEnumerable;
			// MoveNext stops at the first item, so the sequence is never fully enumerated.
			return items != null && items.GetEnumerator().MoveNext();
		}

		#endregion
	}
}
