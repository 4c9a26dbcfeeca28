/*
 * Editor registered through ConceptView for Licenses. It exposes a command that saves the
 * SignedLicenseFileAsymmetric of a LicenseParameterSignedFileAsymmetric found in the DataContext
 * to a Concept XML file, then reports whether ExportToFileAndCheck succeeded. The file name and
 * the export call both go straight to SignedLicenseFileAsymmetric, with no cast through
 * LicenseParameterSignedFile. The DataContext is read again on every use instead of being cached.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Model;

namespace Concept.Components.Wpf
{
    [ConceptView(typeof(Licenses))]
    public class LicensesCreationEditor : ContentControl
    {
        static LicensesCreationEditor()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LicensesCreationEditor), new FrameworkPropertyMetadata(typeof(LicensesCreationEditor)));
        }
        
		/// <summary>
		/// The as-cast yields null for any DataContext not of this type, and the can-execute check
		/// then sets e.Cancel.
		/// </summary>
		private LicenseParameterSignedFileAsymmetric LicenseParameterSignedFileAsymmetric
		{
			get { return this.DataContext as LicenseParameterSignedFileAsymmetric;}
		}

        /// <summary>
        /// Built on first access only, so its handlers are attached once.
        /// </summary>
        private WpfCommand _commandExportAndTest;
        public WpfCommand CommandExportAndTest
        {
            get
            {
                if (_commandExportAndTest == null)
                {
                    _commandExportAndTest = new WpfCommand();
                    _commandExportAndTest.Executed += (sender, e) =>
                    {
                        // The dialog opens in the application data folder and filters on the
                        // Concept XML extension, which is also the default extension.
                        var dialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                        dialog.Filter = "License File (*" + ConceptUtilsUtils.ConceptXmlExtension + ")|*" + ConceptUtilsUtils.ConceptXmlExtension;
                        dialog.DefaultExt = ConceptUtilsUtils.ConceptXmlExtension;
                        dialog.InitialDirectory = ConceptUtilsUtils.ApplicationDataPath;                        
                        // Suggests the signed license file's Name as the file name.
                        dialog.FileName = LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.Name;

                        if (dialog.ShowDialog() == true)
                        {
                            // Shows an information message when the export and its check succeed,
                            // and a warning otherwise, both under the same title.
                            if (LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.ExportToFileAndCheck(dialog.FileName))
                                ConceptMessage.ShowInformation(
                                    Intl.Text("LicenseExportedCorrectly", "The License has been exported corretly."),
                                    Intl.Text("LicenseExported", "License Exported"));
                            else
                                ConceptMessage.ShowWarning(
                                    Intl.Text("LicenseExportingError", "There was an error while exporting the license!"),
                                    Intl.Text("LicenseExported", "License Exported"));
                        }
                    };

                    // Unlike the other editors, this also checks SignedLicenseFileAsymmetric
                    // itself for null before reading its RSA keys; any null sets e.Cancel to true.
                    _commandExportAndTest.CanExecuteChecking += (sender, e) =>
                        e.Cancel =
                        LicenseParameterSignedFileAsymmetric == null ||
                        LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric == null || 
                        LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPrivateKey == null ||
                        LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPublicKey == null;
                };

                return _commandExportAndTest;
            }
        }
    }
}
