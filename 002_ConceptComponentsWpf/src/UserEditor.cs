/*
 * A ContentControl marked with ConceptView for BaseUser. Its static constructor makes it look up a
 * default style keyed by its own type.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Model;

namespace Concept.Components.Wpf
{
	[ConceptView(typeof(BaseUser))]
	public class UserEditor : ContentControl
	{
		static UserEditor()
		{
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserEditor), new FrameworkPropertyMetadata(typeof(UserEditor)));
		}
	}
}
