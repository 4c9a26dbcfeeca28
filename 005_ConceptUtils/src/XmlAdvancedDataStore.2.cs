/*
 * Extends XmlDataStore with optional encryption and XML signing of the serialized text. Saving
 * first signs the document, with the RSA private key if set and otherwise the SHA-1 key, and then
 * encrypts the result when EncryptionKey is set. Loading reverses this: it decrypts, then verifies
 * with the RSA public key or, failing that, the SHA-1 key. Verification errors go into
 * DeserializingMessages, and so does a notice when no key is configured.
 */
using System;
using System.Security.Cryptography;

namespace Concept.Utils
{
    public class XmlAdvancedDataStore : XmlDataStore
    {
        public XmlAdvancedDataStore()
            : this("Data")
        {
            DeserializingMessages = new MessageCollection();
        }

        public XmlAdvancedDataStore(string rootName)
            : base(rootName)
        {
            DeserializingMessages = new MessageCollection();
        }

        public string EncryptionKey
        {
            get;
            set;
        }

        public MessageCollection DeserializingMessages
        {
            get;
            set;
        }

        /// <summary>
        /// If this property is set, the xml content will be verified using the rsa key
        /// </summary>
        public RSACryptoServiceProvider RsaPublicKey
        {
            get;
            set;
        }

        /// <summary>
        /// If this property is set, the xml content will be signed using the rsa key
        /// </summary>
        public RSACryptoServiceProvider RsaPrivateKey
        {
            get;
            set;
        }

        /// <summary>
        /// If this property is set, the xml content will be signed and verified using the hash
        /// </summary>
        public string Sha1SymmetricKey
        {
            get;
            set;
        }


        protected override void LoadFromString(string stringContent)
        {
            // The notice is only advisory, and loading still goes on as plain XML.
            if (string.IsNullOrEmpty(EncryptionKey) && RsaPublicKey == null && String.IsNullOrEmpty(Sha1SymmetricKey))
            {
                DeserializingMessages.Add(Intl.Text("Concept.Utils.XmlAdvancedDataStore.PreferUseOfXmlDataStore", "Please prefer the use of the XmlDataStore Class if no encryption or signing is done."));
            }

            string xmlContent;
            if (!string.IsNullOrEmpty(EncryptionKey))
            {
                // Decryption must come first, because SaveToString signs the plain XML before
                // encrypting it.
                xmlContent = EncryptionUtils.DecryptString(stringContent, EncryptionKey);
            }
            else
            {
                xmlContent = stringContent;
            }

            if (RsaPublicKey != null || !String.IsNullOrEmpty(Sha1SymmetricKey))
            {
                System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
                // A null resolver stops LoadXml from fetching any external resource the document
                // refers to.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(xmlContent);
                try
                {
                    // When both verification keys are set, only the RSA key is used. A store saved
                    // with RsaPrivateKey must be loaded with the matching RsaPublicKey.
                    if (RsaPublicKey != null)
                    {
                        Xml = EncryptionUtils.ResolveSignedXmlDocumentUsingRsa(xmlDocument, RsaPublicKey).OuterXml;
                    }
                    else
                    {
                        Xml = EncryptionUtils.ResolveSignedXmlDocumentUsingSha1(xmlDocument, Sha1SymmetricKey).OuterXml;
                    }
                }
                catch (Exception exception)
                {
                    // A failed verification is recorded as a message, Xml is not assigned, and the
                    // load does not throw.
                    DeserializingMessages.Add(exception.Message);
                }
            }
            else
            {
                base.LoadFromString(xmlContent);
            }
        }

        protected override void SaveToString(out string stringContent)
        {
            string xmlContent;
            // Signing works on the in-memory XmlDocument and skips base.SaveToString. RSA takes
            // precedence when both signing keys are set.
            if (RsaPrivateKey != null || !String.IsNullOrEmpty(Sha1SymmetricKey))
            {
                System.Xml.XmlDocument xmlDocument;
                if (RsaPrivateKey != null)
                {
                    xmlDocument = EncryptionUtils.SignXmlDocumentUsingRsa(XmlDocument, RsaPrivateKey);
                }
                else
                {
                    xmlDocument = EncryptionUtils.SignXmlDocumentUsingSha1(XmlDocument, Sha1SymmetricKey);
                }
                xmlContent = xmlDocument.OuterXml;
            }
            else
            {
                base.SaveToString(out xmlContent);
            }
            if (!string.IsNullOrEmpty(EncryptionKey))
            {
                stringContent = EncryptionUtils.EncryptString(xmlContent, EncryptionKey);
            }
            else
            {
                stringContent = xmlContent;
            }

            // The advisory is added to DeserializingMessages on save too, after the content has
            // already been produced.
            if (string.IsNullOrEmpty(EncryptionKey) && RsaPrivateKey == null && String.IsNullOrEmpty(Sha1SymmetricKey))
            {
                DeserializingMessages.Add(Intl.Text("Concept.Utils.XmlAdvancedDataStore.PreferUseOfXmlDataStore", "Please prefer the use of the XmlDataStore Class if no encryption or signing is done."));
            }
        }
    }
}
