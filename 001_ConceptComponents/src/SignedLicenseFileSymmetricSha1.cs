/*
 * Mirrors the asymmetric license file but uses a SymmetricKey string. A non-null key selects the
 * keyed XmlAdvancedDataStore for loading and is required for saving. Export writes the file and
 * then reloads it, keeping it only if no messages arise.
 */
using System;
using System.IO;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
	/// <summary>
	/// Signed license file with symmetric key using sha1 signature.
	/// </summary>
	public class SignedLicenseFileSymmetricSha1 : SignedLicenseFile
	{
		/// <summary>
		/// Gets or sets the symmetric key.
		/// </summary>
		/// <value>
		/// The symmetric key.
		/// </value>
		public string SymmetricKey { get; set; }

		protected override void LoadFromFile(string fileName, ConceptFactories factories, IMessageCollector messageCollector, bool useSubject, string subject = "")
		{
			XmlDataStoreNode xDataStoreNode;
			// Only a null key falls back to the plain XmlDataStore; any other value, including an
			// empty string, uses the keyed store.
			if (SymmetricKey != null)
			{
				XmlAdvancedDataStore xDataStore = new XmlAdvancedDataStore();
				xDataStore.Sha1SymmetricKey = SymmetricKey;
				xDataStore.LoadFromFile(fileName);
				// Forwarding DeserializingMessages is what lets ExportToFileAndCheck detect a
				// failed reload.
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
			xDataStore.Sha1SymmetricKey = SymmetricKey;
			if (useSubjet)
			{
				WriteTo(xDataStore, subject);
			}
			else
			{
				WriteTo(xDataStore);
			}
			// The key and the component's data are already in the store, so a null key throws
			// NotSupportedException with nothing saved to disk.
			if (SymmetricKey != null)
			{
				xDataStore.SaveToFile(fileName);
			}
			else
			{
				throw new NotSupportedException("SymmetricKey cannot be null.");
			}
		}

		public override bool ExportToFileAndCheck(string licenseFilePath)
		{
			SaveToFile(licenseFilePath);
			MessageCollection messages = new MessageCollection();
			LoadFromFile(licenseFilePath, PluginClassManager.AllFactories, messages);
			// A failed reload removes the exported file, so no file is left behind when the method
			// returns false.
			if (messages.Count > 0 && File.Exists(licenseFilePath))
				File.Delete(licenseFilePath);
			return messages.Count == 0;
		}
	}
}
