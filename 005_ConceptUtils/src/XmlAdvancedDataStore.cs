/*
 * Adds optional signing and encryption to XmlDataStore's string form. Saving signs the XML with
 * the RSA private key, or else with the SHA1 key, then encrypts the result when EncryptionKey is
 * set. Loading reverses these steps: decrypt, then check the signature with the RSA public key or
 * the SHA1 key. Signature failures and the advice to use plain XmlDataStore are added to
 * DeserializingMessages instead of being thrown. Loading succeeds only when both sides use the
 * matching key settings.
 */
using Concept.Utils;
using System;
using System.Security.Cryptography;
using System.Xml;

namespace Concept.Utils
{
    public class XmlAdvancedDataStore : XmlDataStore
    {

        public XmlAdvancedDataStore()
            : this("Data")
        {
            this.DeserializingMessages = new MessageCollection();
        }

        public XmlAdvancedDataStore(string rootName)
            : base(rootName)
        {
            this.DeserializingMessages = new MessageCollection();
        }

        public string EncryptionKey { get; set; }

        public MessageCollection DeserializingMessages { get; set; }

        public System.Security.Cryptography.RSACryptoServiceProvider RsaPublicKey { get; set; }

        public System.Security.Cryptography.RSACryptoServiceProvider RsaPrivateKey { get; set; }

        public string Sha1SymmetricKey { get; set; }

        protected override void LoadFromString(string stringContent)
        {
            // When none of the keys is set, the advice message is recorded, but loading still goes
            // on as plain XML.
            if (string.IsNullOrEmpty(EncryptionKey) &&
                RsaPublicKey == null &&
            string.IsNullOrEmpty(Sha1SymmetricKey))

                DeserializingMessages.Add(Intl.Text("Concept.Utils.XmlAdvancedDataStore.PreferUseOfXmlDataStore",
                                                    "Please prefer the use of the XmlDataStore Class if no encryption or signing is done."));

            string decryptedString;

            // Decryption comes first because saving encrypts last.
            if (!string.IsNullOrEmpty(this.EncryptionKey))
                decryptedString = EncryptionUtils.DecryptString(stringContent, EncryptionKey);
            else
                decryptedString = stringContent;
            if (RsaPublicKey != null || !(string.IsNullOrEmpty(Sha1SymmetricKey)))
                {
                    var xmlDoc = new XmlDocument();
                    // LoadXml runs outside the try block, so text that is not valid XML, including
                    // text that failed to decrypt, throws to the caller and is not recorded.
                    xmlDoc.LoadXml(decryptedString);
                    try
                    {
                        // The RSA key is checked first; when both keys are set, the SHA1 key is
                        // not used for loading.
                        if (RsaPublicKey != null)
                            Xml = EncryptionUtils.ResolveSignedXmlDocumentUsingRsa(xmlDoc,
                                                               RsaPublicKey).OuterXml;
                        else
                            Xml = EncryptionUtils.ResolveSignedXmlDocumentUsingSha1(xmlDoc,
                                                                Sha1SymmetricKey).
                                OuterXml;
                    } catch (Exception e)
                    {
                        // Only the message is kept, and Xml is not assigned on this path.
                        this.DeserializingMessages.Add(e.Message);
                    }
                } else
                    base.LoadFromString(decryptedString);
        }

        protected override void SaveToString(out string stringContent)
        {
            string stringContentSigned;
            // The RSA private key takes precedence; with it set, the SHA1 key is not used for
            // signing.
            if (RsaPrivateKey != null || !string.IsNullOrEmpty(Sha1SymmetricKey))
                {
                    XmlDocument signedDocument;
                    if (RsaPrivateKey != null)
                        signedDocument = EncryptionUtils.SignXmlDocumentUsingRsa(XmlDocument,
                                                             RsaPrivateKey);
                    else
                        signedDocument = EncryptionUtils.SignXmlDocumentUsingSha1(
                                XmlDocument,
                                Sha1SymmetricKey);
                    stringContentSigned = signedDocument.OuterXml;
                } else
                    base.SaveToString(out stringContentSigned);

            // Encrypting after signing means the signature covers the plain XML that loading sees
            // after decryption.
            if (!string.IsNullOrEmpty(EncryptionKey))
                stringContent = EncryptionUtils.EncryptString(stringContentSigned, EncryptionKey);
            else
                stringContent = stringContentSigned;
            // Despite the collection's name, the advice message is also added when saving.
            if (string.IsNullOrEmpty(EncryptionKey) && RsaPrivateKey == null &&
            string.IsNullOrEmpty(Sha1SymmetricKey))

                DeserializingMessages.Add(Intl.Text("Concept.Utils.XmlAdvancedDataStore.PreferUseOfXmlDataStore",
                                                    "Please prefer the use of the XmlDataStore Class if no encryption or signing is done."));
        }

    }
}
