/*
 * Declares a templated header control that holds an image, an IntlText title and description,
 * three display switches and a command as dependency properties with no logic attached. How they
 * appear is left to the default style selected in the static constructor. Three attached
 * Visibility properties, each defaulting to Visible, can be set on any element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    public class TitleControl : ContentControl
    {
        /// <summary>
        /// Replaces the inherited ContentControl style key, so the theme style keyed to
        /// TitleControl is applied.
        /// </summary>
        static TitleControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TitleControl), new FrameworkPropertyMetadata(typeof(TitleControl)));
        }

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(TitleControl));
        /// <summary>
        /// Title and Description hold IntlText values rather than plain strings.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(IntlText), typeof(TitleControl));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(IntlText), typeof(TitleControl));
        /// <summary>
        /// ShowTitle, ShowDescription and ShowImage all default to true when not set.
        /// </summary>
        public static readonly DependencyProperty ShowTitleProperty =
            DependencyProperty.Register("ShowTitle", typeof(bool), typeof(TitleControl), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ShowDescriptionProperty =
            DependencyProperty.Register("ShowDescription", typeof(bool), typeof(TitleControl), new UIPropertyMetadata(true));
        public static readonly DependencyProperty ShowImageProperty =
            DependencyProperty.Register("ShowImage", typeof(bool), typeof(TitleControl), new UIPropertyMetadata(true));
        /// <summary>
        /// Function holds an ApplicationFunctionCommand and defaults to null.
        /// </summary>
        public static readonly DependencyProperty FunctionProperty =
            DependencyProperty.Register("Function", typeof(ApplicationFunctionCommand), typeof(TitleControl), new UIPropertyMetadata(null));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public IntlText Description
        {
            get { return (IntlText)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public IntlText Title
        {
            get { return (IntlText)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool ShowTitle
        {
            get { return (bool)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }

        public bool ShowDescription
        {
            get { return (bool)GetValue(ShowDescriptionProperty); }
            set { SetValue(ShowDescriptionProperty, value); }
        }

        public bool ShowImage
        {
            get { return (bool)GetValue(ShowImageProperty); }
            set { SetValue(ShowImageProperty, value); }
        }

        public ApplicationFunctionCommand Function
        {
            get { return (ApplicationFunctionCommand)GetValue(FunctionProperty); }
            set { SetValue(FunctionProperty, value); }
        }

        public static Visibility GetTitleVisiblity(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(TitleVisiblityProperty);
        }

        public static void SetTitleVisiblity(DependencyObject obj, Visibility value)
        {
            obj.SetValue(TitleVisiblityProperty, value);
        }

        /// <summary>
        /// Registered as attached with plain PropertyMetadata and no Inherits option, so a value
        /// set on an element applies to that element only and does not flow to its descendants. An
        /// element that was never set reads Visible.
        /// </summary>
        public static readonly DependencyProperty TitleVisiblityProperty =
            DependencyProperty.RegisterAttached("TitleVisiblity", typeof(Visibility), typeof(TitleControl), new PropertyMetadata(Visibility.Visible));

        public static Visibility GetDescriptionVisiblity(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(DescriptionVisiblityProperty);
        }

        public static void SetDescriptionVisiblity(DependencyObject obj, Visibility value)
        {
            obj.SetValue(DescriptionVisiblityProperty, value);
        }

        /// <summary>
        /// Follows the same attached, non-inheriting pattern as TitleVisiblity and also defaults to
        /// Visible.
        /// </summary>
        public static readonly DependencyProperty DescriptionVisiblityProperty =
            DependencyProperty.RegisterAttached("DescriptionVisiblity", typeof(Visibility), typeof(TitleControl), new PropertyMetadata(Visibility.Visible));

        public static Visibility GetImageVisiblity(DependencyObject obj)
        {
            return (Visibility)obj.GetValue(ImageVisiblityProperty);
        }

        public static void SetImageVisiblity(DependencyObject obj, Visibility value)
        {
            obj.SetValue(ImageVisiblityProperty, value);
        }

        /// <summary>
        /// Follows the same attached, non-inheriting pattern and defaults to Visible; the three
        /// Visiblity properties are independent of the ShowTitle, ShowDescription and ShowImage
        /// switches.
        /// </summary>
        public static readonly DependencyProperty ImageVisiblityProperty =
            DependencyProperty.RegisterAttached("ImageVisiblity", typeof(Visibility), typeof(TitleControl), new PropertyMetadata(Visibility.Visible));
    }
}
