using System.Windows;
using System.ComponentModel;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Editable control for T values
	/// </summary>
	public abstract class GenericValueEditor<T> : SharedColumnsTitledEditor
	{
		/// <summary>
		/// Number editors override this default with Right.
		/// </summary>
		private const HorizontalAlignment DefaultValueAlignment = HorizontalAlignment.Stretch;

		#region Properties

		/// <summary>
		/// Value
		/// </summary>
		[Category("Concept")]
		public T Value
		{
			get
			{
				// For a value type T with no value set, the registered default is used, which may
				// be null, and the cast would then fail.
				return (T)GetValue(ValueProperty);
			}
			set
			{
				SetValue(ValueProperty, value);
			}
		}

		/// <summary>
		/// Alignment of the Value
		/// </summary>
		[Category("Concept")]

		public HorizontalAlignment ValueAlignment
		{
			get
			{
				return (HorizontalAlignment)GetValue(ValueAlignmentProperty);
			}
			set
			{
				SetValue(ValueAlignmentProperty, value);
			}
		}

		#endregion Properties

		#region Dependency Properties

		/// <summary> Identifies the Value dependency property </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value",
				typeof(T),
				typeof(GenericValueEditor<T>),
				new FrameworkPropertyMetadata()
				{
					BindsTwoWayByDefault = true
				}
			);

		/// <summary> Identifies the ValueAlignment dependency property </summary>
		public static readonly DependencyProperty ValueAlignmentProperty =
			DependencyProperty.Register("ValueAlignment",
				typeof(HorizontalAlignment),
				typeof(GenericValueEditor<T>),
				new UIPropertyMetadata(DefaultValueAlignment)
			);

		#endregion Dependency Properties
	}
}
