/*
 * Editor view for a Signature held in the DataContext, with two commands. One calls Sign on the
 * signature. The other reads the whole public key file at PublicKeyFilePath, passes its text to
 * CheckPublicKey, and writes the outcome into the CheckResult text element.
 */
using System.Windows.Controls;
using Concept.Utils.Wpf;
using System.Windows;
using System.IO;

namespace Concept.Components.Wpf
{
    public partial class SignatureEditorUserControl : UserControl
    {
        public SignatureEditorUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Path of the public key file that CommandCheckSignature reads in full.
        /// </summary>
        public string PublicKeyFilePath
        {
            get;
            set;
        }

        /// <summary>
        /// Null when the DataContext is not a Signature; CommandSign checks this before use.
        /// </summary>
        private Signature Signature
        {
            get
            {
                return this.DataContext as Signature;
            }
        }

        #region CommandSign
        private WpfCommand _commandSign;
        public WpfCommand CommandSign
        {
            get
            {
                if (_commandSign == null)
                {
                    _commandSign = new WpfCommand();
                    _commandSign.Executed += (sender, e) => this.Signature.Sign();
                    // Cancel is set while no Signature is present, because Executed calls Sign on
                    // it directly.
                    _commandSign.CanExecuteChecking += (sender, e) => e.Cancel = this.Signature == null;
                }

                return _commandSign;
            }
        }
        #endregion

        private WpfCommand _commandCheckSignature;
        public WpfCommand CommandCheckSignature
        {
            get
            {
                if (_commandCheckSignature == null)
                {
                    _commandCheckSignature = new WpfCommand();
                    _commandCheckSignature.Executed += (sender, e) =>
                    {
                        // The entire file text is passed as the key, and the reader is disposed
                        // once the check finishes.
                        using (StreamReader reader = new StreamReader(PublicKeyFilePath))
                        {
                            if (this.Signature.CheckPublicKey(reader.ReadToEnd()))
                            {
                                this.CheckResult.Text = "Check successfull";
                            }
                            else
                            {
                                this.CheckResult.Text = "Check failed";
                            }
                        }
                    };
                    // File.Exists returns false for a null path, so Cancel stays set until
                    // PublicKeyFilePath names an existing file.
                    _commandCheckSignature.CanExecuteChecking += (sender, e) => e.Cancel = !File.Exists(PublicKeyFilePath);
                }

                return _commandCheckSignature;
            }
        }
    }
}
