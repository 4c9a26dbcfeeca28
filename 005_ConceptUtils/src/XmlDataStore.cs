using System.IO;
using System.Text;

namespace Concept.Utils
{
    /// <summary>
    /// A whole XML document used as a data store: the root node of an XmlDataStoreNode tree that
    /// can be loaded from and saved to a file, a stream or a string. File and stream IO go through
    /// LoadFromString and SaveToString, so that derived stores can sign or encrypt the text.
    /// </summary>
    public class XmlDataStore : XmlDataStoreNode
    {
        public XmlDataStore()
            : this("Root")
        {
        }

        public XmlDataStore(string rootName)
            : base(rootName)
        {
        }

        /// <summary>
        /// True once anything below the root was changed; the owner resets it after a save.
        /// </summary>
        public bool Changed { get; set; }

        /// <summary>
        /// The document as text. The setter replaces the document directly, without going through
        /// LoadFromString (derived stores set it from there).
        /// </summary>
        public string Xml
        {
            get
            {
                lock (XmlDocument)
                {
                    return XmlDocument.OuterXml;
                }
            }
            set
            {
                Clear();
                lock (XmlDocument)
                {
                    XmlDocument.XmlResolver = null;
                    XmlDocument.LoadXml(value);
                    XmlNode = XmlDocument.DocumentElement;
                }
                Changed = false;
            }
        }

        public void LoadFromFile(string fileName)
        {
            LoadFromString(File.ReadAllText(fileName, Encoding.UTF8));
        }

        public void SaveToFile(string fileName)
        {
            string content;
            SaveToString(out content);
            File.WriteAllText(fileName, content, Encoding.UTF8);
        }

        /// <summary>
        /// A null stream leaves the store as it is; the stream stays open for its owner.
        /// </summary>
        public void LoadFromStream(Stream stream)
        {
            if (stream == null)
                return;
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true))
            {
                LoadFromString(reader.ReadToEnd());
            }
        }

        protected virtual void LoadFromString(string stringContent)
        {
            Xml = stringContent;
        }

        protected virtual void SaveToString(out string stringContent)
        {
            stringContent = Xml;
        }

        protected override void OnChange()
        {
            Changed = true;
            base.OnChange();
        }
    }
}
