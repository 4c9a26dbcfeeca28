using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Value converter which allows to convert an Enum value to the array of all the values of its Enum type
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(Enum[]))]
    public class EnumToObjectDataProviderConverter : BaseConverterMarkupExtension
    {
        #region IValueConverter Members

        /// <summary>
        /// Gives the list of choices for an editor: for a value of some enum type, all values of
        /// that type; null gives null.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The type comes from the value itself, so a null value cannot yield a list.
            if (value != null) return Enum.GetValues(value.GetType());
            return null;
        }

        #endregion
    }
}
