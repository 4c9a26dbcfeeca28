/*
 * Content control tagged with ConceptView for ValidationCheckDateInterval. Overriding its default
 * style key makes WPF apply a theme style keyed by this type.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Model;

namespace Concept.Components.Wpf
{
	[ConceptView(typeof(ValidationCheckDateInterval))]
	public class ValidationCheckDateIntervalEditor : ContentControl
	{
		static ValidationCheckDateIntervalEditor()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ValidationCheckDateIntervalEditor), new FrameworkPropertyMetadata(typeof(ValidationCheckDateIntervalEditor)));
		}

		public ValidationCheckDateIntervalEditor()
		{

		}
	}
}
