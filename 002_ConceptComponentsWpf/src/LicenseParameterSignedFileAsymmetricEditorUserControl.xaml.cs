/*
 * Code-behind for an editor whose DataContext is a LicenseParameterSignedFileAsymmetric. It
 * exposes one lazily built command that asks for a .lic path, exports the signed license there
 * with ExportToFileAndCheck, and reports the outcome in a message box. The command is held back
 * until the parameter, its signed license and both RSA keys are present.
 */
using Concept.Utils;
using Concept.Utils.Wpf;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Interaction logic for LicenseParameterSignedFileAsymmetricEditorUserControl.xaml
    /// </summary>
    public partial class LicenseParameterSignedFileAsymmetricEditorUserControl : UserControl
    {
        private WpfCommand _commandExportAndTest;

        public LicenseParameterSignedFileAsymmetricEditorUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null when the DataContext is missing or of another type. The CanExecuteChecking
        /// guard tests for this before Executed dereferences the parameter.
        /// </summary>
        private LicenseParameterSignedFileAsymmetric LicenseParameterSignedFileAsymmetric
        {
            get
            {
                return DataContext as LicenseParameterSignedFileAsymmetric;
            }
        }

        public WpfCommand CommandExportAndTest
        {
            get
            {
                if (_commandExportAndTest == null)
                {
                    _commandExportAndTest = new WpfCommand();
                    _commandExportAndTest.Executed += (sender, e) =>
                        {
                            var dialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                            dialog.Filter = "License (*.lic)|*.lic";
                            dialog.InitialDirectory = ConceptUtilsUtils.ApplicationDataPath;
                            // The suggested file name comes from the parameter's own Name, and the
                            // dialog opens in the application data folder.
                            dialog.FileName = LicenseParameterSignedFileAsymmetric.Name;

                            var result = dialog.ShowDialog();
                            if (result == true)
                            {
                                // ExportToFileAndCheck returns a bool. True shows an information
                                // message and false shows a warning, and both messages use the
                                // same title key.
                                if (LicenseParameterSignedFileAsymmetric.SignedLicense.ExportToFileAndCheck(dialog.FileName))
                                    ConceptMessage.ShowInformation(Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExportedCorrectly", "The License has been exported corretly."), Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExported", "License Exported"));
                                else
                                    ConceptMessage.ShowWarning(Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExportingError", "There was an error while exporting the license!"), Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExported", "License Exported"));
                            }
                        };

                    // Cancel becomes true when there is no parameter in the DataContext, no
                    // SignedLicense, or a null RSA private or public key. The || chain
                    // short-circuits, so the parameter's members are read only after the parameter
                    // is found non-null.
                    _commandExportAndTest.CanExecuteChecking += (sender, e) => e.Cancel = LicenseParameterSignedFileAsymmetric == null || LicenseParameterSignedFileAsymmetric.SignedLicense == null || LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPrivateKey == null || LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPublicKey == null;
                }

                return _commandExportAndTest;
            }
        }
    }
}
