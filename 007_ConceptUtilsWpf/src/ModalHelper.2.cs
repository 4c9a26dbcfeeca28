/*
 * Shows a control modally in one of two styles chosen by the static ConceptModalMode: a popup
 * window or a named flat zone. Each shorter Show overload fills in defaults and funnels into the
 * full one, Validate routes by the same mode, and Notify forwards editor notifications to controls
 * implementing INotifiableEditor.
 */
using System.Windows;

namespace Concept.Utils.Wpf
{
	public class ModalHelper
	{
		/// <summary>
		/// Zone name handed to FlatModalZone in Flat mode; it is read on each call, so a change
		/// applies to later dialogs.
		/// </summary>
		public static string DefaultFlatModalZoneName { get; set; }
		public static ConceptModalMode ConceptModalMode { get; set; }
		public const double ModalWindowMinimumMarginFromMainWindowDefaultValue = 100.0;
		public static double ModalWindowMinimumMarginFromMainWindow { get; set; }

		static ModalHelper()
		{
			ModalWindowMinimumMarginFromMainWindow = ModalWindowMinimumMarginFromMainWindowDefaultValue;
		}

		public static bool? Show(FrameworkElement control, string title,
									bool closeButton, bool sizeable,
									bool minimize, bool maximize,
									double height = double.NaN, double width = double.NaN)
		{
			bool? result = null;

			// Flat mode uses only the zone name, control and title, ignoring button and size
			// arguments; any other mode leaves result null.
			switch (ConceptModalMode)
			{
				case ConceptModalMode.Popup:
					result = WindowEditSingleContent.CreateExecute(control, title,
																	closeButton, sizeable, minimize, maximize,
																	height, width);
					break;
				case ConceptModalMode.Flat:
					result = FlatModalZone.ShowDialog(DefaultFlatModalZoneName, control, title);
					break;
			}

			return result;
		}

		public static bool? Show(FrameworkElement control
								, string title
								, double height, double width
							)
		{
			return Show(control, title, false, true, false, false, height, width);
		}

		public static bool? Show(FrameworkElement control
								, string title
								, bool closeButton, bool sizeable
							)
		{
			return Show(control, title, closeButton, sizeable, false, false, double.NaN, double.NaN);
		}

		public static bool? Show(FrameworkElement control
								, string title
							)
		{
			// Defaults here: no close button, sizeable, no minimize or maximize, NaN height and
			// width.
			return Show(control, title, false, true);
		}

		public static bool? Show(FrameworkElement control
							)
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

		public static void Notify(FrameworkElement frameworkElement
								, EditorNotification notification, ref bool result)
		{
			// The ref flag lets the editor overwrite result; an element that is not an
			// INotifiableEditor leaves it untouched.
			var notify = frameworkElement as INotifiableEditor;

			if (notify != null) notify.Notification(notification, ref result);
		}

		public static bool Notify(FrameworkElement frameworkElement
								, EditorNotification notification)
		{
			// Starting at true means elements that are not notifiable editors report true.
			var result = true;
			Notify(frameworkElement, notification, ref result);
			return result;
		}
	}
}
