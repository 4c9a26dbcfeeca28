/*
 * Checks that EncryptionUtils.GenerateRsaKeys writes a loadable 1024-bit key pair as two XML
 * files, and that a document signed with the private key resolves back unchanged with the public
 * key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Programs
{
    /// <summary>
    /// 003 RsaKeyGenerator: its button hands the save dialog's name and folder to EncryptionUtils.GenerateRsaKeys.
    /// </summary>
    public class RsaKeyGeneratorTests
    {
        [Fact]
        public void GenerateRsaKeysWritesAPairWhosePrivateKeySignsAndPublicKeyVerifies()
        {
            // A GUID-named folder keeps parallel or repeated runs from sharing files.
            var folder = Path.Combine(Path.GetTempPath(), "ConceptTests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The output files are named from the base name "Keys" with the suffixes
                // _Private.xml and _Public.xml.
                EncryptionUtils.GenerateRsaKeys(1024, "Keys", folder);

                var privateKey = new RSACryptoServiceProvider();
                privateKey.FromXmlString(File.ReadAllText(Path.Combine(folder, "Keys_Private.xml")));
                var publicKey = new RSACryptoServiceProvider();
                publicKey.FromXmlString(File.ReadAllText(Path.Combine(folder, "Keys_Public.xml")));
                Assert.Equal(1024, privateKey.KeySize);
                Assert.Equal(1024, publicKey.KeySize);
                // The public file must carry no private parameters.
                Assert.True(publicKey.PublicOnly);

                var document = new XmlDocument();
                document.LoadXml("<License><Owner>test</Owner></License>");
                var signed = EncryptionUtils.SignXmlDocumentUsingRsa(document, privateKey);
                // Resolving the signed document with the public key must give back XML identical
                // to the original.
                Assert.Equal(document.OuterXml, EncryptionUtils.ResolveSignedXmlDocumentUsingRsa(signed, publicKey).OuterXml);
            }
            finally
            {
                // The folder is deleted recursively even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
