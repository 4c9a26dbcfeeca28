/*
 * Control version of the skins page: it exposes ConceptStyle's skins and skin colours and raises
 * PropertyChanged with "ConceptSkins" or "ConceptSkinColors" when ConceptStyle signals a skin or
 * colour change. Bindings then call the getters again, and each getter builds a new collection
 * from ConceptStyle, so the view gets a current snapshot instead of a live list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Concept.Utils.Wpf
{
    public partial class ConceptSkinsViewUserControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void DoPropertyChanged(string propertyName)
        {
            // The null check makes raising a no-op while nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public ConceptSkinsViewUserControl()
        {
            InitializeComponent();
            ConceptStyle.ConceptSkinChanged+=(object sender, ConceptSkinArgs e)=>{ DoPropertyChanged(ConceptSkinsPropertyName); };
            ConceptStyle.ConceptSkinColorChanged+=(object sender, ConceptSkinColorArgs e)=>{ DoPropertyChanged(ConceptSkinColorsPropertyName); };
        }

        #region data

        public const string ConceptSkinsPropertyName = "ConceptSkins";
        public const string ConceptSkinColorsPropertyName = "ConceptSkinColors";

        public ObservableCollection<ConceptSkin> ConceptSkins
        {
            get { return new ObservableCollection<ConceptSkin>(ConceptStyle.Skins); }
        }

        public ObservableCollection<ConceptSkinColor> ConceptSkinColors
        {
            get{ return new ObservableCollection<ConceptSkinColor>(ConceptStyle.SkinColors); }
        }

        #endregion
    }
}
