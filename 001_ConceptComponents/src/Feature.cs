using System;
using System.IO;
using System.Linq;
using Concept.Utils;
using Concept.Model;

namespace Concept.Components
{
	/// <summary>
	/// A specific feature.
	/// </summary>
	public class Feature : ConceptComponent
	{
		/// <summary>
		/// Gets or sets the description of the feature.
		/// </summary>
		/// <value>
		/// The description.
		/// </value>
		public IntlText Description
		{
			// Every read builds a new IntlText from the string, so this never returns null and
			// edits to the returned object are not kept.
			get { return new IntlText(DescriptionString); }
			// Only the string form is stored. Assigning null throws, because ToString is called on
			// the value.
			set { DescriptionString = value.ToString(); }
		}

		/// <summary>
		/// Gets or sets the description of the feature in the string format.
		/// </summary>
		/// <value>
		/// The description in string format.
		/// </value>
		public string DescriptionString { get; set; }

		#region Serialisation

		/// <summary>
		/// Reads the component properties from the specified node.
		/// </summary>
		/// <param name="node">The node.</param>
		/// <param name="factories">The factories.</param>
		/// <param name="messageCollector">The message collector.</param>
		public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
		{
			base.ReadFrom(node, factories, messageCollector);
			var str = node.ReadString(DescriptionStringPropertyName);
			// An empty or missing entry leaves the current DescriptionString unchanged.
			if (!string.IsNullOrEmpty(str))
			{
				DescriptionString = str;
			}
			var keyEntry = node.ReadString(IntlDescriptionKeyEntry);
			// This is read after the plain string, so a stored key and default text override the
			// DescriptionString just read.
			if (!string.IsNullOrEmpty(keyEntry))
			{
				Description = new IntlText(keyEntry, node.ReadString(IntlDescriptionDefaultTextEntry));
			}
		}

		public override void WriteTo(IDataStoreNode node)
		{
			base.WriteTo(node);
			// Empty values are not written, which matches ReadFrom ignoring empty entries.
			if (!string.IsNullOrEmpty(DescriptionString))
			{
				node.WriteString(DescriptionStringPropertyName, DescriptionString);
			}
			if (Description != null && !string.IsNullOrEmpty(Description.ItemCode))
			{
				node.WriteString(IntlDescriptionKeyEntry, Description.ItemCode);
			}
			if (Description != null && !string.IsNullOrEmpty(Description.DefaultText))
			{
				node.WriteString(IntlDescriptionDefaultTextEntry, Description.DefaultText);
			}
		}
		public const string DescriptionStringPropertyName = "DescriptionString";
		public const string IntlDescriptionKeyEntry = "IntlDescriptionKey";
		public const string IntlDescriptionDefaultTextEntry = "IntlDescriptionDefaultText";
		#endregion
	}

	/// <summary>
	/// Contains all allowed features of a license.
	/// </summary>
	[ConceptVisible(true)]
	[ConceptSmallImage(typeof(AllowedFeaturesLinks), "Images/Feature16x16.png")]
	[ConceptLargeImage(typeof(AllowedFeaturesLinks), "Images/Feature32x32.png")]
	public class AllowedFeaturesLinks : ConceptMultipleLink<Feature>
	{
	}

	/// <summary>
	/// Represent signature of a signed license.
	/// </summary>
	[ConceptVisible(true)]
	[ConceptSmallImage(typeof(Signature), "Images/Signature16x16.png")]
	[ConceptLargeImage(typeof(Signature), "Images/Signature16x16.png")]
	public class Signature : ConceptComponent
	{

		/// <summary>
		/// Gets or sets the digital signature of an xml document in base 64.
		/// </summary>
		/// 
		/// <value>
		/// The digital signature.
		/// </value>
		[ConceptSerialized]
		public string XmlSignature
		{
			get;
			set;
		}

		/// <summary>
		/// Signs the specified xml document payload using RSA key. If the RSA key is null then it is read from the private key file.
		/// </summary>
		/// <param name="privateKey">The RSA key.</param>
		/// <returns>
		/// The signed xml document's payload.
		/// </returns>
		public string Sign(System.Security.Cryptography.RSA privateKey = null)
		{
			if (privateKey == null)
			{
				privateKey = GetPrivateKey();
			}

			System.Security.Cryptography.Xml.Reference reference = new System.Security.Cryptography.Xml.Reference();
			// An empty reference URI covers the whole document passed to SignedXml, which is the
			// license XML without its signature node.
			reference.Uri = "";
			// Canonicalizing with comments keeps XML comments in the signed data, so adding or
			// removing a comment changes the digest.
			reference.AddTransform(new System.Security.Cryptography.Xml.XmlDsigC14NWithCommentsTransform());

			System.Security.Cryptography.Xml.SignedXml signedXml = new System.Security.Cryptography.Xml.SignedXml(GetLicenseXmlDocument());
			signedXml.AddReference(reference);
			signedXml.SigningKey = privateKey;
			signedXml.ComputeSignature();
			// The stored value is the XML of the Signature element, which CheckPublicKey parses
			// back.
			XmlSignature = signedXml.GetXml().OuterXml;
			return XmlSignature;
		}

		/// <summary>
		/// Determines whether the xml document is signed by the corresponding private key of the specified public key.
		/// </summary>
		/// <param name="publicKeyXml">The public key in xml format.</param>
		/// <returns>
		///   <c>True</c> if is signed by the corresponding public key; otherwise, <c>false</c>.
		/// </returns>
		public bool CheckPublicKey(string publicKeyXml)
		{
			System.Security.Cryptography.RSACryptoServiceProvider rsaKey = new System.Security.Cryptography.RSACryptoServiceProvider();
			rsaKey.FromXmlString(publicKeyXml);
			return CheckPublicKey(rsaKey);
		}

		/// <summary>
		/// Determines whether the xml document is signed by the corresponding private key of the specified public key.
		/// </summary>
		/// <param name="rsaPublicKey">The public key.</param>
		/// <returns>
		///   <c>True</c> if is signed by the corresponding public key; otherwise, <c>false</c>.
		/// </returns>
		public bool CheckPublicKey(System.Security.Cryptography.RSA rsaPublicKey)
		{
			// Without a container there is no license document to check against, so the result is
			// false.
			if (Container != null)
			{
				System.Security.Cryptography.Xml.SignedXml signedXml = new System.Security.Cryptography.Xml.SignedXml(GetLicenseXmlDocument());
				System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
				// With no resolver, loading the signature XML does not fetch external resources.
				xDoc.XmlResolver = null;
				xDoc.LoadXml(XmlSignature);
				signedXml.LoadXml(xDoc.DocumentElement);
				return signedXml.CheckSignature(rsaPublicKey);
			}
			return false;
		}

		#region Shared
		private const string PrivateKeyEntry = "PrivateKey";

		/// <summary>
		/// Gets or sets the private key file.
		/// </summary>
		/// 
		/// <value>
		/// The private key file.
		/// </value>
		public string PrivateKeyFile
		{
			get
			{
				// The path is stored in user options, not in the license, so each user profile
				// keeps its own value.
				return UserPreference.UserOptions.ReadString(PrivateKeyEntry);
			}
			set
			{
				UserPreference.UserOptions.WriteString(PrivateKeyEntry, value);
			}
		}

		#endregion

		private bool _serializing;

		public override void WriteTo(IDataStoreNode node)
		{
			// Sign last minute the license
			if (!_serializing)
			{
				// Signs only when no signature exists yet and the key file is present; otherwise
				// the node is written as it is.
				if (String.IsNullOrEmpty(XmlSignature) && File.Exists(PrivateKeyFile))
				{
					_serializing = true;
					try
					{
						Sign();
					}
					finally
					{
						_serializing = false;
					}
				}
			}
			base.WriteTo(node);
		}

		/// <summary>
		/// Gets the xml license document (without the signature node).
		/// </summary>
		/// <returns>The xml of the license.</returns>
		private System.Xml.XmlDocument GetLicenseXmlDocument()
		{
			System.Xml.XmlDocument xDoc = new System.Xml.XmlDocument();
			if (Container != null)
			{
				XmlDataStore xDataStore = new XmlDataStore(Container.Name);
				Container.WriteTo(xDataStore);
				xDoc.LoadXml(xDataStore.Xml);
				// The node named after this component must be a direct child of the document's
				// first node. Removing it keeps the signature out of the signed content for both
				// Sign and CheckPublicKey.
				var signatures = xDoc.GetElementsByTagName(this.Name);
				var signature = signatures[0];
				xDoc.FirstChild.RemoveChild(signature);
			}
			return xDoc;
		}

		/// <summary>
		/// Gets the private key.
		/// </summary>
		/// <returns>The private key.</returns>
		private System.Security.Cryptography.RSA GetPrivateKey()
		{
			if (File.Exists(PrivateKeyFile))
			{
				string privateKeyString = null;
				using (StreamReader sr = new StreamReader(PrivateKeyFile))
				{
					privateKeyString = sr.ReadToEnd();
				}
				System.Security.Cryptography.RSACryptoServiceProvider privateKey = new System.Security.Cryptography.RSACryptoServiceProvider();
				privateKey.FromXmlString(privateKeyString);
				return privateKey;
			}
			// A missing key file surfaces as NotSupportedException naming the configured path.
			throw new NotSupportedException("The private key does not exist in the file " + PrivateKeyFile);
		}
	}
}
