/*
 * Editor for a LicenseParameterSignedFileAsymmetric bound as DataContext. Its single command saves
 * the parameter's signed license to a .lic file and shows a message box saying whether
 * ExportToFileAndCheck succeeded. A CanExecuteChecking handler inspects the current DataContext
 * and its RSA keys on each check, so the control keeps no license state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Model;

namespace Concept.Components.Wpf
{
    [ConceptView(typeof(LicenseParameterSignedFileAsymmetric))]
    public class LicenseParameterSignedFileAsymmetricEditor : ContentControl
    {
        static LicenseParameterSignedFileAsymmetricEditor()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LicenseParameterSignedFileAsymmetricEditor), new FrameworkPropertyMetadata(typeof(LicenseParameterSignedFileAsymmetricEditor)));
        }
        
		/// <summary>
		/// Returns null when the DataContext is absent or of another type; the can-execute check
		/// tests for this.
		/// </summary>
		private LicenseParameterSignedFileAsymmetric LicenseParameterSignedFileAsymmetric
		{
			get { return this.DataContext as LicenseParameterSignedFileAsymmetric;}
		}

        /// <summary>
        /// Built once on first access, so the Executed and CanExecuteChecking handlers are attached
        /// exactly once.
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
                        // The dialog opens in the application data folder, lists only .lic files,
                        // and suggests the parameter's Name as the file name.
                        var dialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                        dialog.Filter = "License (*.lic)|*.lic";
                        dialog.InitialDirectory = ConceptUtilsUtils.ApplicationDataPath;                        
                        dialog.FileName = LicenseParameterSignedFileAsymmetric.Name;
                        
                        if (dialog.ShowDialog() == true)
                        {
                            // The parameter is cast to LicenseParameterSignedFile to reach
                            // SignedLicense. A true result shows an information message and false
                            // shows a warning, both under the same title.
                            if (((LicenseParameterSignedFile)LicenseParameterSignedFileAsymmetric).SignedLicense.ExportToFileAndCheck(dialog.FileName))
                                ConceptMessage.ShowInformation(
                                    Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExportedCorrectly", "The License has been exported corretly."),
                                    Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExported", "License Exported"));
                            else
                                ConceptMessage.ShowWarning(
                                    Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExportingError", "There was an error while exporting the license!"),
                                    Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExported", "License Exported"));
                        }
                    };

                        // Sets e.Cancel to true when there is no bound parameter, no signed
                        // license, or a missing private or public RSA key. The || chain stops at
                        // the first true test, so later tests never dereference a null parameter.
                        _commandExportAndTest.CanExecuteChecking += (sender, e) =>
                            e.Cancel = 
                            LicenseParameterSignedFileAsymmetric == null || 
                            ((LicenseParameterSignedFile)LicenseParameterSignedFileAsymmetric).SignedLicense == null ||
                            LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPrivateKey == null ||
                            LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPublicKey == null;
                };

                return _commandExportAndTest;
            }
        }
    }
}
