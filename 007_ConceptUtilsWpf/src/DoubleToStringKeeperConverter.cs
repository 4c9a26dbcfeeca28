/*
 * Reports whether the displayed text still stands for the value: the text must parse as a double
 * and equal the value exactly.
 */
namespace Concept.Utils.Wpf
{
    public class DoubleToStringKeeperConverter : NumberToStringKeeperConverter
    {
        #region Protected methods

        protected override bool CheckDisplayedValueValidity(object value, string stringValue)
        {
            if (double.TryParse(stringValue, out double doubleValue)) return doubleValue == (double)value;
            return false;
        }

        #endregion
    }
}
