using Concept.Model;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// The part of the user control that finds the edited licence file and lists its features.
    /// </summary>
    public partial class AllowedFeatureLinksEditorUserControl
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
            AllowedFeatureLinksEditor.FillFeatureViewModels(FeatureViewModels, (AllowedFeaturesLinks)DataContext);
        }
    }
}
