using System.Windows.Controls;
using Concept.Utils.Wpf;
using System.Windows;
using System.IO;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// The actual control to edit the signature
    /// </summary>
    public partial class SignatureEditorUserControl : UserControl
    {
        private WpfCommand _commandSign;
        private WpfCommand _commandCheckSignature;
        private string publicKeyFilePath;

        /// <summary>
        /// Constructor
        /// </summary>
        public SignatureEditorUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Actual signature of the data context
        /// </summary>
        private Signature Signature
        {
            get
            {
                // Null whenever the data context is not a Signature, including before any data
                // context is set.
                return this.DataContext as Signature;
            }
        }

        /// <summary>
        /// Full path to the public key file
        /// </summary>
        public string PublicKeyFilePath
        {
            get { return publicKeyFilePath; }
            set { publicKeyFilePath = value; }
        }

        /// <summary>
        /// Gets the command to sign the signature
        /// </summary>
        public WpfCommand CommandSign
        {
            get
            {
                // Created once on first read, so the handlers are attached a single time and every
                // binding gets the same command instance.
                if (this._commandSign == null)
                {
                    this._commandSign = new WpfCommand();
                    this._commandSign.Executed += (sender, e) => this.Signature.Sign((System.Security.Cryptography.RSA)null);
                    // Signing is cancelled whenever the data context is not a Signature.
                    this._commandSign.CanExecuteChecking += (sender, e) => e.Cancel = this.Signature == null;
                }
                return this._commandSign;
            }
        } 

        /// <summary>
        /// Gets the command for checking the data from a public key and a signature
        /// </summary>
        public WpfCommand CommandCheckSignature
        {
            get
            {
                if (this._commandCheckSignature == null)
                {
                    this._commandCheckSignature = new WpfCommand();
                    this._commandCheckSignature.Executed += (sender, e) =>
                        {
                            // The whole file content is passed as the public key text, and the
                            // reader is closed when the block exits.
                            using (var tr = new StreamReader(PublicKeyFilePath))
                            {
                                if (Signature.CheckPublicKey(tr.ReadToEnd()))
                                    CheckResult.Text = "Check successfull";
                                else
                                    CheckResult.Text = "Check failed";
                            }
                        };
                    // Checking is cancelled when the data context is not a Signature or no file exists
                    // at PublicKeyFilePath; File.Exists also returns false for a null or empty path.
                    this._commandCheckSignature.CanExecuteChecking += (sender, e) => e.Cancel = this.Signature == null || !File.Exists(PublicKeyFilePath);
                }
                return this._commandCheckSignature;
            }
        } 
    }
}
