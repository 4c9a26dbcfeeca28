/*
 * Shows modal WPF message boxes through thin static wrappers around MessageBox.Show, each
 * returning the button the user clicked. Error, warning and information each get three overloads:
 * one taking the buttons, which uses a localized title from Intl; one taking a title, which uses
 * an OK button; and one taking only the text, which passes the Intl title to the title overload.
 * Errors use the Hand icon, warnings Exclamation, and information Asterisk.
 */
namespace Concept.Utils.Wpf
{
    using System.Windows;

    public static class ConceptMessage
    {
        public static MessageBoxResult Show(string content, string title, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(content, title, button, image);
        }

        /// <summary>
        /// Only this overload lets the caller choose buttons such as YesNo, so confirmations must
        /// go through it and read the returned result.
        /// </summary>
        public static MessageBoxResult ShowError(string content, MessageBoxButton button)
        {
            return Show(content, Concept.Utils.Wpf.Intl.Error, button, MessageBoxImage.Hand);
        }

        public static MessageBoxResult ShowError(string content, string title)
        {
            return Show(content, title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        /// <summary>
        /// Delegates to the title overload, so the result is an OK-only box titled with the
        /// localized Intl.Error text.
        /// </summary>
        public static MessageBoxResult ShowError(string content)
        {
            return ShowError(content, Concept.Utils.Wpf.Intl.Error);
        }

        public static MessageBoxResult ShowWarning(string content, MessageBoxButton button)
        {
            return Show(content, Concept.Utils.Wpf.Intl.Warning, button, MessageBoxImage.Exclamation);
        }

        public static MessageBoxResult ShowWarning(string content, string title)
        {
            return Show(content, title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public static MessageBoxResult ShowWarning(string content)
        {
            return ShowWarning(content, Concept.Utils.Wpf.Intl.Warning);
        }

        public static MessageBoxResult ShowInformation(string content, MessageBoxButton button)
        {
            return Show(content, Concept.Utils.Wpf.Intl.Information, button, MessageBoxImage.Asterisk);
        }

        public static MessageBoxResult ShowInformation(string content, string title)
        {
            return Show(content, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public static MessageBoxResult ShowInformation(string content)
        {
            return ShowInformation(content, Concept.Utils.Wpf.Intl.Information);
        }
    }
}
