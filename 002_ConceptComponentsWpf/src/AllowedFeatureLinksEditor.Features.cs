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

        /// <summary>
        /// Rebuilds one view model per feature available in the licence creation data, each
        /// toggling its own link in the edited AllowedFeaturesLinks.
        /// </summary>
        private void UpdateFeatureViewModels()
        {
            FeatureViewModels.Clear();
            if (LicenseFile != null && LicenseFile.LicenseCreationData != null)
            {
                foreach (Feature feature in LicenseFile.LicenseCreationData.AvailableFeatures)
                {
                    FeatureViewModels.Add(new FeatureViewModel(feature, (AllowedFeaturesLinks)DataContext));
                }
            }
        }
    }
}
