using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// A markup extensions that allow to build easily UIElement bond with a Right.
	/// </summary>
	public class RightsExtension : MarkupExtension
	{
		private object _target;
		private PropertyInfo _targetProperty;

		private string _right;
		/// <summary>
		/// The right that will be checked.  
		/// </summary>
		public string Right
		{
			get { return _right; } 
			set { _right = value; }
		}

		private Visibility _visibilityWhenNotValid;
		/// <summary>
		/// Only used when the target is a Visibility.  
		/// The target value will be Visibility.Visible when the right is granted, else it will be this value.  
		/// This property is not used when a converter is specified for this extension.
		/// </summary>
		public Visibility VisibilityWhenNotValid
		{
			get { return _visibilityWhenNotValid; } 
			set { _visibilityWhenNotValid = value; }
		}

		private IValueConverter _converter;
		/// <summary>
		/// The value converter that will be used to convert the result of the eventual validation process.
		/// The first argument will be the validate status, as a boolean.  
		/// <see cref="VisibilityWhenNotValid"/> must be set to a Visibility.Hidden or Visibility.Collapsed, if no converter is set.
		/// </summary>
		public IValueConverter Converter
		{
			get { return _converter; } 
			set { _converter = value; }
		}

		private CultureInfo _converterCulture;
		/// <summary>
		/// The CultureInfo used in the Converter property.
		/// </summary>
		public CultureInfo ConverterCulture
		{
			get { return _converterCulture; } 
			set { _converterCulture = value; }
		}

		private object _converterParameter;	// This property is only useful if we have a converter!
		/// <summary>
		/// The parameters passed to the Converter property when it's called.
		/// </summary>
		public object ConverterParameter
		{
			get { return _converterParameter; }
			set { _converterParameter = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RightsExtension"/> class.
		/// </summary>
		/// <param name="right">The right.</param>
		public RightsExtension(string right)
		{
			Right = right;
			// Collapsed by default, so elements with a denied right take no layout space.
			VisibilityWhenNotValid = Visibility.Collapsed;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RightsExtension"/> class.
		/// </summary>
		/// <param name="right">The right.</param>
		/// <param name="visibility">The visibility.</param>
		public RightsExtension(string right, Visibility visibility) : this(right)
		{
			VisibilityWhenNotValid = visibility;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Find which object/property the markup extension is set on

			IProvideValueTarget targetProvider = (IProvideValueTarget) serviceProvider.GetService(typeof(IProvideValueTarget));
			// Inside a template the target is not a DependencyObject yet. Returning the extension
			// itself defers evaluation until the template is applied.
			if (!(targetProvider.TargetObject is DependencyObject))
				return this;

			_target = targetProvider.TargetObject;
			if (targetProvider.TargetProperty is PropertyInfo)
			{
				_targetProperty = (PropertyInfo) targetProvider.TargetProperty;
			}
			else
			{
				// For a dependency property, the CLR wrapper of the same name is looked up, so
				// Result can read its type and later set it by reflection.
				string propertyName = ((DependencyProperty) targetProvider.TargetProperty).Name;
				_targetProperty = _target.GetType().GetProperty(propertyName);
			}

			// In the designer no repository subscription is made, and the right always counts as
			// granted.
			if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
				return Result;

			RightRepository rr = RightRepository.Instance;
			// Re-evaluates whenever CurrentUser changes, so a change of user updates the element
			// without reloading the view.
			PropertyChangedEventHandler handler = new PropertyChangedEventHandler((sender, e)=>
				{
					if (e.PropertyName == "CurrentUser")
						_targetProperty.SetValue(_target, Result, null);
				});
			FrameworkElement element = _target as FrameworkElement;
			if (element != null)
			{
				element.Loaded += (sender, e) =>
					{
						rr.PropertyChanged -= handler;
						rr.PropertyChanged += handler;
						_targetProperty.SetValue(_target, Result, null);
					};
				element.Unloaded += (sender, e) => rr.PropertyChanged -= handler;
				if (element.IsLoaded)
					rr.PropertyChanged += handler;
			}
			else
				rr.PropertyChanged += handler;

			return Result;
		}

		private object Result
		{
			get
			{
				bool result = false;

				if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
					result = true;
				else
					result = RightRepository.Instance.HasCurrentUserRight(Right);

				// A converter takes precedence over the bool and Visibility handling. It receives
				// the granted flag and the target property type.
				if (Converter != null)
					return Converter.Convert(result, _targetProperty.PropertyType, ConverterParameter, ConverterCulture);

				if (_targetProperty.PropertyType.Equals(typeof(bool)))
					return result;

				// For example, a denied right with VisibilityWhenNotValid left at its default
				// gives Visibility.Collapsed.
				if (_targetProperty.PropertyType.Equals(typeof(Visibility)))
					return result ? Visibility.Visible : VisibilityWhenNotValid;

				// Any other target type receives null.
				return null;
			}
		}
	}	
}
