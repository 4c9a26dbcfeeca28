/*
 * Keeps a FeatureViewModels collection for the editor and rebuilds it through
 * UpdateFeatureViewModels when the DataContext becomes an AllowedFeaturesLinks object, and
 * afterwards whenever LicenseFile reports a LicenseCreationData change. The collection starts
 * empty in the constructor. Replacing it raises PropertyChanged so bindings pick up the new
 * instance.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using System.Collections.ObjectModel;
using Concept.Utils.Wpf;
namespace Concept.Components.Wpf
{
    /// <summary>
    /// Interaction logic for AllowedFeatureLinksEditorUserControl.xaml
    /// </summary>
    public partial class AllowedFeatureLinksEditorUserControl : UserControl, INotifyPropertyChanged
    {
        public AllowedFeatureLinksEditorUserControl()
        {
            InitializeComponent();
            FeatureViewModels = new ObservableCollection<FeatureViewModel>();
            DataContextChanged += new DependencyPropertyChangedEventHandler(AllowedFeatureListEditor_DataContextChanged);
        }

        void AllowedFeatureListEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext, null included, leaves the collection and subscriptions as
            // they are; only an AllowedFeaturesLinks context triggers the rebuild and the
            // LicenseFile subscription.
            if (DataContext is AllowedFeaturesLinks)
            {
                UpdateFeatureViewModels();
                LicenseFile.PropertyChanged += new PropertyChangedEventHandler(LicenseFile_PropertyChanged);
            }
        }
        void LicenseFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "LicenseCreationData")
                UpdateFeatureViewModels();
        }


        #region FeatureViewModels (INPC property)

        private const string FeatureViewModelsPropertyName = "FeatureViewModels";

        private ObservableCollection<FeatureViewModel> _featureViewModels;
        public ObservableCollection<FeatureViewModel> FeatureViewModels
        {
            get { return _featureViewModels; }
            // Assigning the same instance raises nothing; only a different reference is stored and
            // announced under the FeatureViewModels name.
            set { if (_featureViewModels != value) { _featureViewModels = value; DoPropertyChanged(FeatureViewModelsPropertyName); } }
        }
        #endregion

        #region PropertyChanged Region

        public event PropertyChangedEventHandler PropertyChanged;

        private void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
