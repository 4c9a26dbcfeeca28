/*
 * Editor view for a symmetric SHA-1 signed-file license parameter taken from the DataContext. Its
 * one command asks for a .cxml target file, exports the parameter's signed license there through
 * ExportToFileAndCheck, and shows a localized information or warning message depending on the
 * result. The command's availability check requires the parameter, its signed license and its
 * symmetric key.
 */
using System.Windows.Controls;
using Microsoft.Win32;
using Concept.Utils.Wpf;
using Concept.Utils;
using System.IO;
using System.Windows;
using System.Security.Cryptography;

namespace Concept.Components.Wpf
{
    public partial class LicenseParameterSignedFileSymmetricSha1EditorUserControl : UserControl
    {
        public LicenseParameterSignedFileSymmetricSha1EditorUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is missing or of another type, which the availability check
        /// tests first.
        /// </summary>
        private LicenseParameterSignedFileSymmetricSha1 LicenseParameterSignedFileSymmetricSha1
        {
            get
            {
                return this.DataContext as LicenseParameterSignedFileSymmetricSha1;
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
                    // Built lazily on first read and cached, so bindings share one command
                    // instance.
                    _commandExportAndTest = new WpfCommand();
                    _commandExportAndTest.Executed += (sender, e) =>
                    {
                        var fileDialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                        // The format produces the filter License File (*.cxml)|*.cxml. DefaultExt
                        // appends .cxml when the user types a name without an extension.
                        fileDialog.Filter = string.Format("License File (*{0})|*{0}", ".cxml");
                        fileDialog.DefaultExt = ".cxml";
                        fileDialog.InitialDirectory = ConceptUtilsUtils.ApplicationDataPath;
                        // Proposes the signed license's own Name as the file name, in the
                        // application data folder.
                        fileDialog.FileName = this.LicenseParameterSignedFileSymmetricSha1.SignedLicense.Name;

                        if (fileDialog.ShowDialog() == true)
                        {
                            // The boolean result of ExportToFileAndCheck chooses the information
                            // or the warning message; a cancelled dialog skips the export
                            // entirely.
                            if (this.LicenseParameterSignedFileSymmetricSha1.SignedLicense.ExportToFileAndCheck(fileDialog.FileName))
                            {
                                ConceptMessage.ShowInformation(Utils.Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileSymmetricSha1EditorUserControl.LicenseExportedCorrectly", "The License has been exported corretly."),
                                    Utils.Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileSymmetricSha1EditorUserControl.LicenseExported", "License Exported"));
                            }
                            else
                            {
                                ConceptMessage.ShowWarning(Utils.Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileSymmetricSha1EditorUserControl.LicenseExportingError", "There was an error while exporting the license!"),
                                    Utils.Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileSymmetricSha1EditorUserControl.LicenseExported", "License Exported"));
                            }
                        }
                    };
                    // Cancel is set when the DataContext holds no such parameter, when its
                    // SignedLicense is null, or when the SymmetricKey of its
                    // SignedLicenseFileSymmetricSha1 is null.
                    _commandExportAndTest.CanExecuteChecking += (sender, e) => e.Cancel = this.LicenseParameterSignedFileSymmetricSha1 == null || this.LicenseParameterSignedFileSymmetricSha1.SignedLicense == null || this.LicenseParameterSignedFileSymmetricSha1.SignedLicenseFileSymmetricSha1.SymmetricKey == null;
                }

                return _commandExportAndTest;
            }
        }
        #endregion
    }
}
