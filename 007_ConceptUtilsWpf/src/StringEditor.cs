using System;
using System.Windows;
using System.Windows.Input;

namespace Concept.Utils.Wpf
{
	/// <summary>Basic string editor on one or two lines</summary>
	public class StringEditor : GenericTextValidatedEditor<String>
	{
		#region Attributes

		const double DefaultColumnValueMinWidth = 120d;

		#endregion

		#region Constructeur

		/// <summary>Initialise the <see cref="StringEditor"/> class.</summary>
		static StringEditor()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(StringEditor), new FrameworkPropertyMetadata(typeof(StringEditor)));
			ColumnValueMinWidthProperty.OverrideMetadata(typeof(StringEditor), new FrameworkPropertyMetadata(DefaultColumnValueMinWidth));
		}

		#endregion

		#region Methods

		/// <summary>When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.</summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			if (InputTextBox != null)
			{
				// Focus gained by keyboard selects all the text. On a mouse click the left button
				// is still down, so the caret stays where the user clicked. The handler is added
				// again each time the template is applied.
				InputTextBox.GotFocus += (sender, e) =>
				{
					//When using the keyboard, we want to keep the complete selection
					if (Mouse.LeftButton == MouseButtonState.Released)
						SelectText();
				};
			}
		}

		#endregion
	}
}
