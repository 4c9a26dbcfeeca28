/*
 * Editor view for license creation, working on an asymmetric signed-file license parameter in the
 * DataContext. Its one command saves that parameter's SignedLicenseFileAsymmetric to a chosen
 * .cxml file through ExportToFileAndCheck, and shows a localized success or warning message. The
 * command's availability check requires the parameter, its signed file and both RSA keys.
 */
using System.Windows.Controls;
using Microsoft.Win32;
using Concept.Utils.Wpf;
using Concept.Utils;
using System.IO;
using System.Windows;

namespace Concept.Components.Wpf
{
    public partial class LicensesCreationEditorUserControl : UserControl
    {
        public LicensesCreationEditorUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is missing or is not this parameter type; the availability
        /// check depends on that.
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
        public WpfCommand CommandExportAndTest
        {
            get
            {
                if (_commandExportAndTest == null)
                {
                    // Created on first read and cached, so each binding gets the same command.
                    _commandExportAndTest = new WpfCommand();
                    _commandExportAndTest.Executed += (sender, e) =>
                    {
                        var fileDialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                        // Gives the filter License File (*.cxml)|*.cxml. DefaultExt adds .cxml to
                        // a name typed without an extension.
                        fileDialog.Filter = string.Format("License File (*{0})|*{0}", ".cxml");
                        fileDialog.DefaultExt = ".cxml";
                        fileDialog.InitialDirectory = ConceptUtilsUtils.ApplicationDataPath;
                        // The proposed file name is the signed file's own Name, inside the
                        // application data folder.
                        fileDialog.FileName = this.LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.Name;

                        if (fileDialog.ShowDialog() == true)
                        {
                            // The cast lets the export be called as a SignedLicenseFile; its
                            // boolean result selects the information or the warning message.
                            if (((SignedLicenseFile)this.LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric).ExportToFileAndCheck(fileDialog.FileName))
                            {
                                ConceptMessage.ShowInformation(Utils.Intl.Text("Concept.Components.Wpf.LicensesCreationEditorUserControl.LicenseExportedCorrectly", "The License has been exported corretly."),
                                    Utils.Intl.Text("Concept.Components.Wpf.LicensesCreationEditorUserControl.LicenseExported", "License Exported"));
                            }
                            else
                            {
                                ConceptMessage.ShowWarning(Utils.Intl.Text("Concept.Components.Wpf.LicensesCreationEditorUserControl.LicenseExportingError", "There was an error while exporting the license!"),
                                    Utils.Intl.Text("Concept.Components.Wpf.LicensesCreationEditorUserControl.LicenseExported", "License Exported"));
                            }
                        }
                    };
                    // Cancel is set when there is no parameter, when it has no
                    // SignedLicenseFileAsymmetric, or when either the private or the public RSA
                    // key of that file is null.
                    _commandExportAndTest.CanExecuteChecking += (sender, e) => e.Cancel = this.LicenseParameterSignedFileAsymmetric == null || this.LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric == null || this.LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPrivateKey == null || this.LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPublicKey == null;
                }

                return _commandExportAndTest;
            }
        }
        #endregion
    }
}
