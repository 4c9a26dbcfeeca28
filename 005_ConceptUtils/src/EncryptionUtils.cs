/*
 * Offers two independent services. String encryption derives an AES key from a pass phrase and
 * stores the IV with the cipher text, so DecryptString needs only that text and the same pass
 * phrase. Each Sign method pairs with a Resolve method: both work on a copy, signing appends an
 * enveloped Signature element to the root, and resolving checks it and strips it again, so a round
 * trip gives back the unsigned document. GenerateRsaKeys writes the key pairs that the RSA methods
 * take.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Concept.Utils
{
    /// <summary>
    /// Encryption of strings with a pass phrase, and enveloped XML signatures made with an RSA key
    /// or a keyed SHA1 hash.
    /// </summary>
    public static class EncryptionUtils
    {
        /// <summary>
        /// A fixed salt makes the same pass phrase always yield the same key, which decryption
        /// relies on; changing it leaves every stored text unreadable.
        /// </summary>
        private static readonly byte[] KeySalt = Encoding.UTF8.GetBytes("Concept.Utils.EncryptionUtils");

        #region String encryption

        /// <summary>
        /// AES with a key derived from the pass phrase; the random IV leads the Base64 result.
        /// </summary>
        public static string EncryptString(string text, string key)
        {
            using (var aes = CreateAes(key))
            {
                // A fresh IV on each call, so the same text encrypts differently each time.
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(text);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // The layout is the 16-byte IV, then the cipher text. For example, "abc" is 3
                    // bytes, padded to one 16-byte block, which gives 32 bytes and 44 Base64
                    // characters.
                    var result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// Throws a CryptographicException (or FormatException) when the key or the text is wrong.
        /// </summary>
        public static string DecryptString(string encryptedText, string key)
        {
            // Trim allows surrounding whitespace or line breaks, such as those read from a file.
            var data = Convert.FromBase64String(encryptedText.Trim());
            using (var aes = CreateAes(key))
            {
                // BlockSize is 128 bits, so these are the first 16 bytes, the IV written by
                // EncryptString.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    // A wrong pass phrase usually fails the padding check and throws, rather than
                    // returning garbage.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            var aes = Aes.Create();
            // PBKDF2 with 1000 iterations; the 32 bytes taken give a 256-bit AES key.
            using (var derivedBytes = new Rfc2898DeriveBytes(key, KeySalt, 1000))
            {
                aes.Key = derivedBytes.GetBytes(32);
            }
            // The caller owns and disposes the returned Aes.
            return aes;
        }

        #endregion

        #region Xml signature

        public static XmlDocument SignXmlDocumentUsingRsa(XmlDocument xmlDocument, RSACryptoServiceProvider rsaPrivateKey)
        {
            // Working on a copy leaves the caller's document unsigned.
            var document = CopyOf(xmlDocument);
            var signedXml = CreateSignedXml(document);
            signedXml.SigningKey = rsaPrivateKey;
            signedXml.ComputeSignature();
            return AppendSignature(document, signedXml);
        }

        /// <summary>
        /// Verifies the signature and returns the document without it; throws when the signature
        /// is missing or does not match.
        /// </summary>
        public static XmlDocument ResolveSignedXmlDocumentUsingRsa(XmlDocument xmlDocument, RSACryptoServiceProvider rsaPublicKey)
        {
            var document = CopyOf(xmlDocument);
            var signedXml = LoadSignature(document);
            if (!signedXml.CheckSignature(rsaPublicKey))
                throw new CryptographicException(Intl.Text("Concept.Utils.EncryptionUtils.InvalidSignature", "The signature of the xml document is not valid."));
            return RemoveSignature(document);
        }

        public static XmlDocument SignXmlDocumentUsingSha1(XmlDocument xmlDocument, string key)
        {
            var document = CopyOf(xmlDocument);
            var signedXml = CreateSignedXml(document);
            // The UTF-8 bytes of the key string are the HMAC key, so the resolver must be given
            // the same string.
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
            {
                signedXml.ComputeSignature(hmac);
            }
            return AppendSignature(document, signedXml);
        }

        public static XmlDocument ResolveSignedXmlDocumentUsingSha1(XmlDocument xmlDocument, string key)
        {
            var document = CopyOf(xmlDocument);
            var signedXml = LoadSignature(document);
            using (var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
            {
                if (!signedXml.CheckSignature(hmac))
                    throw new CryptographicException(Intl.Text("Concept.Utils.EncryptionUtils.InvalidSignature", "The signature of the xml document is not valid."));
            }
            return RemoveSignature(document);
        }

        private static XmlDocument CopyOf(XmlDocument xmlDocument)
        {
            var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            // Reparsing with whitespace kept keeps the text nodes covered by the digest identical
            // between signing and checking; a null XmlResolver stops external resources from being
            // loaded.
            document.LoadXml(xmlDocument.OuterXml);
            return document;
        }

        private static SignedXml CreateSignedXml(XmlDocument document)
        {
            var signedXml = new SignedXml(document);
            var reference = new Reference("");
            // The enveloped transform leaves the Signature element out of the digest, so the
            // signature can sit inside the document it signs.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            return signedXml;
        }

        private static XmlDocument AppendSignature(XmlDocument document, SignedXml signedXml)
        {
            // ImportNode is needed because GetXml builds the element in another document; the
            // signature becomes the last child of the root.
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
            return document;
        }

        private static SignedXml LoadSignature(XmlDocument document)
        {
            var signatures = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            // Zero or several signatures are refused, so the one checked is also the one
            // RemoveSignature takes out.
            if (signatures.Count != 1)
                throw new CryptographicException(Intl.Text("Concept.Utils.EncryptionUtils.NoSignature", "The xml document holds no signature."));
            var signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)signatures[0]);
            return signedXml;
        }

        private static XmlDocument RemoveSignature(XmlDocument document)
        {
            var signature = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0];
            signature.ParentNode.RemoveChild(signature);
            return document;
        }

        #endregion

        #region Rsa keys

        /// <summary>
        /// Writes a new key pair as &lt;path&gt;\&lt;fileName&gt;_Public.xml and _Private.xml.
        /// </summary>
        public static void GenerateRsaKeys(int keySize, string fileName, string path)
        {
            using (var rsa = new RSACryptoServiceProvider(keySize))
            {
                // Keeps the key out of the machine key store, so it exists only in the two files
                // written here.
                rsa.PersistKeyInCsp = false;
                File.WriteAllText(Path.Combine(path, fileName + "_Public.xml"), rsa.ToXmlString(false));
                // The private file holds both halves of the key, the public file only the public
                // parameters; existing files are overwritten.
                File.WriteAllText(Path.Combine(path, fileName + "_Private.xml"), rsa.ToXmlString(true));
            }
        }

        #endregion
    }
}
