/*
 * Checks ConceptUser and HashPassword: a new user accepts the empty password, and each
 * ChangePassword replaces the one before. A hash written to an XmlDataStore holds no plain text,
 * reads back into a new HashPassword and checks case-sensitively.
 */
using Concept.Components;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Components
{
    public class PasswordTests
    {
        [Fact]
        public void ChangePasswordReplacesTheOldOne()
        {
            var user = new ConceptUser();
            Assert.True(user.CheckPassword(""));
            user.ChangePassword("first");
            user.ChangePassword("second");
            Assert.True(user.CheckPassword("second"));
            Assert.False(user.CheckPassword("first"));
            Assert.False(user.CheckPassword(""));
            // A null password is refused and leaves the hash as it was.
            user.Password.SetPassword(null);
            Assert.True(user.CheckPassword("second"));
        }

        [Fact]
        public void StoredHashReadsBackAndAnEmptyOneIsReported()
        {
            var password = new HashPassword();
            password.SetPassword("secret");
            var store = new XmlDataStore();
            password.WriteTo(store);
            Assert.DoesNotContain("secret", store.Xml);

            var read = new HashPassword();
            var messages = new MessageCollection();
            read.ReadFrom(store, null, messages);
            Assert.Empty(messages);
            Assert.True(read.Check("secret"));
            Assert.False(read.Check("Secret"));

            // Reading an empty store reports the error but keeps the hash read before, so "secret"
            // still checks.
            read.ReadFrom(new XmlDataStore(), null, messages);
            Assert.Contains("Hash code in the configuration is incorrect.", messages);
            Assert.True(read.Check("secret"));
        }
    }
}
