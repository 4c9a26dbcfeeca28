/*
 * Editor control for AllowedFeaturesLinks objects that exposes a bindable collection of
 * FeatureViewModel items. When the DataContext becomes an AllowedFeaturesLinks, it rebuilds that
 * collection through UpdateFeatureViewModels and then listens to LicenseFile, so a later change to
 * its LicenseCreationData property rebuilds it again. FeatureViewModels raises PropertyChanged
 * only when the collection reference is replaced; changes inside the ObservableCollection are
 * reported by the collection itself.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Model;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Concept.Components.Wpf
{
	[ConceptView(typeof(AllowedFeaturesLinks))]
    public partial class AllowedFeatureLinksEditor : ContentControl, INotifyPropertyChanged
    {
        static AllowedFeatureLinksEditor()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AllowedFeatureLinksEditor), new FrameworkPropertyMetadata(typeof(AllowedFeatureLinksEditor)));
        }

        public AllowedFeatureLinksEditor()    : base()
        {
            // Starts with an empty collection so bindings have a non-null source before any
            // DataContext arrives.
            this.FeatureViewModels = new ObservableCollection<FeatureViewModel>();
            this.DataContextChanged += AllowedFeatureListEditor_DataContextChanged;
        }

        private void AllowedFeatureListEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext, including null, leaves the current collection and
            // subscriptions untouched.
            if (this.DataContext is AllowedFeaturesLinks)
            {
                UpdateFeatureViewModels();

                // The subscription is made after the first rebuild, so only later license changes
                // trigger further rebuilds.
                LicenseFile.PropertyChanged += LicenseFile_PropertyChanged;
            }
        }

        void LicenseFile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name is compared as an exact string; every other property change is
            // ignored.
            if (e.PropertyName == "LicenseCreationData")
                UpdateFeatureViewModels();                
        }

        private const string FeatureViewModelsPropertyName = "FeatureViewModels";

        private ObservableCollection<FeatureViewModel> _featureViewModels;
        public ObservableCollection<FeatureViewModel> FeatureViewModels
        {
            get
            {
                return _featureViewModels;
            }

            set
            {
                // Assigning the same instance does nothing and raises no notification.
                if(_featureViewModels == value)
                {
                    return;
                }

                _featureViewModels = value;
                DoPropertyChanged(FeatureViewModelsPropertyName);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event on the calling thread, with no dispatcher marshalling.
        /// </summary>
        private void DoPropertyChanged(string propertyName)
        {            
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
