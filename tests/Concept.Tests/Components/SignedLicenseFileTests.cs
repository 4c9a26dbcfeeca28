/*
 * Builds signed licence files with throw-away RSA keys or a symmetric key, then reads them back
 * and validates them. WriteLicence creates a licence for FeatA with a date check and, if asked, a
 * client-info check, and exports it to a unique file. Read opens that file with only a public key.
 * The vendor test takes the other path: it generates key files, exports a client request from the
 * LicenseRepository singleton and builds the licence from those files. Because of that shared
 * singleton, the class runs in the "Licences" collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Concept.Components;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Components
{
    /// <summary>
    /// The member names become feature names: FeatA and FeatB, as registered with LicenseRepository
    /// and grouped in SignatureTests.
    /// </summary>
    public enum TestFeatures { FeatA, FeatB }

    /// <summary>
    /// Licence files signed with throw-away keys. The client request comes from the
    /// LicenseRepository singleton: these tests share its collection.
    /// </summary>
    [Collection("Licences")]
    public class SignedLicenseFileTests
    {
        /// <summary>
        /// A new folder for each test instance, so the fixed file names below cannot collide.
        /// </summary>
        readonly string _folder = TestFolder.Create();

        static RSACryptoServiceProvider NewKey()
        {
            return new RSACryptoServiceProvider(1024) { PersistKeyInCsp = false };
        }

        /// <summary>
        /// Copies only the public parameters into a new provider. A reader built from it can verify
        /// but not sign, so a passing check proves the public key is enough.
        /// </summary>
        static RSACryptoServiceProvider PublicHalf(RSACryptoServiceProvider key)
        {
            var publicKey = new RSACryptoServiceProvider { PersistKeyInCsp = false };
            publicKey.FromXmlString(key.ToXmlString(false));
            return publicKey;
        }

        /// <summary>A licence granting FeatA, valid from yesterday to tomorrow, signed with the key.</summary>
        string WriteLicence(RSACryptoServiceProvider key, string clientInfoValue = null, DateTime? dateMax = null)
        {
            var licence = new SignedLicenseFileAsymmetric { RsaPrivateKey = key };
            // The feature must first exist in the creation data's AvailableFeatures before the
            // licence can link to it as allowed.
            licence.AllowedFeaturesLinks.AddReference(licence.LicenseCreationData.AvailableFeatures.AddNew<Feature>("FeatA"));
            // By default the licence is valid from yesterday to tomorrow.
            // DateIntervalRefusesOutsideDates passes a DateMax one minute in the past.
            licence.ValidationChecks.Add(new ValidationCheckDateInterval { DateMin = DateTime.Now.AddDays(-1), DateMax = dateMax ?? DateTime.Now.AddDays(1) });
            // The client check is added only when a value is given. Its single ApplicationName
            // info holds that value, and the check is linked to it.
            if (clientInfoValue != null)
            {
                var info = licence.LicenseCreationData.InfosClientDatas.AddNew<InfosClientData>("ApplicationName");
                info.Value = clientInfoValue;
                var check = new ValidationCheckInfosClient();
                licence.ValidationChecks.Add(check);
                check.InfosClientDatasLinks.AddReference(info);
            }
            // A "N"-format GUID gives 32 hex digits with no dashes, so every call writes a new
            // file.
            var path = Path.Combine(_folder, Guid.NewGuid().ToString("N") + LicenseRepository.LicenseFileExtension);
            // Returns false if the export or its check fails; the assertion stops the test there.
            Assert.True(licence.ExportToFileAndCheck(path));
            return path;
        }

        /// <summary>
        /// Sets only the file and the key. Reading and checking happen when Validate is called.
        /// </summary>
        static SignedLicenseFileAsymmetric Read(string path, RSACryptoServiceProvider publicKey)
        {
            return new SignedLicenseFileAsymmetric { FilePath = path, RsaPublicKey = publicKey };
        }

        [Fact]
        public void VendorCreatesAsymmetricLicenceFromClientRequestAndItValidates()
        {
            // Writes Test_Public.xml and Test_Private.xml into the folder; the parameter below
            // reads them back by these names.
            EncryptionUtils.GenerateRsaKeys(1024, "Test", _folder);
            var request = Path.Combine(_folder, "request.cxml");
            LicenseRepository.Instance.RegisterFeatures(typeof(TestFeatures));
            // The request file holds the registered TestFeatures and this process's client infos.
            // The vendor side builds the licence from it.
            LicenseRepository.Instance.ExportLicenseCreationData(request);

            var parameter = new LicenseParameterSignedFileAsymmetric
            {
                RsaPublicKeyFilePath = Path.Combine(_folder, "Test_Public.xml"),
                RsaPrivateKeyFilePath = Path.Combine(_folder, "Test_Private.xml"),
                LicenseCreationDataFilePath = request,
            };
            // The licence is built from the three files: the keys for signing and the request for
            // the features and infos.
            var licence = parameter.SignedLicenseFileAsymmetric;
            licence.AllowedFeaturesLinks.AddReference(licence.LicenseCreationData.AvailableFeatures.First(f => f.Name == "FeatA"));
            var clientCheck = new ValidationCheckInfosClient();
            licence.ValidationChecks.Add(clientCheck);
            // Every client info from the request is linked, so validation compares each one with
            // this process's values.
            foreach (var info in licence.LicenseCreationData.InfosClientDatas)
                clientCheck.InfosClientDatasLinks.AddReference(info);
            var path = Path.Combine(_folder, "client.lic");
            Assert.True(licence.ExportToFileAndCheck(path));

            var read = Read(path, parameter.SignedLicenseFileAsymmetric.RsaPublicKey);
            // On failure, the reason is shown as the assertion message.
            Assert.True(read.Validate(), read.FailureDescriptionThreadShared);
            Assert.Equal(new[] { "FeatA" }, read.AllowedFeaturesThreadShared.Select(f => f.Name));
            Assert.Contains(read.LicenseCreationData.InfosClientDatas.OfType<InfosClientData>(), i => i.Name == "ApplicationName");
        }

        [Fact]
        public void TamperedUnsignedOrForeignLicenceIsRefused()
        {
            var key = NewKey();
            var path = WriteLicence(key);
            // Untouched file and matching key: the valid baseline before each refusal below.
            Assert.True(Read(path, PublicHalf(key)).Validate());

            // A key pair that did not sign the file: validation fails and leaves a reason.
            var foreign = Read(path, PublicHalf(NewKey()));
            Assert.False(foreign.Validate());
            Assert.False(string.IsNullOrEmpty(foreign.FailureDescriptionThreadShared));

            var text = File.ReadAllText(path);
            // Renaming the feature in the signed text breaks the signature.
            File.WriteAllText(path, text.Replace("FeatA", "FeatB"));
            Assert.False(Read(path, PublicHalf(key)).Validate());

            // Starts from the original text, not the renamed one, so only the missing signature is
            // tested. The cut runs from "<Signature" through the 12 characters of "</Signature>".
            var start = text.IndexOf("<Signature", StringComparison.Ordinal);
            var end = text.IndexOf("</Signature>", StringComparison.Ordinal) + "</Signature>".Length;
            File.WriteAllText(path, text.Substring(0, start) + text.Substring(end));
            Assert.False(Read(path, PublicHalf(key)).Validate());
        }

        [Fact]
        public void DateIntervalRefusesOutsideDates()
        {
            var key = NewKey();
            var expired = Read(WriteLicence(key, dateMax: DateTime.Now.AddMinutes(-1)), PublicHalf(key));
            Assert.False(expired.Validate());
            Assert.Contains("ValidationCheckDateInterval", expired.FailureDescriptionThreadShared);

            // The date check also works on its own, without a file. A window starting tomorrow is
            // refused; one around now is accepted.
            Assert.False(new ValidationCheckDateInterval { DateMin = DateTime.Now.AddDays(1), DateMax = DateTime.Now.AddDays(2) }.Validate().IsValid);
            Assert.True(new ValidationCheckDateInterval { DateMin = DateTime.Now.AddDays(-1), DateMax = DateTime.Now.AddDays(1) }.Validate().IsValid);
        }

        [Fact]
        public void ClientInfosMustMatchTheLocalOnes()
        {
            var key = NewKey();
            // The friendly name of the current AppDomain is written as ApplicationName, so the
            // local client-info check matches.
            var local = Read(WriteLicence(key, AppDomain.CurrentDomain.FriendlyName), PublicHalf(key));
            Assert.True(local.Validate(), local.FailureDescriptionThreadShared);

            var other = Read(WriteLicence(key, "AnotherApplication"), PublicHalf(key));
            Assert.False(other.Validate());
            Assert.Contains("ValidationCheckInfosClient", other.FailureDescriptionThreadShared);
            // Validating the check alone gives a state whose FailureMessage names the info that
            // did not match.
            var state = other.ValidationChecks.OfType<ValidationCheckInfosClient>().Single().Validate();
            Assert.Contains("ApplicationName", state.FailureMessage);
        }

        [Fact]
        public void SymmetricSha1LicenceValidatesWithItsKeyOnly()
        {
            // The signature is built from this key string, so only a reader with the same string
            // validates the file.
            var parameter = new LicenseParameterSignedFileSymmetricSha1 { SymmetricKey = "throw-away key" };
            parameter.SignedLicense.AllowedFeaturesLinks.AddReference(parameter.SignedLicense.LicenseCreationData.AvailableFeatures.AddNew<Feature>("FeatA"));
            var path = Path.Combine(_folder, "sha1.lic");
            Assert.True(parameter.SignedLicense.ExportToFileAndCheck(path));

            Assert.True(new SignedLicenseFileSymmetricSha1 { FilePath = path, SymmetricKey = "throw-away key" }.Validate());
            Assert.False(new SignedLicenseFileSymmetricSha1 { FilePath = path, SymmetricKey = "other key" }.Validate());

            // Without a key nothing is signed: saving refuses.
            Assert.Throws<NotSupportedException>(() => new SignedLicenseFileSymmetricSha1().ExportToFileAndCheck(Path.Combine(_folder, "none.lic")));
        }
    }
}
