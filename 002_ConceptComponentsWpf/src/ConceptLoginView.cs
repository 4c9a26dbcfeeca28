/*
 * Defines a navigable login view whose menu entry is titled "Login" in the general category, and
 * which carries a case-sensitivity flag that defaults to true. Its look comes entirely from the
 * style registered for its own type.
 */
using System.Windows;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
  public class ConceptLoginView : NavigationControlItem
  {
    /// <summary>
    /// Defaults to true, so name matching stays case-sensitive unless a template or caller turns it
    /// off.
    /// </summary>
    public static readonly DependencyProperty IsCaseSensitiveProperty = DependencyProperty.Register(
      "IsCaseSensitive", typeof (bool), typeof (ConceptLoginView), new PropertyMetadata(true));

    /// <summary>
    /// Initializes static members of the <see cref="ConceptLoginView"/> class.
    /// Static constructor
    /// </summary>
    static ConceptLoginView()
    {
      // Points the default style key at this type, so the theme style keyed by ConceptLoginView
      // supplies the template.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptLoginView), new FrameworkPropertyMetadata(typeof(ConceptLoginView)));
    }

    public bool IsCaseSensitive
    {
      get
      {
        return (bool)GetValue(IsCaseSensitiveProperty);
      }
      set
      {
        SetValue(IsCaseSensitiveProperty, value);
      }
    }

    public override IntlText NavigationMenuTitle
    {
      get
      {
        return new IntlText("Concept.Components.Wpf.ConceptLoginView.NavigationControl.MenuTitle", "Login");
      }
    }
    public override IntlText NavigationMenuCategory
    {
      get
      {
        return NavigationControl.CategoryGeneral;
      }
    }
  }
}
