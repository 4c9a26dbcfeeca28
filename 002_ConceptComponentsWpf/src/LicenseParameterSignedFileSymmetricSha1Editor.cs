/*
 * Editor for a LicenseParameterSignedFileSymmetricSha1 whose one command saves the parameter's
 * signed license to a .cxml file and tells the user whether ExportToFileAndCheck succeeded. The
 * parameter comes from DataContext through an as cast, so it is null for any other context type.
 * The command is created lazily on first read. Its availability check cancels it unless the
 * context, its signed license and its symmetric key are all present.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Utils.Wpf;
using Concept.Utils;

namespace Concept.Components.Wpf
{    
    [Concept.Model.ConceptViewAttribute(typeof(LicenseParameterSignedFileSymmetricSha1))]
    public class LicenseParameterSignedFileSymmetricSha1Editor : ContentControl
    {
        static LicenseParameterSignedFileSymmetricSha1Editor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LicenseParameterSignedFileSymmetricSha1Editor), new FrameworkPropertyMetadata(typeof(LicenseParameterSignedFileSymmetricSha1Editor)));
        }
        
        private WpfCommand _commandExportAndTest;

        private LicenseParameterSignedFileSymmetricSha1 LicenseParameterSignedFileSymmetricSha1
        {
            get { return DataContext as LicenseParameterSignedFileSymmetricSha1; }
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
                            // The format fills both slots with the extension, giving License File
                            // (*.cxml)|*.cxml, so only .cxml files are listed.
                            dialog.Filter = string.Format("License File (*{0})|*{0}", ".cxml");
                            // DefaultExt makes the dialog append .cxml when the user types a name
                            // with no extension, so MyLicense becomes MyLicense.cxml.
                            dialog.DefaultExt = ".cxml";
                            dialog.InitialDirectory = ConceptUtilsUtils.ApplicationDataPath;
                            // The suggested name comes from the signed license, not from the
                            // parameter itself.
                            dialog.FileName = LicenseParameterSignedFileSymmetricSha1.SignedLicense.Name;
                            if(dialog.ShowDialog() == true)
                            {
                                // A true result shows an information message and false shows a
                                // warning; nothing is shown when the dialog is cancelled.
                                if (LicenseParameterSignedFileSymmetricSha1.SignedLicense.ExportToFileAndCheck(dialog.FileName))
                                {
                                    ConceptMessage.ShowInformation(Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricSha1Editor.LicenseExportedCorrectly", "The License has been exported corretly."), Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricSha1Editor.LicenseExported", "License Exported"));
                                }
                                else
                                {
                                    ConceptMessage.ShowWarning(Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricSha1Editor.LicenseExportingError", "There was an error while exporting the license!"), Intl.Text("Concept.Components.Wpf.LicenseParameterSignedFileAsymmetricSha1Editor.LicenseExported", "License Exported"));
                                }
                            }
                        };
                    _commandExportAndTest.CanExecuteChecking += (sender, e) =>
                        { 
                            e.Cancel = LicenseParameterSignedFileSymmetricSha1 == null || LicenseParameterSignedFileSymmetricSha1.SignedLicense == null || LicenseParameterSignedFileSymmetricSha1.SignedLicenseFileSymmetricSha1.SymmetricKey == null; 
                        };
                }
                return _commandExportAndTest;
            }
        }
    }
}
