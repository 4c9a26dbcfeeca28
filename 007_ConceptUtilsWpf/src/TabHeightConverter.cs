/*
 * Divides a TabControl's actual height evenly among its items and subtracts one, for a
 * multi-binding whose first value is the TabControl.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Concept.Utils.Wpf
{
	public class TabHeightConverter : BaseMultiConverterMarkupExtension
	{
		public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			TabControl tabControl = values[0] as TabControl;
			if (tabControl == null)
				return 0;
			double sizePerTab = tabControl.ActualHeight / tabControl.Items.Count;
			// E.g. a height of 300 over 3 items gives 99; shares of 1 or less give 0.
			return sizePerTab <= 1 ? 0D : sizePerTab - 1;
		}

		public override object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
