/*
 * Keeps this editor's FeatureViewModels list up to date. When the DataContext becomes an
 * AllowedFeaturesLinks, it rebuilds the list through UpdateFeatureViewModels and subscribes to
 * LicenseFile. It then rebuilds again each time LicenseFile reports a change of
 * LicenseCreationData. Replacing the collection instance raises PropertyChanged, so bindings
 * switch to the new list.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Concept.Model;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Interaction logic for AllowedFeatureLinksEditorUserControl.xaml
    /// </summary>
    public partial class AllowedFeatureLinksEditorUserControl : UserControl, INotifyPropertyChanged
    {
        private const string FeatureViewModelsPropertyName = "FeatureViewModels";
        private ObservableCollection<FeatureViewModel> _featureViewModels;

        public AllowedFeatureLinksEditorUserControl()
        {
            InitializeComponent();
            // Starts with an empty collection, so bindings see a list before any DataContext
            // arrives.
            FeatureViewModels = new ObservableCollection<FeatureViewModel>();

            this.DataContextChanged += AllowedFeatureListEditor_DataContextChanged;
        }

        private void AllowedFeatureListEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // For any other DataContext type, the list and subscriptions stay as they are.
            if (DataContext is AllowedFeaturesLinks)
            {
                UpdateFeatureViewModels();
                LicenseFile.PropertyChanged += LicenseFile_PropertyChanged;
            }
        }

        private void LicenseFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other LicenseFile property leave the list untouched.
            if(e.PropertyName =="LicenseCreationData")
            {
                UpdateFeatureViewModels();
            }
        }

        public ObservableCollection<FeatureViewModel> FeatureViewModels
        {
            get { return _featureViewModels; }
            set
            {
                // This is a reference comparison, so assigning the same instance raises no
                // notification.
                if (_featureViewModels != value)
                {
                    _featureViewModels = value;
                    DoPropertyChanged(FeatureViewModelsPropertyName);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
