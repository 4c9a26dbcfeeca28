/*
 * Value converters that XAML can use directly as markup extensions. Each converter returns itself
 * from ProvideValue, so an inline XAML use creates an instance that the binding then calls. Most
 * converters first check the value and target type against their ValueConversion attribute, then
 * map booleans, nulls, strings, types, numbers, time spans or file paths to Visibility, Boolean,
 * GridLength, Image, String or ImageSource values. LimitedTimeSpanToStringConverter keeps state
 * between calls: ConvertBack reuses the input mode stored by the last Convert call on the same
 * instance.
 */
namespace Concept.Utils.Wpf
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;
    using Concept.Utils.Wpf.Controls;

    #region Converter

    /// <summary>
    /// Base for single-value converters. Subclasses override only the directions they support; the
    /// other direction keeps the throwing default.
    /// </summary>
    public abstract class BaseConverterMarkupExtension : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Returning the instance means properties set in markup, such as VisibilityWhenDisable,
        /// are set on the converter the binding actually calls.
        /// </summary>
        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Validates a Convert call against the first ValueConversion attribute found on the
        /// concrete class, including inherited ones. A class without the attribute skips every
        /// check.
        /// </summary>
        public void CheckConvertValueAndTargetType(Object value, Type targetType)
        {
            // Vérification des attributs ValueConversion pour voir si on ne passe pas une mauvaise valeur
            Object[] attributes = GetType().GetCustomAttributes(typeof (ValueConversionAttribute), true);

            // Exactly one attribute is read; any others are ignored.
            if (attributes.Length != 0)
            {
                ValueConversionAttribute valueConversion = (ValueConversionAttribute) attributes[0];

                Type type = valueConversion.SourceType;
                // A null value passes whatever the declared source type is, so each converter must
                // handle null itself.
                if ((value != null) && !value.GetType().IsA(type))
                    throw new NotSupportedException("The converter \"" + GetType() + "\" only works with a value of type : " +
                                                    valueConversion.SourceType + " in its Convert() Method.");

                // The requested target type must pass the IsA test against the declared
                // TargetType. Converters that declare Object as TargetType rely on this check
                // being broad.
                if (!targetType.IsA(valueConversion.TargetType))
                    throw new NotSupportedException("The converter \"" + GetType() + "\" only works with a target of type : " +
                                                    targetType + " in its Convert() Method.");
            }
        }

        /// <summary>
        /// Mirror of the Convert check with the roles swapped: the incoming value is checked
        /// against the declared TargetType and the requested type against SourceType.
        /// </summary>
        public void CheckConvertBackValueAndTargetType(Object value, Type targetType)
        {
            // Vérification des attributs ValueConversion pour voir si on ne passe pas une mauvaise valeur
            Object[] attributes = GetType().GetCustomAttributes(typeof (ValueConversionAttribute), true);

            if (attributes.Length != 0)
            {
                ValueConversionAttribute valueConversion = (ValueConversionAttribute) attributes[0];

                Type type = valueConversion.SourceType;
                if ((value != null) && !value.GetType().IsA(valueConversion.TargetType))
                    throw new NotSupportedException("The converter \"" + GetType() + "\" only works with a value of type : " +
                                                    type + " in its ConvertBack() Method.");

                if (!targetType.IsA(type))
                    throw new NotSupportedException("The converter \"" + GetType() + "\" only works with a target of type : " + targetType +
                                                    " in its ConvertBack() Method.");
            }
        }

        #region IValueConverter Members

        /// <summary>
        /// Default that throws, so a converter used in a direction it does not implement fails
        /// loudly instead of returning a wrong value.
        /// </summary>
        public virtual Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("The converter \"" + GetType() + "\" doesn't implement the \"Convert()\" method!");
        }

        public virtual Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("The converter \"" + GetType() + "\" doesn't implement the \"ConvertBack()\" method!");
        }

        #endregion
    }

    /// <summary>
    /// Base for multi-binding converters. Only the target type can be validated here, because the
    /// values array has no single declared source type.
    /// </summary>
    public abstract class BaseMultiConverterMarkupExtension : MarkupExtension, IMultiValueConverter
    {
        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// Throws NotSupportedException when targetType fails the IsA test against the attribute's
        /// TargetType. Classes without the attribute pass unchecked.
        /// </summary>
        public void CheckTargetType(Type targetType)
        {
            // Vérification des attributs ValueConversion pour voir si on ne passe pas une mauvaise valeur
            Object[] attributes = GetType().GetCustomAttributes(typeof(ValueConversionAttribute), true);

            if (attributes.Length != 0)
            {
                ValueConversionAttribute valueConversion = (ValueConversionAttribute)attributes[0];

                if (!targetType.IsA(valueConversion.TargetType))
                    throw new NotSupportedException("The converter \"" + GetType() + "\" only works with a target of type : " +
                                                    targetType);
            }
        }

        #region IMultiValueConverter Members

        public virtual Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("The converter \"" + GetType() + "\" doesn't implement the \"Convert()\" method!");
        }

        public virtual Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("The converter \"" + GetType() + "\" doesn't implement the \"ConvertBack()\" method!");
        }

        #endregion
    }

    /// <summary>
    /// Pass-through converter: it returns the value unchanged in both directions and writes a
    /// diagnostic line with the value and target type.
    /// </summary>
    public class DebuggingConverter : BaseConverterMarkupExtension
    {
        public String StringParameter { get; set; }

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            ConceptUtilsUtils.WriteDiagnostic(String.Format("DebuggingConverter Convert() method entered with value {0} and targetType {1}",
                                                            value, targetType));
            return value;
        }

        public override Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            ConceptUtilsUtils.WriteDiagnostic(String.Format("DebuggingConverter ConvertBack() method entered with value {0} and targetType {1}",
                                                            value, targetType));
            return value;
        }
    }

    #region Base

    /// <summary>
    /// Shared setting for the converters that hide an element.
    /// </summary>
    public abstract class BaseVisibilityConverter : BaseConverterMarkupExtension
    {
        public BaseVisibilityConverter()
        {
            VisibilityWhenDisable = Visibility.Collapsed;
        }

        /// <summary>
        /// Used for the hidden state. The default is Collapsed, which releases layout space;
        /// setting it to Hidden keeps that space.
        /// </summary>
        public Visibility VisibilityWhenDisable { get; set; }
    }

    #endregion

    #region Visibility

    /// <summary>
    /// The value must be a Boolean. Only Visible is produced for a match; any other value produces
    /// VisibilityWhenDisable.
    /// </summary>
    [ValueConversion(typeof (Boolean), typeof (Object))]
    public class BoolToVisibilityConverter : BaseVisibilityConverter
    {
        public BoolToVisibilityConverter()
        {
            ValueWhenEnable = true;
        }

        public Boolean ValueWhenEnable { get; set; }

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // Example: with ValueWhenEnable false, an input of false gives Visible and true gives
            // VisibilityWhenDisable. A null value passes the type check but cannot be unboxed to
            // Boolean.
            return ((Boolean) value == ValueWhenEnable) ? Visibility.Visible : VisibilityWhenDisable;
        }

        public override Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertBackValueAndTargetType(value, targetType);

            // For a Visibility value the mapping is reversed: Visible gives ValueWhenEnable and
            // Hidden or Collapsed gives its opposite.
            if (value is Visibility)
                return ((Visibility) value == Visibility.Visible) == ValueWhenEnable;
            // Otherwise only a UIElement whose Visibility is Visible yields false. Any other value,
            // including null, yields true.
            if (value is UIElement && ((UIElement) value).Visibility == Visibility.Visible)
                return false;
            return true;
        }
    }

    [ValueConversion(typeof (Object), typeof (Object))]
    public class NullableToVisibilityConverter : BaseVisibilityConverter
    {
        public NullableToVisibilityConverter()
        {
            IsVisibleWhenNull = false;
        }

        public Boolean IsVisibleWhenNull { get; set; }

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // Because && binds tighter than ||, this acts as an exclusive or. With
            // IsVisibleWhenNull false, null gives VisibilityWhenDisable and any non-null value
            // gives Visible; setting it to true swaps the two results.
            if ((value == null) && (!IsVisibleWhenNull) ||
                (value != null) && IsVisibleWhenNull)
                return VisibilityWhenDisable;
            return Visibility.Visible;
        }
    }

    [ValueConversion(typeof (String), typeof (Object))]
    public class StringEmptyToVisibilityConverter : BaseVisibilityConverter
    {
        public Boolean Invert { get; set; }

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // A non-string value becomes null through the as cast and counts as empty. Example: ""
            // with Invert false gives VisibilityWhenDisable; "abc" with Invert true gives
            // VisibilityWhenDisable as well.
            return (String.IsNullOrEmpty(value as String) ^ Invert) ? VisibilityWhenDisable : Visibility.Visible;
        }
    }

    #endregion

    #region Bool Converter

    /// <summary>
    /// The conversion is symmetric, so the same negation serves both directions.
    /// </summary>
    [ValueConversion(typeof(Boolean?), typeof(Object))]
    public class BoolInverterConverter : BaseConverterMarkupExtension
    {
        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // Null is kept as null; otherwise true becomes false and false becomes true.
            var val = (Boolean?)value;
            return !val.HasValue ? (Boolean?)null : !val;
        }

        public override Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertBackValueAndTargetType(value, targetType);

            var val = (Boolean?)value;
            return !val.HasValue ? (Boolean?)null : !val;
        }
    }

    [ValueConversion(typeof (Object), typeof (Object))]
    public class NullableToBooleanConverter : BaseConverterMarkupExtension
    {
        /// <summary>
        /// Result for a null input; any non-null input gives its negation. Left unset, it defaults
        /// to false, so null gives false and any object gives true.
        /// </summary>
        public Boolean ValueWhenWhenNull { get; set; }

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            return (value == null) ? ValueWhenWhenNull : !ValueWhenWhenNull;
        }
    }

    [ValueConversion(typeof (System.Collections.IEnumerable), typeof (Boolean))]
    public class HasItemToBooleanConverter : BaseConverterMarkupExtension
    {
        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            var enumerable = value as System.Collections.Generic.IEnumerable<Object>;
            // Only a sequence of reference-type elements matches the IEnumerable<Object> cast.
            // Anything else, including null, gives false. This converter does not call the
            // attribute check.
            return (enumerable != null && enumerable.Any());
        }
    }

    #endregion

    #region Grid

    [ValueConversion(typeof (Boolean), typeof (Object))]
    public class BoolToGridLengthMiddleConverter : BaseConverterMarkupExtension
    {
        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // True gives one star share of the remaining space and false gives a fixed length of
            // zero, which hides the row or column.
            return (Boolean) value ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        }
    }

    #endregion

    #region Ruban

    [ValueConversion(typeof (Object), typeof (Object))]
    public class ObjectTypeToBooleanConverter : BaseConverterMarkupExtension
    {
        public Type NeededType { get; set; }

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // Null always gives false. Otherwise the result is the IsA test of the value's runtime
            // type against NeededType.
            return (value != null) && (value.GetType().IsA(NeededType));
        }
    }

#endregion

    #region ObjectValorisation

    [ValueConversion(typeof (Object), typeof (Object))]
    public class ObjectAndTypeToBoolConverter : BaseConverterMarkupExtension
    {
        public ObjectAndTypeToBoolConverter()
        {
            ValueWhenEgal = true;
        }

        public Boolean ValueWhenEgal { get; set; }

        /// <summary>
        /// The type to test against comes from the ConverterParameter rather than from a property,
        /// and no attribute check is made.
        /// </summary>
        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Any parameter that is not a Type throws, even when the value is null.
            if ((parameter is Type))
            {
                // A null value always gives !ValueWhenEgal.
                if ((value != null) && (value.GetType().IsA(((Type) parameter))))
                    return ValueWhenEgal;
                return !ValueWhenEgal;
            }
            throw new NotSupportedException("The converter \"ObjectAndTypeToBoolConverter\" only works with a parameter of type : \"Type\".");
        }
    }

    #endregion

    #region Skin

    [ValueConversion(typeof (ConceptSkin), typeof (Object))]
    public class SkinToIsCurrentConverter : BaseConverterMarkupExtension
    {
        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // True only for the skin equal to the current ConceptStyle.SelectedSkin. This lets a
            // list of skins mark the one in use.
            return ConceptStyle.SelectedSkin == (ConceptSkin) value;
        }
    }

    [ValueConversion(typeof (ConceptSkinColor), typeof (Object))]
    public class SkinColorToIsCurrentConverter : BaseConverterMarkupExtension
    {
        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            return ConceptStyle.SelectedSkinColor == (ConceptSkinColor) value;
        }
    }

    #endregion

    #region Slide

    [ValueConversion(typeof (Double), typeof (Object))]
    public class DoubleToGridLengthConverter : BaseConverterMarkupExtension
    {
        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // GridLength(Double) creates a fixed pixel length. Example: 120.0 becomes a 120-pixel
            // width.
            return new GridLength((Double) value);
        }

        public override Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertBackValueAndTargetType(value, targetType);

            // Only the numeric part is returned; a star or Auto length loses its unit here.
            return ((GridLength) value).Value;
        }
    }

    #endregion

    #region BitmapImageToImageConverter

    [ValueConversion(typeof (BitmapImage), typeof (Object))]
    public class BitmapImageToImageConverter : BaseConverterMarkupExtension
    {
        public Type NeededType { get; set; }

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // A new 16 by 16 Image element is created for each conversion, so the element is never
            // shared between two parents.
            return new Image {Width = 16, Height = 16, Source = (BitmapImage) value};
        }
    }

    #endregion

    #region Pourcentage value

    [ValueConversion(typeof (Double), typeof (Object))]
    public class PercentConverter : BaseConverterMarkupExtension
    {
        public PercentConverter()
        {
            Percent = 100;
        }

        /// <summary>
        /// Scale factor in percent. The default of 100 returns the value unchanged.
        /// </summary>
        public Double Percent { get; set; }

        #region IValueConverter Members

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // Example: 250 with Percent 40 gives 250 * 40 / 100 = 100. NaN, for example an unset
            // ActualWidth, is returned as is.
            if (!(Double.IsNaN((Double) value)))
                return (Double) value*Percent/100;
            return value;
        }

        #endregion
    }

    #endregion

    #region GetFirstTypeAncestor

    /// <summary>
    /// Returns which of the two configured ancestor types is nearest to the element, not the
    /// ancestor itself.
    /// </summary>
    [ValueConversion(typeof (DependencyObject), typeof (Object))]
    public class GetFirstTypeAncestorConverter : BaseConverterMarkupExtension
    {
        public Type AncestorType1 { get; set; }
        public Type AncestorType2 { get; set; }

        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);
            var dpo = value as DependencyObject;

            DependencyObject dpo1;
            DependencyObject dpo2;
            // Both searches go through VisualTreeHelpers and report a depth, which is compared
            // below.
            Int32 depth1 = VisualTreeHelpers.FindVisualThenLogicalAncestorOfType(dpo, AncestorType1, out dpo1);
            Int32 depth2 = VisualTreeHelpers.FindVisualThenLogicalAncestorOfType(dpo, AncestorType2, out dpo2);

            // If neither ancestor is found, the result is AncestorType2. If one is missing, the
            // result is the other type. If both are found, the smaller depth wins: depth1 3 and
            // depth2 1 give AncestorType2, and a tie gives AncestorType1.
            if (dpo1 == null)
                return AncestorType2;
            else if (dpo2 == null)
                return AncestorType1;
            else if (depth1 > depth2)
                return AncestorType2;
            return AncestorType1;
        }
    }

    #endregion

    #region TimeSpan

    [ValueConversion(typeof(TimeSpan), typeof(Object))]
    public class TimeSpanToStringConverter : BaseConverterMarkupExtension
    {
        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            return ((TimeSpan)value).ConvertTimeSpanToString();
        }

        public override Object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertBackValueAndTargetType(value, targetType);

            // Any parse failure is caught so that invalid text typed by the user becomes
            // UnsetValue, which the binding treats as no value, instead of an exception.
            try
            {
                return ((String)value).ConvertStringToTimeSpan();
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }

    /// <summary>
    /// Multi-binding converter: values[0] is the TimeSpan and values[1] is the unit the user edits
    /// in.
    /// </summary>
    [ValueConversion(typeof (TimeSpan), typeof (String))]
    public class LimitedTimeSpanToStringConverter : BaseMultiConverterMarkupExtension
    {
        /// <summary>
        /// Mode stored by the last successful Convert and read by ConvertBack, which receives only
        /// the text. One instance used by several bindings shares this field.
        /// </summary>
        private TimeSpanInputMode _inputMode;

        public override Object Convert(Object[] values, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other shape of input, for example while a binding is still unresolved, yields
            // UnsetValue and skips the target type check.
            if ((values != null) && (values.Length == 2) && (values[0] is TimeSpan) && (values[1] is TimeSpanInputMode))
            {
                CheckTargetType(targetType);

                TimeSpan value = (TimeSpan)values[0];
                _inputMode = (TimeSpanInputMode)values[1];
                switch (_inputMode)
                {
                    case TimeSpanInputMode.Days:
                        // The format "#,0" rounds to a whole number and adds group separators.
                        // Example: 105 minutes in Hours mode is 1.75, shown as "2"; in a culture
                        // that uses commas, 1500 seconds in Seconds mode is shown as "1,500".
                        return value.TotalDays.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture);
                    case TimeSpanInputMode.Hours:
                        return value.TotalHours.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture);
                    case TimeSpanInputMode.Minutes:
                        return value.TotalMinutes.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture);
                    case TimeSpanInputMode.Seconds:
                        return value.TotalSeconds.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture);
                    case TimeSpanInputMode.Milliseconds:
                        return value.TotalMilliseconds.ToString("#,0", System.Globalization.CultureInfo.CurrentCulture);
                    default:
                        return DependencyProperty.UnsetValue;
                }
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Parses the text as a whole number in the unit of the stored mode.
        /// </summary>
        public override Object[] ConvertBack(Object value, Type[] targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            Int64 val;
            // NumberStyles.Any accepts the group separators written by Convert, so "1,500" parses
            // back to 1500 in the same culture.
            if (Int64.TryParse((String)value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out val))
            {
                // The mode is returned unchanged as the second value so that the mode's source
                // keeps its value.
                switch (_inputMode)
                {
                    case TimeSpanInputMode.Days:
                        return new Object[]{(TimeSpan.FromDays(val)), _inputMode};
                    case TimeSpanInputMode.Hours:
                        return new Object[]{(TimeSpan.FromHours(val)), _inputMode};
                    case TimeSpanInputMode.Minutes:
                        return new Object[]{(TimeSpan.FromMinutes(val)), _inputMode};
                    case TimeSpanInputMode.Seconds:
                        return new Object[]{(TimeSpan.FromSeconds(val)), _inputMode};
                    case TimeSpanInputMode.Milliseconds:
                        return new Object[]{(TimeSpan.FromMilliseconds(val)), _inputMode};
                    default:
                        return new Object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
                }
            }

            // Text that does not parse yields UnsetValue for both sources, leaving the bound
            // values untouched.
            return new Object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
        }
    }

    [ValueConversion(typeof(TimeSpanInputMode), typeof(String))]
    public class TimeSpanInputModeToStringConverter : BaseConverterMarkupExtension
    {
        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            // Null yields UnsetValue rather than a string.
            return value != null ? ((TimeSpanInputMode)value).AsString() : DependencyProperty.UnsetValue;
        }
    }

    #endregion

    [ValueConversion(typeof(String), typeof(System.Windows.Media.ImageSource))]
    public class PathToImageSourceConverter : BaseConverterMarkupExtension
    {
        public override Object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            CheckConvertValueAndTargetType(value, targetType);

            String path = (String)value;
            // A blank path or a file that does not exist yields null, so the target shows no
            // image.
            if (!String.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
            {
                var bitmapImage = new BitmapImage();
                using (var stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    bitmapImage.BeginInit();
                    // OnLoad makes EndInit read the whole stream. Without it, the image would try
                    // to read the stream after the using block has disposed it, and the file would
                    // stay in use.
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.StreamSource = stream;
                    bitmapImage.EndInit();
                }
                return bitmapImage;
            }
            return null;
        }
    }

    #endregion
}
