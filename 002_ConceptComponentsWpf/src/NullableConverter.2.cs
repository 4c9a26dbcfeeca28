using System;

using System.Globalization;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>Binding converter than returns false if the argument value is <see langword="null"/> and true otherwise.</summary>
    public class NullableConverter : BaseConverterMarkupExtension
    {
        /// <summary>Gets or sets the value to return when the argument is <see langword="null"/>.</summary>
        public Boolean ValueWhenWhenNull {get;set;}
        /// <summary>Converts a value to a nullable boolean telling whether it is <see langword="null"/>.</summary>
        /// <returns><see cref="ValueWhenWhenNull"/> when the value is <see langword="null"/> and its inverse otherwise.</returns>
        /// <param name="value">
        /// The value produced by the binding source.
        /// </param>
        /// <param name="targetType">
        /// The type of the binding target property.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With ValueWhenWhenNull false, null gives false and any other value, an empty string
            // included, gives true. Setting it to true inverts both results.
            bool result = value==null?ValueWhenWhenNull:!ValueWhenWhenNull;
            return new Nullable<Boolean>(result);
        }
    }
}
