/*
 * A navigation page listing the skins and skin colors held by ConceptStyle. Each instance
 * subscribes to ConceptStyle's change events and raises the matching property name, so bindings
 * read the lists again. Each read copies ConceptStyle's current sequence into a new
 * ObservableCollection.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace Concept.Utils.Wpf
{
	public class ConceptSkinsView : NavigationControlItem
	{
    public const string ConceptSkinsPropertyName = "ConceptSkins";
    public const string ConceptSkinColorsPropertyName = "ConceptSkinColors";

    static ConceptSkinsView()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptSkinsView), new FrameworkPropertyMetadata(typeof(ConceptSkinsView)));
    }

    public ConceptSkinsView()
    {
      // The subscription is made per instance, in the constructor.
      ConceptStyle.ConceptSkinChanged += (sender, e) => DoPropertyChanged(ConceptSkinsPropertyName);
      ConceptStyle.ConceptSkinColorChanged += (sender, e) => DoPropertyChanged(ConceptSkinColorsPropertyName);
    }

    public override IntlText NavigationMenuTitle => new IntlText("Concept.Utils.Wpf.ConceptSkinsView.NavigationControl.MenuTitle", "Skin");

    public override IntlText NavigationMenuCategory => NavigationControl.CategoryGeneral;

	  /// <summary>
	  /// A new copy is made on each get, so edits to it do not reach ConceptStyle.
	  /// </summary>
	  public ObservableCollection<ConceptSkin> ConceptSkins => new ObservableCollection<ConceptSkin>(ConceptStyle.Skins);

    public ObservableCollection<ConceptSkinColor> ConceptSkinColors => new ObservableCollection<ConceptSkinColor>(ConceptStyle.SkinColors);
	}
}
