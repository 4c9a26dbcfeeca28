using System.Collections.ObjectModel;
using Concept.Model;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// The part of the editor that finds the edited licence file and lists its features.
    /// </summary>
    public partial class AllowedFeatureLinksEditor
    {
        /// <summary>
        /// The signed licence file that holds the edited AllowedFeaturesLinks.
        /// </summary>
        private SignedLicenseFile LicenseFile
        {
            get { return ((AllowedFeaturesLinks)DataContext).FindContainerOfType<SignedLicenseFile>(); }
        }

        private void UpdateFeatureViewModels()
        {
            FillFeatureViewModels(FeatureViewModels, (AllowedFeaturesLinks)DataContext);
        }

        /// <summary>
        /// Rebuilds one view model per feature available in the licence creation data of the
        /// licence file holding links, each toggling its own link in links. Shared with
        /// AllowedFeatureLinksEditorUserControl.
        /// </summary>
        internal static void FillFeatureViewModels(ObservableCollection<FeatureViewModel> featureViewModels, AllowedFeaturesLinks links)
        {
            featureViewModels.Clear();
            SignedLicenseFile licenseFile = links.FindContainerOfType<SignedLicenseFile>();
            if (licenseFile != null && licenseFile.LicenseCreationData != null)
            {
                foreach (Feature feature in licenseFile.LicenseCreationData.AvailableFeatures)
                {
                    featureViewModels.Add(new FeatureViewModel(feature, links));
                }
            }
        }
    }
}
