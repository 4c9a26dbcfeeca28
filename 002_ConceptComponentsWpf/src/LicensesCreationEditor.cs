/*
 * Control registered as the view for Licenses objects. It offers a command that writes an
 * asymmetric signed license file to a .cxml path the user chooses and reports whether
 * ExportToFileAndCheck succeeded. Its accessor reads DataContext as a
 * LicenseParameterSignedFileAsymmetric, which gives null for a context of any other type. The
 * command checks that value each time it is asked whether it can run. Both the suggested name and
 * the export use SignedLicenseFileAsymmetric.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;
using Concept.Utils;

namespace Concept.Components.Wpf
{
    [Concept.Model.ConceptViewAttribute(typeof(Licenses))]
    public class LicensesCreationEditor : ContentControl
    {
        static LicensesCreationEditor()
        {            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LicensesCreationEditor), new FrameworkPropertyMetadata(typeof(LicensesCreationEditor)));
        }

        private WpfCommand _commandExportAndTest;
        
        private LicenseParameterSignedFileAsymmetric LicenseParameterSignedFileAsymmetric
        {
            // Evaluated on every access, so the command always works on the current DataContext.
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
                            dialog.Filter = string.Format("License File (*.{0})|*.{0}", ".cxml");
                            // DefaultExt is appended when the user enters a name without an
                            // extension.
                            dialog.DefaultExt = ".cxml";
                            dialog.InitialDirectory = ConceptUtilsUtils.ApplicationDataPath;
                            // The dialog starts in the application data folder with the signed
                            // file's name suggested.
                            dialog.FileName = LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.Name;
                            if(dialog.ShowDialog() == true)
                            {
                                if (LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.ExportToFileAndCheck(dialog.FileName))
                                {
                                    ConceptMessage.ShowInformation(Intl.Text("Concept.Components.Wpf.LicensesCreationEditor.LicenseExportedCorrectly", "The License has been exported corretly."), Intl.Text("Concept.Components.Wpf.LicensesCreationEditor.LicenseExported", "License Exported"));
                                }
                                else
                                {
                                    ConceptMessage.ShowWarning(Intl.Text("Concept.Components.Wpf.LicensesCreationEditor.LicenseExportingError", "There was an error while exporting the license!"), Intl.Text("Concept.Components.Wpf.LicensesCreationEditor.LicenseExported", "License Exported"));
                                }
                            }
                        };
                    // Cancel is set when the context is missing, has no signed file, or lacks
                    // either RSA key. Each test runs only after the previous value proved
                    // non-null, so the chain itself never dereferences null.
                    _commandExportAndTest.CanExecuteChecking += (sender, e) => { e.Cancel = LicenseParameterSignedFileAsymmetric == null || LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric == null || LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPrivateKey == null || LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPublicKey == null; };
                }
                return _commandExportAndTest;
            }
        }
    }
}
