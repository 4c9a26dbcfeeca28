/*
 * Edits which features an AllowedFeaturesLinks object allows, and exposes a FeatureViewModels
 * collection for the template to bind to. When the DataContext becomes an AllowedFeaturesLinks,
 * the list is rebuilt through UpdateFeatureViewModels. The editor then starts listening to
 * LicenseFile and rebuilds the list again whenever LicenseCreationData changes. FeatureViewModels
 * raises PropertyChanged only when a different collection instance is assigned, so replacing the
 * collection refreshes bindings, while edits inside it rely on the collection's own notifications.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;
using Concept.Utils;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Concept.Components.Wpf
{
    [Concept.Model.ConceptViewAttribute(typeof(AllowedFeaturesLinks))]
    public partial class AllowedFeatureLinksEditor : ContentControl, INotifyPropertyChanged
    {
        static AllowedFeatureLinksEditor()
        {
            // Pointing the default style key at this type makes WPF look up a theme style keyed by
            // AllowedFeatureLinksEditor instead of reusing ContentControl's style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AllowedFeatureLinksEditor), new FrameworkPropertyMetadata(typeof(AllowedFeatureLinksEditor)));
        }

        public AllowedFeatureLinksEditor()
        {
            FeatureViewModels = new ObservableCollection<FeatureViewModel>();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(AllowedFeatureListEditor_DataContextChanged);
        }

        void AllowedFeatureListEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext, including null, leaves the list and the subscriptions as they
            // are.
            if( this.DataContext is AllowedFeaturesLinks )
            {
                UpdateFeatureViewModels();
                LicenseFile.PropertyChanged += new PropertyChangedEventHandler(LicenseFile_PropertyChanged);
            }
        }

        void LicenseFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "LicenseCreationData")
            {
                UpdateFeatureViewModels();
            }
        }

        private const string FeatureViewModelsPropertyName = "FeatureViewModels";
        private ObservableCollection<FeatureViewModel> _featureViewModels;
        public ObservableCollection<FeatureViewModel> FeatureViewModels
        {
            get { return _featureViewModels; }
            set { if(_featureViewModels != value) { _featureViewModels = value; DoPropertyChanged(FeatureViewModelsPropertyName); } }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void DoPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
