/*
 * Editor view for an asymmetric signed-file license parameter taken from the DataContext. Its one
 * command asks for a .lic target file, exports the parameter's signed license there through
 * ExportToFileAndCheck, and reports the outcome in a localized message box. The command's
 * availability check guards against a missing parameter, a missing signed license or a missing RSA
 * key.
 */
using System.Windows.Controls;
using Microsoft.Win32;
using Concept.Utils.Wpf;
using Concept.Utils;
using System.Windows;
using System.Security.Cryptography;

namespace Concept.Components.Wpf
{
    public partial class LicenseParameterSignedFileAsymmetricEditorUserControl : UserControl
    {
        public LicenseParameterSignedFileAsymmetricEditorUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Null whenever the DataContext is missing or of another type; the command's availability
        /// check relies on this.
        /// </summary>
        private LicenseParameterSignedFileAsymmetric LicenseParameterSignedFileAsymmetric
        {
            get
            {
                return this.DataContext as LicenseParameterSignedFileAsymmetric;
            }
        }

        #region CommandExportAndTest
        private WpfCommand _commandExportAndTest;
        /// <summary>
        /// Created on first read and cached, so all bindings share one instance and one Executed
        /// handler.
        /// </summary>
        public WpfCommand CommandExportAndTest
        {
            get
            {
                if (_commandExportAndTest == null)
                {
                    _commandExportAndTest = new WpfCommand();
                    _commandExportAndTest.Executed += (sender, e) =>
                    {
                        var fileDialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                        fileDialog.Filter = "License (*.lic)|*.lic";
                        fileDialog.InitialDirectory = ConceptUtilsUtils.ApplicationDataPath;
                        // The save dialog opens in the application data folder and proposes the
                        // parameter's Name as the file name.
                        fileDialog.FileName = this.LicenseParameterSignedFileAsymmetric.Name;

                        if (fileDialog.ShowDialog() == true)
                        {
                            // The boolean result of the export decides between an information box
                            // and a warning box. Each Intl.Text call pairs a resource key with its
                            // English fallback text. If the dialog is cancelled, nothing is
                            // exported.
                            if (this.LicenseParameterSignedFileAsymmetric.SignedLicense.ExportToFileAndCheck(fileDialog.FileName))
                            {
                                ConceptMessage.ShowInformation(Utils.Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExportedCorrectly", "The License has been exported corretly."),
                                    Utils.Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExported", "License Exported"));
                            }
                            else
                            {
                                ConceptMessage.ShowWarning(Utils.Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExportingError", "There was an error while exporting the license!"),
                                    Utils.Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricEditor.LicenseExported", "License Exported"));
                            }
                        }
                    };
                    // Cancel is set when the DataContext holds no such parameter, when it has no
                    // SignedLicense, or when either the private or the public RSA key of its
                    // SignedLicenseFileAsymmetric is null.
                    _commandExportAndTest.CanExecuteChecking += (sender, e) => e.Cancel = this.LicenseParameterSignedFileAsymmetric == null || this.LicenseParameterSignedFileAsymmetric.SignedLicense == null || this.LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPrivateKey == null || this.LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPublicKey == null;
                }

                return _commandExportAndTest;
            }
        }
        #endregion
    }
}
