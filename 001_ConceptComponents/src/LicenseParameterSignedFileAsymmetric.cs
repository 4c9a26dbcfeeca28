using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using Concept.Utils;
using Concept.Model;

namespace Concept.Components
{
	/// <summary>
	/// License parameters that define a signed license with asymmetric signing and the ability to validate any licenses signed using the private key.
	/// </summary>
	[IntlConceptName("Concept.Components.LicenseParameterSignedFileAsymmetric.Name", "Asymmetric Signed License")]
	[ConceptSmallImage(typeof(LicenseParameterSignedFileAsymmetric), "Images/SignedLicenseFile16x16.png")]
	[ConceptLargeImage(typeof(LicenseParameterSignedFileAsymmetric), "Images/SignedLicenseFile32x32.png")]
	public class LicenseParameterSignedFileAsymmetric : LicenseParameterSignedFile, IChildrenView
	{
		/// <summary>
		/// Gets or sets the signed license file with asymmetric key.
		/// </summary>
		/// 
		/// <value>
		/// The signed license file with asymmetric key.
		/// </value>
		[ConceptAutoCreate]
		public SignedLicenseFileAsymmetric SignedLicenseFileAsymmetric { get; set; }

		/// <summary>
		/// Gets or sets the file path of the RSA public key.
		/// </summary>
		/// 
		/// <value>
		/// The file path of the RSA public key.
		/// </value>
		[ConceptSerialized]
		public string RsaPublicKeyFilePath
		{
			get { return _rsaPublicKeyFilePath; }
			set
			{
				if (_rsaPublicKeyFilePath != value)
				{
					_rsaPublicKeyFilePath = value;
					// A missing file loads nothing, and any earlier key on
					// SignedLicenseFileAsymmetric is kept even though the path now differs.
					if (File.Exists(_rsaPublicKeyFilePath))
						using (var fs = new StreamReader(_rsaPublicKeyFilePath))
						{
							// A fresh provider replaces the old one before the XML is imported, so
							// a malformed file throws after RsaPublicKey was already replaced.
							SignedLicenseFileAsymmetric.RsaPublicKey = new RSACryptoServiceProvider();
							SignedLicenseFileAsymmetric.RsaPublicKey.FromXmlString(fs.ReadToEnd());
						}
				}
			}
		}
		private string _rsaPublicKeyFilePath;

		/// <summary>
		/// Gets or sets the file path of the RSA private key.
		/// </summary>
		/// 
		/// <value>
		/// The file path of the RSA private key.
		/// </value>
		[ConceptSerialized] 
		public string RsaPrivateKeyFilePath
		{
			get { return _rsaPrivateKeyFilePath; }
			set
			{
				if (_rsaPrivateKeyFilePath != value)
				{
					_rsaPrivateKeyFilePath = value;
					if (File.Exists(_rsaPrivateKeyFilePath))
						using (var fs = new StreamReader(_rsaPrivateKeyFilePath))
						{
							// The imported XML must contain the private parameters for signing in
							// SaveToFile to work.
							SignedLicenseFileAsymmetric.RsaPrivateKey = new RSACryptoServiceProvider();
							SignedLicenseFileAsymmetric.RsaPrivateKey.FromXmlString(fs.ReadToEnd());
						}
				}
			}
		}
		private string _rsaPrivateKeyFilePath;

		/// <summary>
		/// Both overrides return the same instance, so License and SignedLicense always refer to
		/// one object.
		/// </summary>
		public override BaseLicense License { get { return SignedLicenseFileAsymmetric; } }

		public override SignedLicenseFile SignedLicense { get { return SignedLicenseFileAsymmetric; } }
	}
}
