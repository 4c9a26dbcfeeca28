/*
 * Opens an editor control as a modal dialog, either in a separate popup window or inside a named
 * flat zone, depending on the static ConceptModalMode. Validate uses the same switch, so it must
 * be called under the mode that opened the dialog. The Notify helpers forward editor notifications
 * to controls that implement INotifiableEditor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Concept.Utils.Wpf
{
    public class ModalHelper
    {
        public const double ModalWindowMinimumMarginFromMainWindowDefaultValue = 100.0;

        public static string DefaultFlatModalZoneName { get; set; }
        public static ConceptModalMode ConceptModalMode { get; set; }
        public static double ModalWindowMinimumMarginFromMainWindow { get; set; }

        /// <summary>
        /// Sets the margin to its 100-unit default before any member is used. Callers can still
        /// overwrite it through the static setter.
        /// </summary>
        static ModalHelper()
        {
            ModalWindowMinimumMarginFromMainWindow = ModalWindowMinimumMarginFromMainWindowDefaultValue;
        }
             
        public static bool? Show(FrameworkElement control, string title, bool closeButton, bool sizeable, bool minimize, bool maximize, double height = double.NaN, double width = double.NaN)
        {
            bool? result = null;

            // If the mode is neither Popup nor Flat, nothing is shown and null is returned.
            switch (ConceptModalMode)
            {
                case ConceptModalMode.Popup:
                    result = WindowEditSingleContent.CreateExecute(control, title, closeButton, sizeable, minimize, maximize, height, width);
                    break;

                case ConceptModalMode.Flat:
                    // Flat mode ignores the button, sizing and dimension arguments and uses the
                    // zone named by DefaultFlatModalZoneName.
                    result = FlatModalZone.ShowDialog(DefaultFlatModalZoneName, control, title);
                    break;
            }

            return result;
        }

        public static bool? Show(FrameworkElement control, string title, double height, double width)
        {
            // Defaults to a sizeable window with no close, minimize or maximize buttons.
            return Show(control, title, false, true, false, false, height, width);
        }

        public static bool? Show(FrameworkElement control, string title, bool closeButton, bool sizeable)
        {
            return Show(control, title, closeButton, sizeable, false, false);
        }

        public static bool? Show(FrameworkElement control, string title)
        {
            return Show(control, title, false, true);
        }

        public static bool? Show(FrameworkElement control)
        {
            return Show(control, string.Empty);
        }

        public static void Validate(FrameworkElement frameworkElement)
        {
            switch (ConceptModalMode)
            {
                case ConceptModalMode.Popup:
                    WindowEditSingleContent.Validate(frameworkElement); 
                    break;

                case ConceptModalMode.Flat:
                    FlatModalZone.Validate(frameworkElement);
                    break;
            }
        }

        /// <summary>
        /// The result is left as the caller set it when the element does not implement
        /// INotifiableEditor. Otherwise the editor may overwrite it.
        /// </summary>
        public static void Notify(FrameworkElement frameworkElement, EditorNotification notification, ref bool result)
        {
            INotifiableEditor notifiableEditor = frameworkElement as INotifiableEditor;
            if (notifiableEditor != null)
            {
                notifiableEditor.Notification(notification, ref result);
            }
        }

        public static bool Notify(FrameworkElement frameworkElement, EditorNotification notification)
        {
            // Starts at true, so a control that is not an INotifiableEditor counts as accepting
            // the notification.
            bool result = true;

            Notify(frameworkElement, notification, ref result);

            return result;
        }
    }
}
