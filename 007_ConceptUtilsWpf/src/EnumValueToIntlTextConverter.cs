using System;
using System.Globalization;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Value converter which allows to convert an Enum Value to a intl text (defined by the IntlText attribute) 
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(string))]
    public class EnumValueToIntlTextConverter : BaseConverterMarkupExtension
    {
        public const string TextInvalid = "Invalid";

        #region IValueConverter Members

        /// <summary>
        /// A value whose name has no text attribute is shown as "Invalid - Name", keeping it
        /// visible rather than blank.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null gives null so the target shows nothing.
            if (value == null || string.IsNullOrEmpty(value.ToString())) return null;
            // Looks up the field by the value's ToString name, which only matches a field for a
            // single named member.
            string intlText = ConceptUtilsUtils.GetEnumNameAttributeText(value.GetType().GetField(value.ToString()));
            if (intlText != null) return intlText;
            return string.Format("{0} - {1}", TextInvalid, value.ToString());
        }

        #endregion
    }
}
