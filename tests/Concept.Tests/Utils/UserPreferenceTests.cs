using System.IO;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    /// <summary>
    /// Classes that read or write the per-user preference file (static state) run one at a time.
    /// </summary>
    [CollectionDefinition("UserPreference")]
    public class UserPreferenceCollection
    {
    }

    [Collection("UserPreference")]
    public class UserPreferenceTests
    {
        [Fact]
        public void PreferenceWrittenIsSavedToTheUserFileAndReloaded()
        {
            // First run: the application data folder does not exist yet.
            if (Directory.Exists(ConceptUtilsUtils.ApplicationDataPath))
                Directory.Delete(ConceptUtilsUtils.ApplicationDataPath, true);
            var entry = "Tests.UserPreference.Value";
            UserPreference.UserOptions.WriteString(entry, "42");

            Assert.StartsWith(ConceptUtilsUtils.ApplicationDataPath, UserPreference.FilePath);
            Assert.Contains("42", File.ReadAllText(UserPreference.FilePath));

            UserPreference.Reload();
            Assert.Equal("42", UserPreference.UserOptions.ReadString(entry, "", null));

            UserPreference.UserOptions.DeleteItem(entry);
        }
    }
}
