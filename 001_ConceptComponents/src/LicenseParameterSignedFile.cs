using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using Concept.Utils;
using Concept.Model;

namespace Concept.Components
{
	/// <summary>
	/// License parameters that define a signed license with asymmetric signing or symmetric sha1 signing.
	/// </summary>
	public abstract class LicenseParameterSignedFile : BaseLicenseParameter, IChildrenView
	{
		/// <summary>
		/// Gets the signed license file.
		/// </summary>
		/// 
		/// <value>
		/// The signed license file.
		/// </value>
		public abstract SignedLicenseFile SignedLicense { get; }

		/// <summary>
		/// Gets or sets the file path of the file containing the license creation data.
		/// </summary>
		/// 
		/// <value>
		/// The file path of the file containing the license creation data.
		/// </value>
		[ConceptSerialized]
		public string LicenseCreationDataFilePath
		{
			get { return _licenseCreationDataFilePath; }
			set
			{
				if (_licenseCreationDataFilePath != value)
				{
					_licenseCreationDataFilePath = value;
					// The file is read only when the path changes and the file exists. A path to a
					// missing file is kept without loading anything.
					if (File.Exists(_licenseCreationDataFilePath))
					{
						MessageCollection messageCollection = new MessageCollection();
						SignedLicense.LicenseCreationData.LoadFromFile(_licenseCreationDataFilePath, PluginClassManager.AllFactories, messageCollection);
						// The children view is refreshed only after a load that reported no
						// messages; on errors no change is announced.
						if (messageCollection.Count == 0)
							DoPropertyChanged("Children");
					}
				}
			}
		}
		private string _licenseCreationDataFilePath;

		public IEnumerable<ConceptElement> Children
		{
			get
			{
				// The features link is shown only while creation data exists, but validation
				// checks are always listed.
				if (SignedLicense.LicenseCreationData != null) yield return SignedLicense.AllowedFeaturesLinks;
				yield return SignedLicense.ValidationChecks;
			}
		}
	}
}
