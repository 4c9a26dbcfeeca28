/*
 * Content control registered through ConceptView as the view for BaseUserGroup. It adds no logic
 * and relies only on its default style.
 */
namespace Concept.Components.Wpf
{
	using System.Windows;
	using System.Windows.Controls;
	using Concept.Model;

    [ConceptView(typeof(BaseUserGroup))]
	public class UserGroupEditor : ContentControl
	{
		// Static Constructors ************************************************************

		static UserGroupEditor() 
		{
			// Keys the default style on this type, so the theme supplies its template.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(UserGroupEditor), new FrameworkPropertyMetadata(typeof(UserGroupEditor)));
		}
	}
}
