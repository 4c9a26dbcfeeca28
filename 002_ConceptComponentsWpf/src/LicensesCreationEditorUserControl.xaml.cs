/*
 * Code-behind for an editor bound to a LicenseParameterSignedFileAsymmetric. Its one lazily built
 * command saves the parameter's SignedLicenseFileAsymmetric to a .cxml file, verifies it through
 * ExportToFileAndCheck, and shows the result in a message box. The command is held back while the
 * parameter, that signed file, or either RSA key is missing.
 */
using Concept.Utils;
using Concept.Utils.Wpf;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.Win32;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Interaction logic for LicensesCreationEditorUserControl.xaml
    /// </summary>
    public partial class LicensesCreationEditorUserControl : UserControl
    {
        private WpfCommand _commandExportAndTest;

        public LicensesCreationEditorUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the DataContext as the asymmetric parameter and yields null for any other object.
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
                            var initialDir = ConceptUtilsUtils.ApplicationDataPath;

                            var dialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
                            // The format produces the filter "License File (*.cxml)|*.cxml".
                            // DefaultExt on the next line adds .cxml to bare names.
                            dialog.Filter = string.Format("License File (*{0})|*{0}", ".cxml");
                            dialog.DefaultExt = ".cxml";
                            dialog.InitialDirectory = initialDir;
                            // Unlike the other asymmetric editor, both the name and the export go
                            // through SignedLicenseFileAsymmetric rather than SignedLicense.
                            dialog.FileName = LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.Name;

                            var result = dialog.ShowDialog();
                            if (result == true)
                            {
                                // A true result shows an information message and a false result
                                // shows a warning under the same title key.
                                if (LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.ExportToFileAndCheck(dialog.FileName))
                                    ConceptMessage.ShowInformation(Intl.Text("LicenseExportedCorrectly", "The License has been exported corretly."), Intl.Text("LicenseExported", "License Exported"));
                                else
                                    ConceptMessage.ShowWarning(Intl.Text("LicenseExportingError", "There was an error while exporting the license!"), Intl.Text("LicenseExported", "License Exported"));
                            }
                        };

                    // Cancel becomes true when the parameter, its SignedLicenseFileAsymmetric, or
                    // either RSA key is null. Each check runs only after the objects before it in
                    // the chain were found non-null.
                    _commandExportAndTest.CanExecuteChecking += (sender, e) => e.Cancel = LicenseParameterSignedFileAsymmetric == null || LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric == null || LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPrivateKey == null || LicenseParameterSignedFileAsymmetric.SignedLicenseFileAsymmetric.RsaPublicKey == null;
                }

                return _commandExportAndTest;
            }
        }
    }
}
