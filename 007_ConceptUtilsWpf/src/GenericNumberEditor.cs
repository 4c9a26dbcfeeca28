using System;
using System.ComponentModel;

using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Editable control for number values
	/// </summary>
	public abstract class GenericNumberEditor<T> : GenericTextValidatedEditor<T>
	{
		/// <summary>
		/// Overrides the inherited ColumnValueMinWidth default, so number editors reserve a value
		/// column at least 65 wide.
		/// </summary>
		private const double DefaultColumnValueMinWidth = 65;
		private const double DefaultColumnUnitMinWidth = 0;

		private const bool IsDraggableByDefault = false;
		private const double DefaultDragIncrement = 1;
		private const int DefaultDragMouseOffset = 15;

		/// <summary>
		/// Numbers default to right alignment; plain value editors default to Stretch.
		/// </summary>
		private const HorizontalAlignment DefaultValueAlignment = HorizontalAlignment.Right;

		/// <summary>
		/// The overrides run once for each closed type T, because each generic instantiation has
		/// its own static constructor and its own typeof(GenericNumberEditor&lt;T&gt;).
		/// </summary>
		static GenericNumberEditor()
		{
			SharedColumnsTitledEditor.ColumnValueMinWidthProperty.OverrideMetadata(typeof(GenericNumberEditor<T>), new FrameworkPropertyMetadata(DefaultColumnValueMinWidth));
			GenericValueEditor<T>.ValueAlignmentProperty.OverrideMetadata(typeof(GenericNumberEditor<T>), new UIPropertyMetadata(DefaultValueAlignment));
		}

		#region Properties

		/// <summary>
		/// Width of the Second Column (Unit)
		/// </summary>
		[Category("Concept")]
		public double ColumnUnitMinWidth
		{
			get
			{
				return (double)GetValue(ColumnUnitMinWidthProperty);
			}
			set
			{
				SetValue(ColumnUnitMinWidthProperty, value);
			}
		}

		/// <summary>
		/// Permits to enable/disable smart keyboard
		/// </summary>
		[Category("Concept")]
		[Description("Enable the smart keyboard")]
		public bool IsSmartKeyboardEnabled
		{
			get
			{
				return (bool)GetValue(IsSmartKeyboardEnabledProperty);
			}
			set
			{
				SetValue(IsSmartKeyboardEnabledProperty, value);
			}
		}

		/// <summary>
		/// Enables numeric control to be altered by dagging it left and right
		/// </summary>
		[Category("Concept")]
		public bool IsDraggable
		{
			get
			{
				return (bool)GetValue(IsDraggableProperty);
			}
			set
			{
				SetValue(IsDraggableProperty, value);
			}
		}

		/// <summary>
		/// Set the value that will increment each time a drag 'event' occurs
		/// </summary>
		[Category("Concept")]
		public double DragIncrement
		{
			get
			{
				return (double)GetValue(DragIncrementProperty);
			}
			set
			{
				SetValue(DragIncrementProperty, value);
			}
		}

		/// <summary>
		/// Sets the number of pixels the user needs to move to make the value change
		/// Greater value permits to have a finer fonction.
		/// </summary>
		[Category("Concept")]
		public int DragMouseOffset
		{
			get
			{
				return (int)GetValue(DragMouseOffsetProperty);
			}
			set
			{
				SetValue(DragMouseOffsetProperty, value);
			}
		}

		/// <summary>
		/// <see cref="Binding.StringFormat"/> Format String Pattern given to the Input Widget
		/// </summary>
		[Category("Concept")]
		public string StringFormat
		{
			get
			{
				return (string)GetValue(StringFormatProperty);
			}
			set
			{
				SetValue(StringFormatProperty, value);
			}
		}

		#endregion Properties

		#region Dependency Properties

		/// <summary> Identifies the ColumnUnitMinWidth dependency property </summary>
		public static readonly DependencyProperty ColumnUnitMinWidthProperty =
			DependencyProperty.Register("ColumnUnitMinWidth",
				typeof(double),
				typeof(GenericNumberEditor<T>),
				new UIPropertyMetadata(DefaultColumnUnitMinWidth)
			);

		/// <summary> Identifies the IsSmartKeyboardEnabled dependency property </summary>
		public static readonly DependencyProperty IsSmartKeyboardEnabledProperty =
			DependencyProperty.Register("IsSmartKeyboardEnabled",
				typeof(bool),
				typeof(GenericNumberEditor<T>),
				new PropertyMetadata(true)
			);

		/// <summary> Identifies the IsDraggable dependency property </summary>
		public static readonly DependencyProperty IsDraggableProperty =
			DependencyProperty.Register("IsDraggable",
				typeof(bool),
				typeof(GenericNumberEditor<T>),
				new UIPropertyMetadata(IsDraggableByDefault)
			);

		/// <summary> Identifies the DragIncrement dependency property </summary>
		public static readonly DependencyProperty DragIncrementProperty =
			DependencyProperty.Register("DragIncrement",
				typeof(double),
				typeof(GenericNumberEditor<T>),
				new UIPropertyMetadata(DefaultDragIncrement)
			);

		/// <summary> Identifies the DragMouseOffset dependency property </summary>
		public static readonly DependencyProperty DragMouseOffsetProperty =
			DependencyProperty.Register("DragMouseOffset",
				typeof(int),
				typeof(GenericNumberEditor<T>),
				new UIPropertyMetadata(DefaultDragMouseOffset)
			);

		/// <summary> Identifies the StringFormat dependency property </summary>
		public static readonly DependencyProperty StringFormatProperty =
			DependencyProperty.Register("StringFormat",
				typeof(string),
				typeof(GenericNumberEditor<T>),
				new FrameworkPropertyMetadata(null, (sender, e) => ((GenericNumberEditor<T>)sender).OnStringFormatPropertyChanged(e))
			);

		#endregion Dependency Properties

		#region Methods

		/// <summary>
		/// Called when a new template (which may be null) is applied to this element.
		/// </summary>
		/// <remarks>
		/// When this method is called, all bindings are properly initializes,
		/// and such permits to applying StringFormat
		/// </remarks>
		public override void OnApplyTemplate()
		{
			// The base call must come first because it sets up InputTextBox and ReadOnlyTextBlock,
			// which ApplyStringFormat reads.
			base.OnApplyTemplate();

			// Apply here the StringFormat if they are bindings associated
			if (!string.IsNullOrEmpty(StringFormat))
				ApplyStringFormat();
		}

		/// <summary>
		/// Called at StringFormatProperty changed
		/// </summary>
		private void OnStringFormatPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			// The physical unit editors first give it to their converter, so the rebound text
			// below shows the new format.
			OnStringFormatPropertyChanged();
			// Apply here the StringFormat if they are bindings associated
			ApplyStringFormat();
		}

		/// <summary>
		/// Apply StringFormat to its associated widget Bindings
		/// </summary>
		private void ApplyStringFormat()
		{
			// A binding in use cannot be changed, so it is cloned, given the new StringFormat, and
			// set again, which replaces the old one. A null or empty StringFormat clears the
			// formatting.
			if (InputTextBox != null)
			{
				var theBinding = BindingOperations.GetBinding(InputTextBox, TextBox.TextProperty);
				// If the Text property has no binding there is nothing to format, so the part is
				// left as is.
				if (theBinding != null)
				{
					var theNewBinding = ConceptUtilsWpfUtils.CloneBinding(theBinding);
					theNewBinding.StringFormat = StringFormat;
					InputTextBox.SetBinding(TextBox.TextProperty, theNewBinding);
				}
			}
			// The read-only display gets the same format so that both views show the value in the
			// same way.
			if (ReadOnlyTextBlock != null)
			{
				var theBinding = BindingOperations.GetBinding(ReadOnlyTextBlock, TextBlock.TextProperty);
				if (theBinding != null)
				{
					var theNewBinding = ConceptUtilsWpfUtils.CloneBinding(theBinding);
					theNewBinding.StringFormat = StringFormat;
					ReadOnlyTextBlock.SetBinding(TextBlock.TextProperty, theNewBinding);
				}
			}
		}

		#endregion Methods
	}
}
