/*
 * Tests LicenseRepository.Instance against licence files written into a test folder. One test
 * signs two licences with different RSA keys and points the repository at the folder and one
 * public key. It then waits on the repository's background checks to see a feature allowed, a
 * foreign licence refused and a feature withdrawn after its file is deleted. The other test
 * exports a licence request and reads it back to compare its features and client data.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Concept.Components;
using Xunit;

namespace Concept.Tests.Components
{
    /// <summary>LicenseRepository.Instance is a singleton with one check thread: its tests share a collection.</summary>
    [Collection("Licences")]
    public class LicenseRepositoryTests
    {
        readonly string _folder = TestFolder.Create();

        /// <summary>
        /// Signs a licence that allows just this one feature with the given private key. The
        /// feature is also added to the licence's own creation data, and the export must report
        /// success.
        /// </summary>
        static string WriteLicence(string path, RSACryptoServiceProvider key, string feature)
        {
            var licence = new SignedLicenseFileAsymmetric { RsaPrivateKey = key };
            licence.AllowedFeaturesLinks.AddReference(licence.LicenseCreationData.AvailableFeatures.AddNew<Feature>(feature));
            Assert.True(licence.ExportToFileAndCheck(path));
            return path;
        }

        /// <summary>
        /// The repository checks files on its own thread, so the asserts poll the condition every
        /// 20 ms and fail only after 20 seconds without it.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(20))
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        [Fact]
        public void RepositoryAllowsOnlyFeaturesOfLicencesSignedWithItsKey()
        {
            var key = new RSACryptoServiceProvider(1024) { PersistKeyInCsp = false };
            var good = WriteLicence(Path.Combine(_folder, "good.lic"), key, "FeatA");
            // Signed with a second key and given a .cxml name. The repository is still expected to
            // list this file, with a failure description, and not to allow FeatB.
            var foreign = WriteLicence(Path.Combine(_folder, "foreign.cxml"), new RSACryptoServiceProvider(1024) { PersistKeyInCsp = false }, "FeatB");

            var repository = LicenseRepository.Instance;
            repository.LicenseDirectory = _folder;
            repository.RsaPublicKeyXml = key.ToXmlString(false);
            repository.Initialize(typeof(TestFeatures), TimeSpan.FromMilliseconds(50));

            Assert.True(WaitFor(() => repository.IsAllowed(TestFeatures.FeatA)));
            Assert.True(WaitFor(() => repository.SignedLicenseFiles.ToList().Any(l => l.FilePath == foreign && !string.IsNullOrEmpty(l.FailureDescriptionThreadShared))));
            Assert.False(repository.IsAllowed(TestFeatures.FeatB));
            // AllFeatures lists every feature of TestFeatures in declaration order, whether or not
            // a licence allows it.
            Assert.Equal(new[] { "FeatA", "FeatB" }, repository.AllFeatures.Select(f => f.Name));

            // A licence file that goes away takes its features with it.
            File.Delete(good);
            Assert.True(WaitFor(() => !repository.IsAllowed(TestFeatures.FeatA)));
        }

        [Fact]
        public void ExportLicenseCreationDataWritesTheClientRequest()
        {
            var repository = LicenseRepository.Instance;
            // Uses RegisterFeatures instead of Initialize, so this test needs no licence folder or
            // key.
            repository.RegisterFeatures(typeof(TestFeatures));
            var path = Path.Combine(_folder, "request.cxml");
            repository.ExportLicenseCreationData(path);

            var request = new LicenseCreationData();
            var messages = new Concept.Utils.MessageCollection();
            request.LoadFromFile(path, messages);
            Assert.Empty(messages);
            Assert.Equal(new[] { "FeatA", "FeatB" }, request.AvailableFeatures.Select(f => f.Name));
            // The exported client data must match LocalInfosClientDatas entry for entry and in
            // order. It must include the application name, taken from the AppDomain's
            // FriendlyName, and at least one MAC address entry.
            Assert.Equal(LicenseCreationData.LocalInfosClientDatas.Select(i => i.Name + "=" + i.Value),
                         request.InfosClientDatas.Select(i => i.Name + "=" + i.Value));
            Assert.Contains(request.InfosClientDatas.OfType<InfosClientData>(), i => i.Name == "ApplicationName" && i.Value == AppDomain.CurrentDomain.FriendlyName);
            Assert.Contains(request.InfosClientDatas.OfType<InfosClientData>(), i => i.Name.StartsWith("Mac Adress ["));
        }
    }
}
