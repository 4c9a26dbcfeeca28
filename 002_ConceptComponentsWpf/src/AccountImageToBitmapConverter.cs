/*
 * Turns a UserAccountImage enum value into a BitmapImage loaded from a pack URI under Images/Users
 * in the Concept.Components assembly, for use as a converter in XAML. Any other input gives null.
 */
namespace Concept.Components.Wpf
{
    using Concept.Utils.Wpf;

    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;

    public class AccountImageToBitmapConverter : BaseConverterMarkupExtension
    {
        public bool ValueWhenWhenNull { get; set; }

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values of any other type, including null, skip the switch and go straight to the
            // null result.
            if (value is UserAccountImage)
            {
                switch ((UserAccountImage)value)
                {
                    case UserAccountImage.Monitor:
                        // Each case builds a new BitmapImage on every call, so the PNG must be
                        // compiled into the Concept.Components assembly at this path.
                        return new BitmapImage(new Uri("pack://application:,,,/Concept.Components;component/Images/Users/Monitor.png"));
                    case UserAccountImage.Operator:
                        return new BitmapImage(new Uri("pack://application:,,,/Concept.Components;component/Images/Users/Operator.png"));
                    case UserAccountImage.Manager:
                        return new BitmapImage(new Uri("pack://application:,,,/Concept.Components;component/Images/Users/Manager.png"));
                    case UserAccountImage.Admin:
                        return new BitmapImage(new Uri("pack://application:,,,/Concept.Components;component/Images/Users/Admin.png"));
                    // An enum value outside the four handled members, such as an integer cast to
                    // UserAccountImage, breaks out here and also returns null.
                    default:
                        break;
                }
            }

            return null;
        }
    }
}
