/*
 * Hidden license parameter that owns an auto-created SignedLicenseFileSymmetricSha1 and mirrors
 * its own SymmetricKey into it. The License and SignedLicense overrides both return that same
 * child, so callers of either base member reach one object.
 */
using Concept.Model;
using Concept.Utils;
using IntlText = Concept.Utils.IntlText;

#pragma warning disable 1591

namespace Concept.Components
{
    #region Attributes

    [ConceptVisible(false)]
    [IntlConceptName("Concept.Components.LicenseParameterSignedFileSymmetricSha1.Name", "Symmetric Sha1 Signed License")]
	[ConceptSmallImage(typeof(LicenseParameterSignedFileSymmetricSha1), "Images/SignedLicenseFile16x16.png")]
    [ConceptLargeImage(typeof(LicenseParameterSignedFileSymmetricSha1), "Images/SignedLicenseFile32x32.png")]
    #endregion

    public class LicenseParameterSignedFileSymmetricSha1 : LicenseParameterSignedFile, IChildrenView
    {
        #region Constructor
        #endregion Constructor

        #region Properties

        #region SignedLicense

        [ConceptAutoCreate]
        public SignedLicenseFileSymmetricSha1 SignedLicenseFileSymmetricSha1 { get; set; }

        #endregion SignedLicense

        #region SymmetricKey

        /// <summary>
        /// Property name passed to DoPropertyChanged when the key changes.
        /// </summary>
        public const string SymmetricKeyPropertyName = "SymmetricKey";
        private string _symmetricKey;

        /// <summary>
        /// Gets or sets the symmetric key.
        /// </summary>
        /// <value>The symmetric key.</value>
        [ConceptSerialized]
        public string SymmetricKey
        {
            get
            {
                return _symmetricKey;
            }
            set
            {
                // Assigning an equal key does nothing, so no copy and no change notification
                // occur.
                if (_symmetricKey != value)
                {
                    _symmetricKey = value;
                    // Each change is copied to the child license file so both hold the same key;
                    // the child must already exist when this setter runs.
                    SignedLicenseFileSymmetricSha1.SymmetricKey = _symmetricKey;
                    // Raised after both this object and the child hold the new key.
                    DoPropertyChanged(SymmetricKeyPropertyName);
                }
            }
        }

        #endregion

        #region Overridings

        public override BaseLicense License
        {
            get
            {
                // Same instance as SignedLicense returns.
                return SignedLicenseFileSymmetricSha1;
            }
        }

        public override SignedLicenseFile SignedLicense
        {
            // Same instance as License returns.
            get { return SignedLicenseFileSymmetricSha1; }
        }

        #endregion

        #endregion
    }
}
#pragma warning restore 1591
