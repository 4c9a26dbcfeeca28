/*
 * A TypeConverter, so code that converts through TypeDescriptor can read an IntlText from a string
 * and write one back as text.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Concept.Utils
{
    /// <summary>
    /// Converts between string and IntlText: a string becomes an untranslated text, a text its
    /// current translation.
    /// </summary>
    public class IntlTextConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Other source types fall back to the base converter.
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            // Non-string values, null included, go to the base converter, which throws
            // NotSupportedException for them.
            return text != null ? new IntlText(text) : base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Other value and destination pairs are left to the base converter.
            if (destinationType == typeof(string) && value is IntlText)
                return value.ToString();
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
