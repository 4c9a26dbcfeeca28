/*
 * Editor for a LicenseParameterSignedFileAsymmetric that offers one command: it saves the signed
 * license to a .lic file the user picks and reports whether ExportToFileAndCheck succeeded. The
 * parameter is read from DataContext on every use, so the command follows the current context and
 * sees null when the context is another type. The command is built on first access. Its
 * availability check cancels it unless the context, its signed license and both RSA keys are
 * present.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;
using Concept.Utils;

namespace Concept.Components.Wpf
{
    [Concept.Model.ConceptViewAttribute(typeof(LicenseParameterSignedFileAsymmetric))]
    public class LicenseParameterSignedFileAsymmetricEditor : ContentControl
    {
        static LicenseParameterSignedFileAsymmetricEditor()
        {            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LicenseParameterSignedFileAsymmetricEditor), new FrameworkPropertyMetadata(typeof(LicenseParameterSignedFileAsymmetricEditor)));
        }
        
        private WpfCommand _commandExportAndTest;

        private LicenseParameterSignedFileAsymmetric LicenseParameterSignedFileAsymmetric
        {
            // The as cast returns null instead of throwing when the DataContext is of any other
            // type.
            get { return DataContext as LicenseParameterSignedFileAsymmetric; }
        }

        public WpfCommand CommandExportAndTest
        {
            get
            {
                if(_commandExportAndTest==null)
                {
                    _commandExportAndTest = new WpfCommand();
                    _commandExportAndTest.Executed += (sender, e) =>
                        {
                            var dialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                            dialog.Filter = "License (*.lic)|*.lic";
                            // The dialog opens in the application data folder, with the
                            // parameter's name as the suggested file name.
                            dialog.InitialDirectory = ConceptUtilsUtils.ApplicationDataPath;
                            dialog.FileName = LicenseParameterSignedFileAsymmetric.Name;
                            // ShowDialog returns a nullable bool, so comparing with true treats
                            // both cancel (false) and null as no action.
                            if(dialog.ShowDialog()== true)
                            {
                                // Exporting and checking report one combined result: true shows an
                                // information message and false a warning, both under the same
                                // title.
                                if (LicenseParameterSignedFileAsymmetric.SignedLicense.ExportToFileAndCheck(dialog.FileName))
                                {
                                    ConceptMessage.ShowInformation(Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExportedCorrectly", "The License has been exported corretly."), Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExported", "License Exported"));
                                }
                                else
                                {
                                    ConceptMessage.ShowWarning(Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExportingError", "There was an error while exporting the license!"), Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExported", "License Exported"));
                                }
                            }
                        };
                    _commandExportAndTest.CanExecuteChecking += (sender, e) => { e.Cancel = LicenseParameterSignedFileAsymmetric == null || LicenseParameterSignedFileAsymmetric.SignedLicense == null || LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPrivateKey == null || LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPublicKey == null; };
                }
                return _commandExportAndTest;
            }
        }
    }
}
