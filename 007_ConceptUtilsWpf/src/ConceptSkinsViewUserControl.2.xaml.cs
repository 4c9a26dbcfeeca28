/*
 * A XAML user control that exposes ConceptStyle's skins and skin colors and implements
 * INotifyPropertyChanged itself. The constructor loads the XAML, then subscribes to ConceptStyle's
 * change events so each change raises the matching property name. Each property read returns a new
 * copy.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	public partial class ConceptSkinsViewUserControl : INotifyPropertyChanged
	{
    public const string ConceptSkinsPropertyName = "ConceptSkins";
    public const string ConceptSkinColorsPropertyName = "ConceptSkinColors";

    public ConceptSkinsViewUserControl()
    {
      InitializeComponent();
      ConceptStyle.ConceptSkinChanged += (sender, e) => DoPropertyChanged(ConceptSkinsPropertyName);
      ConceptStyle.ConceptSkinColorChanged += (sender, e) => DoPropertyChanged(ConceptSkinColorsPropertyName);
    }

    /// <summary>
    /// A fresh collection on each read, so bindings see the current skins after a notification.
    /// </summary>
    public ObservableCollection<ConceptSkin> ConceptSkins => new ObservableCollection<ConceptSkin>(ConceptStyle.Skins);

    public ObservableCollection<ConceptSkinColor> ConceptSkinColors => new ObservableCollection<ConceptSkinColor>(ConceptStyle.SkinColors);

    #region General implementation of INotifyPropertyChanged interface:
    public event PropertyChangedEventHandler PropertyChanged;

	  public void DoPropertyChanged(string propertyName)
    {
      // Raising only when a handler is attached avoids calling a null delegate.
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion
	}
}
