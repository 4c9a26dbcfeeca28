/*
 * Code-behind for an editor bound to a LicenseParameterSignedFileSymmetricSha1. It exposes one
 * lazily built command that saves the parameter's signed license to a .cxml file with
 * ExportToFileAndCheck and reports success or failure in a message box. The command is held back
 * until the parameter, its signed license and its symmetric key all exist.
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
    /// Interaction logic for LicenseParameterSignedFileSymmetricSha1EditorUserControl.xaml
    /// </summary>
    public partial class LicenseParameterSignedFileSymmetricSha1EditorUserControl : UserControl
    {
        private WpfCommand _commandExportAndTest;

        public LicenseParameterSignedFileSymmetricSha1EditorUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null when the DataContext is not this parameter type, which the
        /// CanExecuteChecking guard checks first.
        /// </summary>
        private LicenseParameterSignedFileSymmetricSha1 LicenseParameterSignedFileSymmetricSha1
        {
            get
            {
                return DataContext as LicenseParameterSignedFileSymmetricSha1;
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
                            // With ".cxml" inserted into both placeholders, the filter becomes
                            // "License File (*.cxml)|*.cxml".
                            dialog.Filter = string.Format("License File (*{0})|*{0}", ".cxml");
                            // DefaultExt makes the dialog add .cxml when the user types a name
                            // without an extension.
                            dialog.DefaultExt = ".cxml";
                            dialog.InitialDirectory = initialDir;
                            // The suggested file name here is SignedLicense.Name, not the
                            // parameter's own Name.
                            dialog.FileName = LicenseParameterSignedFileSymmetricSha1.SignedLicense.Name;

                            var result = dialog.ShowDialog();
                            if (result == true)
                            {
                                // True from ExportToFileAndCheck shows an information message and
                                // false shows a warning. Both use the short Intl keys and share
                                // one title.
                                if (LicenseParameterSignedFileSymmetricSha1.SignedLicense.ExportToFileAndCheck(dialog.FileName))
                                    ConceptMessage.ShowInformation(Intl.Text("LicenseExportedCorrectly", "The License has been exported corretly."), Intl.Text("LicenseExported", "License Exported"));
                                else
                                    ConceptMessage.ShowWarning(Intl.Text("LicenseExportingError", "There was an error while exporting the license!"), Intl.Text("LicenseExported", "License Exported"));
                            }
                        };

                    // Cancel becomes true when the parameter, its SignedLicense, or the
                    // SymmetricKey on SignedLicenseFileSymmetricSha1 is null. Short-circuiting
                    // keeps later checks from running once the parameter is null.
                    _commandExportAndTest.CanExecuteChecking += (sender, e) => e.Cancel = LicenseParameterSignedFileSymmetricSha1 == null || LicenseParameterSignedFileSymmetricSha1.SignedLicense == null || LicenseParameterSignedFileSymmetricSha1.SignedLicenseFileSymmetricSha1.SymmetricKey == null;
                }

                return _commandExportAndTest;
            }
        }
    }
}
