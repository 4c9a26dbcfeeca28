/*
 * Editor for a LicenseParameterSignedFileSymmetricSha1 bound as DataContext. Its single command
 * exports the signed license to a file with the Concept XML extension and reports whether
 * ExportToFileAndCheck succeeded. A CanExecuteChecking handler sets e.Cancel unless a bound
 * parameter, its signed license and a symmetric key are all present.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Model;

namespace Concept.Components.Wpf
{
    [ConceptView(typeof(LicenseParameterSignedFileSymmetricSha1))]
    public class LicenseParameterSignedFileSymmetricSha1Editor : ContentControl
    {
        static LicenseParameterSignedFileSymmetricSha1Editor()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            //This style is defined in themes\generic.xaml
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LicenseParameterSignedFileSymmetricSha1Editor), new FrameworkPropertyMetadata(typeof(LicenseParameterSignedFileSymmetricSha1Editor)));
        }
        
        /// <summary>
        /// Returns null when the DataContext is absent or of another type.
        /// </summary>
        private LicenseParameterSignedFileSymmetricSha1 LicenseParameterSignedFileSymmetricSha1
		{
			get { return this.DataContext as LicenseParameterSignedFileSymmetricSha1;}
		}

        /// <summary>
        /// Created lazily, so the handlers are attached once and every binding shares the same
        /// command.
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
                        var dialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
						// Both the filter and the default extension come from ConceptXmlExtension,
						// whereas the asymmetric editor uses a .lic filter.
						dialog.Filter = "License File (*" + ConceptUtilsUtils.ConceptXmlExtension + ")|*" + ConceptUtilsUtils.ConceptXmlExtension;
						dialog.DefaultExt = ConceptUtilsUtils.ConceptXmlExtension;
                        dialog.InitialDirectory = ConceptUtilsUtils.ApplicationDataPath;
                        // The suggested file name is the signed license's Name, not the
                        // parameter's.
                        dialog.FileName = ((LicenseParameterSignedFile)LicenseParameterSignedFileSymmetricSha1).SignedLicense.Name;

                        if (dialog.ShowDialog() == true)
                        {
                            // A true result from the export-and-check call shows an information
                            // message and false shows a warning. The texts use short lookup keys
                            // with English fallbacks.
                            if (((LicenseParameterSignedFile)LicenseParameterSignedFileSymmetricSha1).SignedLicense.ExportToFileAndCheck(dialog.FileName))
                                ConceptMessage.ShowInformation(
                                    Intl.Text("LicenseExportedCorrectly", "The License has been exported corretly."),
                                    Intl.Text("LicenseExported", "License Exported"));
                            else
                                ConceptMessage.ShowWarning(
                                    Intl.Text("LicenseExportingError", "There was an error while exporting the license!"),
                                    Intl.Text("LicenseExported", "License Exported"));                           
                        }
                    };

                    // The || chain stops at the first true test, so the key is read only after
                    // both the parameter and its signed license are known to be non-null.
                    _commandExportAndTest.CanExecuteChecking +=  (sender, e) =>
                        e.Cancel =
                        LicenseParameterSignedFileSymmetricSha1 == null ||
                        ((LicenseParameterSignedFile)LicenseParameterSignedFileSymmetricSha1).SignedLicense == null || 
                        LicenseParameterSignedFileSymmetricSha1.SignedLicenseFileSymmetricSha1.SymmetricKey == null
                        ;
                };

                return _commandExportAndTest;
            }
        }
    }
}
