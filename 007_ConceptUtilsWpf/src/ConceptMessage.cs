/*
 * Thin wrappers over MessageBox.Show for error, warning and information messages. Each one picks
 * the icon and, when no title is given, a default title from Intl. Each kind has three overloads:
 * content with chosen buttons keeps the default title, content with a title shows OK only, and
 * content alone uses both the default title and OK. Every call ends in Show and returns the
 * MessageBoxResult of the button the user chose.
 */
using System.Windows;

namespace Concept.Utils.Wpf
{
    public static class ConceptMessage
    {
        public static MessageBoxResult Show(string content, string title, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(content, title, button, image);
        }

        public static MessageBoxResult ShowError(string content, MessageBoxButton button)
        {
            // Hand is the same icon value as MessageBoxImage.Error, Exclamation the same as
            // Warning, and Asterisk the same as Information.
            return Show(content, Intl.Error, button, MessageBoxImage.Hand);
        }

        public static MessageBoxResult ShowError(string content, string title)
        {
            return Show(content, title, MessageBoxButton.OK,MessageBoxImage.Hand);
        }

        public static MessageBoxResult ShowError(string content)
        {
            return ShowError(content, Intl.Error);
        }

        public static MessageBoxResult ShowWarning(string content, MessageBoxButton button)
        {
            return Show(content, Intl.Warning, button, MessageBoxImage.Exclamation);
        }

        public static MessageBoxResult ShowWarning(string content, string title)
        {
            return Show(content, title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public static MessageBoxResult ShowWarning(string content)
        {
            return ShowWarning(content, Intl.Warning);
        }

        public static MessageBoxResult ShowInformation(string content, MessageBoxButton button)
        {
            return Show(content, Intl.Information, button, MessageBoxImage.Asterisk);
        }

        public static MessageBoxResult ShowInformation(string content, string title)
        {
            return Show(content, title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public static MessageBoxResult ShowInformation(string content)
        {
            return ShowInformation(content, Intl.Information);
        }        
    }
}
