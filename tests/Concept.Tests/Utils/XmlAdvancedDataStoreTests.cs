/*
 * Tests XmlAdvancedDataStore, whose saved file can be signed with an RSA private key or a shared
 * SHA-1 key and encrypted with a pass phrase. A loader given the matching public key, shared key
 * or pass phrase reads the values back with no messages. A failed or missing signature is reported
 * in DeserializingMessages and leaves the loaded store without values. A wrong pass phrase throws.
 * RSA keys are created with PersistKeyInCsp off so no key container is kept.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    public class XmlAdvancedDataStoreTests
    {
        /// <summary>
        /// The write goes through IDataStoreNode, the interface the store's read and write methods
        /// are reached through.
        /// </summary>
        private static XmlAdvancedDataStore StoreWith(string name, string value)
        {
            var store = new XmlAdvancedDataStore();
            ((IDataStoreNode)store).WriteString(name, value);
            return store;
        }

        private static string Read(XmlAdvancedDataStore store, string name)
        {
            // Both the default and the message collector are null, so a missing entry reads as
            // null.
            return ((IDataStoreNode)store).ReadString(name, null, null);
        }

        [Fact]
        public void SignedAndEncryptedStoreRoundTripsWithRsaAndWithSha1Key()
        {
            using (var folder = new TempFolder())
            using (var rsa = new RSACryptoServiceProvider(1024) { PersistKeyInCsp = false })
            {
                var publicKey = new RSACryptoServiceProvider { PersistKeyInCsp = false };
                // ToXmlString(false) exports only the public part, so this key can verify a
                // signature but not make one.
                publicKey.FromXmlString(rsa.ToXmlString(false));

                var rsaStore = StoreWith("Owner", "Alice");
                rsaStore.RsaPrivateKey = rsa;
                // This store is both signed and encrypted.
                rsaStore.EncryptionKey = "pass phrase";
                rsaStore.SaveToFile(folder.File("rsa.xml"));
                // The written value does not appear in plain text in the encrypted file.
                Assert.DoesNotContain("Alice", File.ReadAllText(folder.File("rsa.xml")));

                // The loader needs both the public key and the same pass phrase.
                var rsaLoaded = new XmlAdvancedDataStore { RsaPublicKey = publicKey, EncryptionKey = "pass phrase" };
                rsaLoaded.LoadFromFile(folder.File("rsa.xml"));
                // No messages means the signature was verified.
                Assert.Empty(rsaLoaded.DeserializingMessages);
                Assert.Equal("Alice", Read(rsaLoaded, "Owner"));

                var sha1Store = StoreWith("Owner", "Bob");
                // Signed with the shared key only; no EncryptionKey is set.
                sha1Store.Sha1SymmetricKey = "shared secret";
                sha1Store.SaveToFile(folder.File("sha1.xml"));

                var sha1Loaded = new XmlAdvancedDataStore { Sha1SymmetricKey = "shared secret" };
                sha1Loaded.LoadFromFile(folder.File("sha1.xml"));
                Assert.Empty(sha1Loaded.DeserializingMessages);
                Assert.Equal("Bob", Read(sha1Loaded, "Owner"));
            }
        }

        [Fact]
        public void TamperedOrUnsignedRsaFileIsRefused()
        {
            using (var folder = new TempFolder())
            using (var rsa = new RSACryptoServiceProvider(1024) { PersistKeyInCsp = false })
            {
                var store = StoreWith("Owner", "Alice");
                store.RsaPrivateKey = rsa;
                var file = folder.File("signed.xml");
                store.SaveToFile(file);
                // With no EncryptionKey the value is plain text, so it can be edited after signing
                // and the signature no longer matches.
                File.WriteAllText(file, File.ReadAllText(file).Replace("Alice", "Mallory"));

                var tampered = new XmlAdvancedDataStore { RsaPublicKey = rsa };
                tampered.LoadFromFile(file);
                Assert.NotEmpty(tampered.DeserializingMessages);
                // Content whose signature fails is not loaded at all.
                Assert.Null(Read(tampered, "Owner"));

                // A plain XmlDataStore file carries no signature and is refused when a public key
                // is expected.
                new XmlDataStore { Xml = "<Data><Owner>Mallory</Owner></Data>" }.SaveToFile(file);
                var unsigned = new XmlAdvancedDataStore { RsaPublicKey = rsa };
                unsigned.LoadFromFile(file);
                Assert.NotEmpty(unsigned.DeserializingMessages);
                Assert.Null(Read(unsigned, "Owner"));
            }
        }

        [Fact]
        public void TamperedFileOrWrongKeyIsRefusedWithSha1Key()
        {
            using (var folder = new TempFolder())
            {
                var store = StoreWith("Owner", "Bob");
                store.Sha1SymmetricKey = "shared secret";
                var file = folder.File("signed.xml");
                store.SaveToFile(file);

                // A different shared key fails verification even though the file is unchanged.
                var wrongKey = new XmlAdvancedDataStore { Sha1SymmetricKey = "guess" };
                wrongKey.LoadFromFile(file);
                Assert.NotEmpty(wrongKey.DeserializingMessages);

                // Editing the value breaks the shared-key signature.
                File.WriteAllText(file, File.ReadAllText(file).Replace("Bob", "Eve"));
                var tampered = new XmlAdvancedDataStore { Sha1SymmetricKey = "shared secret" };
                tampered.LoadFromFile(file);
                Assert.NotEmpty(tampered.DeserializingMessages);
                Assert.Null(Read(tampered, "Owner"));
            }
        }

        [Fact]
        public void WrongEncryptionKeyDoesNotLoad()
        {
            using (var folder = new TempFolder())
            {
                var store = StoreWith("Owner", "Carol");
                store.EncryptionKey = "right";
                var file = folder.File("encrypted.xml");
                store.SaveToFile(file);

                var loaded = new XmlAdvancedDataStore { EncryptionKey = "wrong" };

                // A wrong pass phrase makes LoadFromFile throw instead of adding a message; any
                // exception type is accepted.
                Assert.ThrowsAny<Exception>(() => loaded.LoadFromFile(file));
                // The failed load leaves the store empty.
                Assert.Null(Read(loaded, "Owner"));
            }
        }

        [Fact]
        public void GeneratedKeyFilesSignAndVerifyAStore()
        {
            using (var folder = new TempFolder())
            {
                // Writes "<prefix>_Private.xml" and "<prefix>_Public.xml" into the folder; the
                // file names used below follow the "Test" prefix.
                EncryptionUtils.GenerateRsaKeys(1024, "Test", folder.Path);
                var privateKey = new RSACryptoServiceProvider { PersistKeyInCsp = false };
                privateKey.FromXmlString(File.ReadAllText(folder.File("Test_Private.xml")));
                var publicKey = new RSACryptoServiceProvider { PersistKeyInCsp = false };
                publicKey.FromXmlString(File.ReadAllText(folder.File("Test_Public.xml")));
                // The public key file holds no private part.
                Assert.True(publicKey.PublicOnly);

                var store = StoreWith("Owner", "Dave");
                store.RsaPrivateKey = privateKey;
                store.SaveToFile(folder.File("signed.xml"));
                var loaded = new XmlAdvancedDataStore { RsaPublicKey = publicKey };
                loaded.LoadFromFile(folder.File("signed.xml"));

                Assert.Empty(loaded.DeserializingMessages);
                Assert.Equal("Dave", Read(loaded, "Owner"));
            }
        }
    }
}
