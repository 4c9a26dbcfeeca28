/*
 * Tests XmlDataStore through IDataStoreNode. The store is a tree of nodes addressed by
 * dot-separated paths. Typed values survive a round trip through a file, the Xml string and a
 * stream, and reading a missing or unparsable entry returns the given default and adds a message.
 * Rewriting an array, deleting an item and writing empty text all keep the tree consistent, and
 * names that are not valid XML names are still stored. Writes and deletes set Changed; a fresh
 * load leaves it false.
 */
using System.IO;
using System.Text;
using Concept.Utils;
using Xunit;

namespace Concept.Tests.Utils
{
    public class XmlDataStoreTests
    {
        [Fact]
        public void TreeOfTypedValuesRoundTripsThroughFileStringAndStream()
        {
            using (var folder = new TempFolder())
            {
                var store = new XmlDataStore("Settings");
                // A node name may contain spaces and a colon; true lets the call return a node
                // that does not exist yet.
                IDataStoreNode window = store.GetNode("Window : Main", true);
                window.WriteInt("Size X", 640);
                window.WriteDouble("Zoom", 1.25);
                window.WriteBool("Visible", true);
                // The XML special characters in this text must be escaped on save and restored on
                // load.
                window.WriteString("Title", "Main <window> & co");
                window.WriteStrings("Recent", new[] { "a.cxml", "b.cxml" });
                // The bytes 0 and 255 are boundary values for the binary encoding.
                window.WriteBinary("Blob", new byte[] { 0, 1, 254, 255 });
                Assert.True(store.Changed);

                var file = folder.File("settings.xml");
                store.SaveToFile(file);

                var fromFile = new XmlDataStore();
                fromFile.LoadFromFile(file);
                // Setting Xml parses the string into the store.
                var fromString = new XmlDataStore { Xml = store.Xml };
                var fromStream = new XmlDataStore();
                fromStream.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(store.Xml)));

                foreach (IDataStoreNode loaded in new[] { fromFile, fromString, fromStream })
                {
                    // Dots separate the levels, while spaces and " : " stay part of a name.
                    Assert.Equal(640, loaded.ReadInt("Window : Main.Size X", 0));
                    Assert.Equal(1.25, loaded.ReadDouble("Window : Main.Zoom", 0));
                    Assert.True(loaded.ReadBool("Window : Main.Visible", false));
                    Assert.Equal("Main <window> & co", loaded.ReadString("Window : Main.Title"));
                    Assert.Equal(new[] { "a.cxml", "b.cxml" }, loaded.ReadStrings("Window : Main.Recent", null));
                    Assert.Equal(new byte[] { 0, 1, 254, 255 }, loaded.ReadBinary("Window : Main.Blob", null, null));
                }
                // A store just loaded is not marked Changed.
                Assert.False(fromFile.Changed);
            }
        }

        [Fact]
        public void MissingOrUnreadableEntryGivesDefaultAndMessage()
        {
            IDataStoreNode store = new XmlDataStore();
            // "many" is not a number, so reading it as an int fails.
            store.WriteString("Count", "many");
            var messages = new MessageCollection();

            Assert.Equal("none", store.ReadString("Missing.Text", "none", messages));
            Assert.Equal(7, store.ReadInt("Count", 7, messages));
            Assert.Equal(2.5, store.ReadDouble("Missing.Value", 2.5, messages));

            // Each fallback read adds exactly one message, in call order.
            Assert.Equal(3, messages.Count);
            Assert.Contains("Missing.Text", messages[0]);
            // The message quotes the default value that was returned.
            Assert.Contains("'none'", messages[0]);
            Assert.Contains("Count", messages[1]);
        }

        [Fact]
        public void RewrittenArrayLeavesNoStaleItems()
        {
            IDataStoreNode store = new XmlDataStore();
            store.WriteInts("Values", new[] { 1, 2, 3 });
            // Writing one element after three must remove the child nodes that held the second and
            // third, Item1 and Item2.
            store.WriteInts("Values", new[] { 9 });

            Assert.Equal(new[] { 9 }, store.ReadInts("Values", null));
            Assert.False(store.HasItem("Values.Item1"));
            Assert.False(store.HasItem("Values.Item2"));
        }

        [Fact]
        public void DeletingLastItemDropsItsEmptyBranch()
        {
            var store = new XmlDataStore();
            IDataStoreNode node = store;
            node.WriteString("A.B.C", "x");
            node.WriteString("A.D", "y");
            // Clearing Changed first shows that the delete alone sets it again.
            store.Changed = false;

            // B loses its only child and is removed, while A stays because D remains.
            node.DeleteItem("A.B.C");

            Assert.False(node.HasItem("A.B"));
            Assert.Equal("y", node.ReadString("A.D"));
            Assert.True(store.Changed);
        }

        [Fact]
        public void EmptyValueClearsTheTextAndKeepsTheChildren()
        {
            IDataStoreNode store = new XmlDataStore();
            store.WriteString("A", "text");
            store.WriteString("A.B", "kept");

            // An empty value clears A's own text but leaves its child B.
            store.WriteString("A", "");

            Assert.Equal("", store.ReadString("A"));
            Assert.Equal("kept", store.ReadString("A.B"));
        }

        [Fact]
        public void NamesThatAreNotXmlNamesAreStoredAndReadBack()
        {
            IDataStoreNode store = new XmlDataStore();
            // "1abc" starts with a digit and "Size X" has a space, and neither is allowed as an
            // XML element name.
            store.WriteString("1abc.Size X", "v");

            // The round trip through the Xml string shows that the names are encoded in a
            // reversible form.
            var loaded = new XmlDataStore { Xml = ((XmlDataStore)store).Xml };

            Assert.Equal("v", ((IDataStoreNode)loaded).ReadString("1abc.Size X"));
        }

        [Fact]
        public void NullStreamLeavesTheStoreAsItIs()
        {
            var store = new XmlDataStore();
            ((IDataStoreNode)store).WriteString("Kept", "yes");

            // A null stream throws nothing and keeps the existing content.
            store.LoadFromStream(null);

            Assert.Equal("yes", ((IDataStoreNode)store).ReadString("Kept"));
        }
    }
}
