/*
 * Reads and writes a license file through an XML data store that holds RSA keys. Loading uses the
 * public key when one is set and a plain store otherwise. Saving requires the private key. Export
 * saves the file and then reloads it to check the result.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
	/// <summary>
	/// Signed license file with asymmetric key.
	/// </summary>
	public class SignedLicenseFileAsymmetric : SignedLicenseFile
	{
		/// <summary>
		/// Gets or sets the RSA public key.
		/// </summary>
		/// <value>
		/// The RSA public key.
		/// </value>
		public RSACryptoServiceProvider RsaPublicKey { get; set; }

		/// <summary>
		/// Gets or sets the RSA private key.
		/// </summary>
		/// <value>
		/// The RSA private key.
		/// </value>
		public RSACryptoServiceProvider RsaPrivateKey { get; set; }

		protected override void LoadFromFile(string fileName, ConceptFactories factories, IMessageCollector messageCollector, bool useSubject, string subject = "")
		{
			XmlDataStoreNode xDataStoreNode;
			// With no public key set, a plain XmlDataStore reads the file and nothing is added to
			// messageCollector at this step.
			if (RsaPublicKey != null)
			{
				XmlAdvancedDataStore xDataStore = new XmlAdvancedDataStore();
				xDataStore.RsaPublicKey = RsaPublicKey;
				xDataStore.LoadFromFile(fileName);
				// Messages the keyed store raised while loading are passed to the caller's
				// collector; ExportToFileAndCheck uses their count to judge the exported file.
				foreach (var msg in xDataStore.DeserializingMessages)
				{
					messageCollector.Add(msg);
				}
				xDataStoreNode = xDataStore;
			}
			else
			{
				var plainDataStore = new XmlDataStore();
				plainDataStore.LoadFromFile(fileName);
				xDataStoreNode = plainDataStore;
			}
			// The subject reaches ReadFrom only when useSubject is true; otherwise the subject
			// argument is ignored.
			if (useSubject)
			{
				ReadFrom(xDataStoreNode, factories, messageCollector, subject);
			}
			else
			{
				ReadFrom(xDataStoreNode, factories, messageCollector);
			}
		}

		protected override void SaveToFile(string fileName, bool useSubjet, string subject = "")
		{
			var xDataStore = new XmlAdvancedDataStore();
			xDataStore.RsaPrivateKey = RsaPrivateKey;
			if (useSubjet)
			{
				WriteTo(xDataStore, subject);
			}
			else
			{
				WriteTo(xDataStore);
			}
			// The component is written into the store before this check, so a null private key
			// throws after that work but before any file is written.
			if (RsaPrivateKey != null)
			{
				xDataStore.SaveToFile(fileName);
			}
			else
			{
				throw new NotSupportedException("RsaPrivateKey cannot be null.");
			}
		}

		public override bool ExportToFileAndCheck(string licenseFilePath)
		{
			SaveToFile(licenseFilePath);
			MessageCollection messages = new MessageCollection();
			LoadFromFile(licenseFilePath, PluginClassManager.AllFactories, messages);
			// Example: one message after the reload deletes the file just written and returns
			// false, while zero messages keep it and return true.
			if (messages.Count > 0 && File.Exists(licenseFilePath))
				File.Delete(licenseFilePath);
			return messages.Count == 0;
		}
	}
}
