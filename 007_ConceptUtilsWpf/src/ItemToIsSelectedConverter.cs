/*
 * Multi-binding converter that reports whether a bound item is the selected item of a
 * NavigationControl. Exactly two values are required, with the NavigationControl in either
 * position.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
	[ValueConversion(typeof(object[]), typeof(bool))]
	public class ItemToIsSelectedConverter : BaseMultiConverterMarkupExtension
	{
		#region 

		public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			CheckTargetType(targetType);

			if (values.Count() != 2) throw new NotSupportedException("The ValueConverter ItemToIsSelectedConverter has to have 2 values");
			// A binding whose source is not reached (yet), e.g. a tree item out of its tree, gives
			// UnsetValue: not selected.
			if (values.Contains(DependencyProperty.UnsetValue)) return false;

			NavigationControl navigationControl = null;
			object containedValue = null;

			if (values[0] is NavigationControl)
			{
				navigationControl = (NavigationControl)values[0];
				containedValue = values[1];
			}
			// If both values are NavigationControls, this second check wins, and values[0] is
			// compared as the item.
			if (values[1] is NavigationControl)
			{
				containedValue = values[0];
				navigationControl = (NavigationControl)values[1];
			}

			if (navigationControl == null) throw new NotSupportedException("The ValueConverter ItemToIsSelectedConverter has to have one value of type NavigationControl");

			// == on object is reference equality, so a boxed value type never matches, even when
			// the values are equal.
			return containedValue == navigationControl.SelectedItem;
		}
		#endregion
	}
}
