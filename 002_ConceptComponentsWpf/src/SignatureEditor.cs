using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Concept.Model;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Signature editor that allow user to sign document and check its signature
    /// </summary>
    [ConceptEditor(typeof(Signature))]
    [TemplatePart(Name = PartCheckResultName, Type = typeof(TextBlock))]
    public class SignatureEditor : ContentControl
    {
        #region Constructors

        /// <summary>
        /// Initializes the <see cref="SignatureEditor"/> class.
        /// </summary>
        static SignatureEditor()
        {
            // Takes the control's look from the theme style keyed by SignatureEditor instead of
            // ContentControl's.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SignatureEditor), new FrameworkPropertyMetadata(typeof(SignatureEditor)));
        }

        #endregion

        #region Access Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The CheckResult part is optional; if the template has no TextBlock of that name, the
            // field stays null and check results are not shown.
            _textBlockResult = this.GetTemplateChild(PartCheckResultName) as TextBlock;
        }

        /// <summary>
        /// Gets the signature data view.
        /// </summary>
        /// <value>
        /// The signature data view.
        /// </value>
        private Signature Signature
        {
            get
            {
                // Null whenever the DataContext is not a Signature; both commands cancel in that
                // case.
                return this.DataContext as Signature;
            }
        }

        /// <summary>
        /// Gets or sets the public key file path.
        /// </summary>
        /// <value>
        /// The public key file path.
        /// </value>
        public string PublicKeyFilePath
        {
            get; set;
        }

        #endregion

        #region Commands

        #region Sign

        /// <summary>
        /// Gets the command sign.
        /// </summary>
        /// <value>
        /// The command sign.
        /// </value>
        public WpfCommand CommandSign
        {
            get
            {
                // Built on first access and reused afterwards, so the handlers are attached only
                // once.
                if (_commandSign == null)
                {
                    _commandSign = new WpfCommand();
                    _commandSign.Executed += delegate(object sender, Utils.EventArgs<object> e)
                    {
                        this.Signature.Sign(null);
                    };

                    _commandSign.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
                    {
                        // Sets Cancel whenever no Signature is bound or its private key file
                        // does not exist, as Sign(null) reads the key from that file.
                        e.Cancel = this.Signature == null || !File.Exists(this.Signature.PrivateKeyFile);
                    };
                }

                return _commandSign;
            }
        }

        #endregion

        #region CheckSignature

        /// <summary>
        /// Gets the command check signature.
        /// </summary>
        /// <value>
        /// The command check signature.
        /// </value>
        public WpfCommand CommandCheckSignature
        {
            get
            {
                if (_commandCheckSignature == null)
                {
                    _commandCheckSignature = new WpfCommand();
                    _commandCheckSignature.Executed += delegate(object sender, Utils.EventArgs<object> e)
                    {
                        // The whole key file is read as text and passed to CheckPublicKey; the
                        // reader is disposed even if the check throws.
                        using (StreamReader sr = new StreamReader(PublicKeyFilePath))
                        {
                            if (_textBlockResult != null)
                            {
                                if (this.Signature.CheckPublicKey(sr.ReadToEnd()))
                                    _textBlockResult.Text = "Check successfull";
                                else
                                    _textBlockResult.Text = "Check failed";
                            }
                        }
                    };

                    _commandCheckSignature.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
                    {
                        // Sets Cancel unless the key file exists and a Signature is bound;
                        // File.Exists returns false for a null or empty path.
                        e.Cancel = !File.Exists(PublicKeyFilePath) || this.Signature == null;
                    };
                }

                return _commandCheckSignature;
            }
        }

        #endregion

        #endregion

        #region Fields

        //Controls
        private const string PartCheckResultName = "CheckResult";
        private TextBlock _textBlockResult;

        //Commands
        private WpfCommand _commandSign;
        private WpfCommand _commandCheckSignature;

        #endregion
    }
}
