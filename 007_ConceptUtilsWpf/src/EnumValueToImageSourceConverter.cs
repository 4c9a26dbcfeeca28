using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Value converter which allows to convert an Enum Value to an image (defined by the ImageResource attribute) 
    /// </summary>
    [ValueConversion(typeof(Enum), typeof(ImageSource))]
    public class EnumValueToImageSourceConverter : BaseConverterMarkupExtension
    {
        #region IValueConverter Members

        /// <summary>
        /// Returns the image attached to the enum member; unlike the text converters, it also
        /// checks the value and target type first.
        /// </summary>
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || string.IsNullOrEmpty(value.ToString())) return null;
            // Runs after the null check, so a null value never reaches the type check.
            CheckConvertValueAndTargetType(value, targetType);
            return ConceptUtilsWpfUtils.GetEnumAttributeImage(value.GetType().GetField(value.ToString()));
        }

        #endregion
    }
}
