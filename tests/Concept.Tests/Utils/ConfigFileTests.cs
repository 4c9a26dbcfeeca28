/*
 * Checks XmlConfigFile's Changed flag through write, save and reopen, and that a malformed file
 * opens as an empty store without being marked changed.
 */
using System.IO;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    public class ConfigFileTests
    {
        [Fact]
        public void ConfigFileIsCreatedSavedAndReopened()
        {
            using (var folder = new TempFolder())
            {
                var file = folder.File("app.cfg");
                var config = new XmlConfigFile(file);
                // A file that does not exist yet opens unchanged.
                Assert.False(config.Changed);

                ((IDataStoreNode)config).WriteInt("Port", 10000);
                // A write through IDataStoreNode sets Changed, and Save clears it.
                Assert.True(config.Changed);
                config.Save();
                Assert.False(config.Changed);

                // Reopening reads the value back from disk, and a freshly loaded file is not
                // marked changed.
                var reopened = new XmlConfigFile(file);
                Assert.Equal(10000, ((IDataStoreNode)reopened).ReadInt("Port", 0));
                Assert.False(reopened.Changed);
            }
        }

        [Fact]
        public void UnreadableConfigFileOpensEmpty()
        {
            using (var folder = new TempFolder())
            {
                var file = folder.File("broken.cfg");
                // Truncated XML that cannot be parsed.
                File.WriteAllText(file, "<Root><Port>1");

                var config = new XmlConfigFile(file);

                // The broken file opens as an empty store rather than throwing.
                Assert.False(((IDataStoreNode)config).HasItem("Port"));
                Assert.False(config.Changed);
            }
        }
    }
}
