/*
 * Checks that a License signs its own content with an RSA key and that its signature can be
 * checked. The signature matches only the matching public key and fails after any change to the
 * content. Also checks that IsSigned adds or removes the Signature child, and that a licence key
 * sorts features into named groups.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Concept.Components;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Components
{
    public class SignatureTests
    {
        [Fact]
        public void SignatureChecksOnlyWithItsPublicKeyAndUntouchedContent()
        {
            // PersistKeyInCsp = false keeps this throw-away key out of the machine's key store.
            var key = new RSACryptoServiceProvider(1024) { PersistKeyInCsp = false };
            var licence = new License { Name = "Licence", Description = "site A" };
            Assert.Contains("SignatureValue", licence.Signature.Sign(key));

            // ToXmlString(false) exports only the public parameters, which is all that checking
            // needs.
            Assert.True(licence.Signature.CheckPublicKey(key.ToXmlString(false)));
            Assert.False(licence.Signature.CheckPublicKey(new RSACryptoServiceProvider(1024) { PersistKeyInCsp = false }.ToXmlString(false)));

            // Description is part of the signed content, so changing it after signing makes the
            // check fail.
            licence.Description = "site B";
            Assert.False(licence.Signature.CheckPublicKey(key.ToXmlString(false)));
        }

        [Fact]
        public void UnsignedLicenceDisablesItsSignature()
        {
            var licence = new License();
            Assert.True(licence.IsSigned);
            Assert.Contains(licence.Children, c => ReferenceEquals(c, licence.Signature));
            // Clearing IsSigned takes the Signature out of Children; setting it again puts the
            // same object back.
            licence.IsSigned = false;
            Assert.False(licence.IsSigned);
            Assert.DoesNotContain(licence.Children, c => ReferenceEquals(c, licence.Signature));
            licence.IsSigned = true;
            Assert.Contains(licence.Children, c => ReferenceEquals(c, licence.Signature));
        }

        /// <summary>
        /// Validate always fails, and the allowed features are every feature of every group. Groups
        /// exposes FeaturesGroups so the test can read the group names.
        /// </summary>
        class TestLicenseKey : ConceptLicenseKey
        {
            public override bool Validate() { return false; }
            public override System.Collections.Generic.IEnumerable<Feature> AllowedFeaturesThreadShared { get { return FeaturesGroups.SelectMany(g => g.Features); } }
            public System.Collections.Generic.IEnumerable<FeaturesGroup> Groups { get { return FeaturesGroups; } }
        }

        [Fact]
        public void LicenceKeyGroupsFeaturesAndRefusesDuplicates()
        {
            var key = new TestLicenseKey { CompanyName = "Company", Username = "user" };
            var basic = key.AddFeatureGroup("Basic");
            // One feature per TestFeatures member, in declaration order.
            var features = basic.AddNewFeatures(typeof(TestFeatures));
            Assert.Equal(new[] { "FeatA", "FeatB" }, basic.Features.Select(f => f.Name));
            // Adding a feature name the group already holds throws ConceptException.
            Assert.Throws<ConceptException>(() => basic.AddNewFeature(TestFeatures.FeatA));

            // A group can be built from features that already exist; the same objects end up in
            // the new group.
            var all = key.AddFeatureGroup("All", features);
            Assert.Equal(new[] { "Basic", "All" }, key.Groups.Select(g => g.Name));
            Assert.Equal(features, all.Features);
        }
    }
}
