/*
 * Treats the displayed text as matching the value only when it parses as an int equal to that
 * value, so "007" still matches 7.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    public class IntegerToStringKeeperConverter : NumberToStringKeeperConverter
    {
        #region Protected methods

        protected override bool CheckDisplayedValueValidity(object value, string stringValue)
        {
            if (int.TryParse(stringValue, out int intValue)) return intValue == (int)value;
            return false;
        }

        #endregion
    }
}
