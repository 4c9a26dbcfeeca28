using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Value converter which allows to convert an Enum Value to a detail text (defined by the Details attribute) 
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(string))]
    public class EnumValueToDetailsConverter : BaseConverterMarkupExtension
    {
        #region IValueConverter Members

        /// <summary>
        /// Returns the details attribute text of the enum member, or whatever the helper returns
        /// when there is none.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null input gives null instead of throwing.
            if (value == null || string.IsNullOrEmpty(value.ToString())) return null;
            return ConceptUtilsUtils.GetEnumDetailsAttributeText(value.GetType().GetField(value.ToString()));
        }

        #endregion
    }
}
