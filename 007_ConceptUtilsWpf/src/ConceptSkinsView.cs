/*
 * Shows the global skin and skin-colour lists from ConceptStyle as a navigation page titled "Skin"
 * in the general category. Each instance listens to ConceptStyle's static skin and colour change
 * events and passes the matching property name to DoPropertyChanged. The getters build fresh
 * collections from ConceptStyle each time they are read.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace Concept.Utils.Wpf
{
    public class ConceptSkinsView : NavigationControlItem
    {
        public const string ConceptSkinsPropertyName = "ConceptSkins";

        static ConceptSkinsView()
        {
            // Makes WPF look up the default style keyed by this type instead of the base control's
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ConceptSkinsView), new FrameworkPropertyMetadata(typeof(ConceptSkinsView)));
        }

        public ConceptSkinsView()
        {
            ConceptStyle.ConceptSkinChanged+=(object sender, ConceptSkinArgs e)=>{ DoPropertyChanged(ConceptSkinsPropertyName); };
            ConceptStyle.ConceptSkinColorChanged+=(object sender, ConceptSkinColorArgs e)=>{ DoPropertyChanged(ConceptSkinColorsPropertyName); };
        }

        public override IntlText NavigationMenuTitle{get{return new IntlText("Concept.Utils.Wpf.ConceptSkinsView.NavigationControl.MenuTitle","Skin");}}

        public override IntlText NavigationMenuCategory{get{return NavigationControl.CategoryGeneral;}}

        #region data

        public const string ConceptSkinColorsPropertyName = "ConceptSkinColors";

        public ObservableCollection<ConceptSkin> ConceptSkins
        {
            // Each read returns a new copy, so edits to it do not reach ConceptStyle.Skins.
            get { return new ObservableCollection<ConceptSkin>(ConceptStyle.Skins); }
        }

        public ObservableCollection<ConceptSkinColor> ConceptSkinColors
        {
            get{ return new ObservableCollection<ConceptSkinColor>(ConceptStyle.SkinColors); }
        }

        #endregion
    }
}
