/*
 * Covers licence handling: start-up in demo mode when no licence is found, and reading a runtime
 * licence file signed with a key made for the test. A private method is reached by reflection to
 * read a licence with a chosen public key, which must give null for a missing file or a file whose
 * text was changed after signing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    /// <summary>
    /// The licence state is process-wide: every test that reads it is in this class.
    /// </summary>
    public class LicenceTests
    {
        /// <summary>
        /// ConceptLicenseUtils reads a licence file through this private method, with the public
        /// key it is given.
        /// </summary>
        private static XmlDocument ReadLicence(string file, RSACryptoServiceProvider publicKey)
        {
            // The private method is looked up by its name and its exact parameter types, then
            // invoked statically.
            var method = typeof(ConceptLicenseUtils).GetMethod("GetLicenseXmlDocument", BindingFlags.NonPublic | BindingFlags.Static, null,
                new[] { typeof(string), typeof(RSACryptoServiceProvider) }, null);
            return (XmlDocument)method.Invoke(null, new object[] { file, publicKey });
        }

        [Fact]
        public void StartUpWithoutLicenceRunsInDemoMode()
        {
            // With no licence found at start-up, the check still completes and reports demo mode
            // with a 60-minute limit.
            ConceptLicenseUtils.CheckApplicationStartUp();

            Assert.True(ConceptLicenseUtils.ApplicationStartUpCheckDone);
            Assert.False(ConceptLicenseUtils.IsLicenseValid);
            Assert.Contains("Demo mode", ConceptLicenseUtils.LicenseError);
            Assert.Contains("In 60 minutes", ConceptLicenseUtils.LicenseError);
            Assert.Equal("Concept Hmi", ConceptLicenseUtils.ProductNameToCheck);
        }

        [Fact]
        public void LicenceFileVerifiesOnlyWithTheKeyThatSignedItAndOnlyUntampered()
        {
            using (var folder = new TempFolder())
            using (var testKey = new RSACryptoServiceProvider(1024) { PersistKeyInCsp = false })
            {
                // The public half is loaded from the key's public-only XML, and PersistKeyInCsp =
                // false keeps either key out of a stored key container.
                var publicKey = new RSACryptoServiceProvider { PersistKeyInCsp = false };
                publicKey.FromXmlString(testKey.ToXmlString(false));
                // Writes a runtime licence file, signed with testKey, into the temp folder under
                // RunTimeLicenseFileName.
                ConceptLicenseUtils.CreateRuntimeLicenseFile(testKey, folder.Path, "Test product", "1.0", "Test company", new DateTime(2000, 1, 2));
                var file = folder.File(ConceptLicenseUtils.RunTimeLicenseFileName);

                var licence = ReadLicence(file, publicKey);
                Assert.Equal("ConceptHmi.RunTime", licence.DocumentElement.Name);
                Assert.Equal("Test company", licence.GetElementsByTagName("CompanyName")[0].InnerText);

                // A missing file reads as null rather than throwing.
                Assert.Null(ReadLicence(folder.File("absent.clic"), publicKey));
                // A runtime licence does not pass the SDK licence check.
                Assert.False(ConceptLicenseUtils.TestCheckSdkLicense(file));
                Assert.Null(ConceptLicenseUtils.GetLicenseInfos(file).ProductName);

                // Changing the company name after signing breaks the signature, so the read gives
                // null.
                File.WriteAllText(file, File.ReadAllText(file).Replace("Test company", "Other company"));
                Assert.Null(ReadLicence(file, publicKey));
            }
        }
    }
}
