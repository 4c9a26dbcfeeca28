/*
 * Builds a tree of storage nodes over one shared XmlDocument. Each node wraps one element and
 * caches wrappers for its children, keyed by their encoded element names. Paths are normalized,
 * split on NodePathSeparator and walked by FindNode, which can create missing elements along the
 * way. A value is the first text child of its element. Each change raises Change, and every cached
 * child's Change is forwarded to its parent, so the root hears changes made anywhere below it. All
 * public operations lock the shared XmlDocument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Concept.Utils
{
    public class XmlDataStoreNode : DataStoreNode
    {
        /// <summary>
        /// Keeps one wrapper per child element, so repeated lookups return the same object with a
        /// single Change subscription.
        /// </summary>
        private Hashtable _childrenDataStoreNodes;

        public override bool HasItem(string path)
        {
            lock (XmlDocument)
                {
                    // Passing false means a lookup never creates elements.
                    return FindNode(path, false) != null;
                }
        }

        public override void DeleteItem(string path)
        {
            XmlDataStoreNode node;

            lock (XmlDocument)
                {

                    var newPath = NormalizePath(path);
                    string property;
                    StringUtils.Extract(out property, ref newPath, NodePathSeparator);

                    property = XmlConvert.EncodeName(property);

                    // Only children already reached through FindNode are in this cache. A child
                    // element that is present in the XML but was never looked up is not deleted.
                    node = _childrenDataStoreNodes[property] as XmlDataStoreNode;
                    if (node != null)
                        {
                            var child = XmlNode[property];

                            bool deleteNode = false;
                            if (newPath != "")
                                {
                                    // The deeper part is deleted first, so the emptiness check
                                    // below sees this element as it is afterwards.
                                    node.DeleteItem(newPath);
                                } else
                            {
                                deleteNode = true;
                            }

                            if (child != null)
                                {
                                    /* delete that property only if there is no more any child in it */
                                    deleteNode |= child.ChildNodes.Count == 0;
                                }

                            if (deleteNode)
                                {
                                    _childrenDataStoreNodes.Remove(property);
                                    XmlNode.RemoveChild(child);
                                }
                        }
                }
            // Raised outside the lock, and only when a cached child was found.
            if (node != null)
                OnChange();
        }

        public override void Clear()
        {
            lock (XmlDocument)
                {
                    // Removes text and elements alike, then empties the cache.
                    while (XmlNode.ChildNodes.Count > 0)
                        XmlNode.RemoveChild(XmlNode.ChildNodes[0]);

                    _childrenDataStoreNodes.Clear();
                }
            OnChange();
        }

        public override string ReadString(string path, string defaultValue, IMessageCollector messageCollector)
        {
            lock (XmlDocument)
                {

                    string newPath = NormalizePath(path);

                    var node = FindNode(newPath, false);
                    if (node != null)
                        {

                            XmlNode textNode = null;
                            foreach (XmlNode child in node.XmlNode.ChildNodes)
                                {
                                    if (child is XmlText)
                                        {
                                            textNode = child;
                                            break;
                                        }
                                }
                            // An element that exists but has no text yields "" with no warning;
                            // only a missing element gives the default.
                            if (textNode != null)
                                return textNode.Value;
                            else
                                return "";
                        } else
                    {
                        ConceptUtilsUtils.WarnPropertyNotFound(messageCollector, this, newPath, defaultValue);

                        return defaultValue;
                    }
                }
        }

        public override void WriteString(string path, string value)
        {
            lock (XmlDocument)
                {
                    string newPath = NormalizePath(path);
                    // Passing true creates every missing element along the path.
                    var node = FindNode(newPath, true);

                    var textNode = node.XmlNode.ChildNodes.OfType<XmlText>().FirstOrDefault();
                    // An empty value removes only the text node; child elements of the element
                    // stay in place.
                    if (textNode == null && !string.IsNullOrEmpty(value))
                        node.XmlNode.AppendChild(XmlDocument.CreateTextNode(value));
                    else if (textNode != null && string.IsNullOrEmpty(value))
                        {
                            var element = textNode.ParentNode as XmlElement;
                            if (element != null)
                            {
                                element.RemoveChild(textNode);
                                // IsEmpty makes the element serialize in short form once its last
                                // child is gone.
                                if (!element.HasChildNodes)
                                    element.IsEmpty = true;
                            }
                        }
                    else if (textNode != null)
                        textNode.Value = value;
                }
            // Raised on every call, even when the value did not change.
            OnChange();
        }

        public override IDataStoreNode GetNode(string path, bool forceCreate)
        {
            lock (XmlDocument)
                {
                    return FindNode(path, forceCreate);
                }
        }

        internal XmlDataStoreNode(string rootName)
        {
            XmlDocument = new XmlDocument();
            // Called before the cache exists; on a new document DocumentElement is null, so the
            // branch that clears the cache is not reached.
            CreateRootNode(rootName);
            _childrenDataStoreNodes = new Hashtable();
        }


        internal void CreateRootNode(string rootName)
        {
            // Replacing the root drops the whole old tree and all cached child wrappers.
            if (XmlDocument.DocumentElement != null)
                {
                    XmlDocument.RemoveChild(XmlDocument.DocumentElement);
                    _childrenDataStoreNodes.Clear();
                }

            rootName = NormalizePath(rootName);

            // EncodeName escapes characters that are not valid in XML names, which is why cache
            // keys and element names are both encoded.
            var rootElement = XmlDocument.CreateElement(XmlConvert.EncodeName(rootName));

            XmlNode = rootElement;
            XmlDocument.AppendChild(XmlNode);
        }



        internal XmlNode XmlNode { get; set; }
        internal XmlDocument XmlDocument { get; private set; }


        public override string GetPath()
        {
            lock (XmlDocument)
                {
                    var node = XmlNode;
                    var first = true;
                    var path = "";

                    // Walks up to the root but leaves it out, so the root yields "". Example:
                    // root, then Loggers, then Trace gives "Loggers" + separator + "Trace", using
                    // the encoded names.
                    while (node != null && node != XmlDocument.DocumentElement)
                        {
                            if (first)
                                first = false;
                            else
                                path = NodePathSeparator + path;
                            path = node.Name + path;

                            node = node.ParentNode;
                        }

                    return path;
                }
        }

        public ConceptWeakEventSource Change = new ConceptWeakEventSource();

        protected virtual void OnChange()
        {
            Change.RaiseEvent();
        }

        protected string NormalizePath(string path)
        {
            // " : " is replaced before spaces, so "A : B" becomes "A-B" and not "A_:_B". Then
            // backslashes become the separator and the remaining spaces become underscores.
            // Applying it a second time gives the same result.
            path = path.Replace(" : ", "-");
            path = path.Replace("\\", NodePathSeparator);

            return path.Replace(' ', '_');
        }

        private XmlDataStoreNode(XmlDocument document, XmlNode node)
        {
            XmlDocument = document;
            XmlNode = node;
            _childrenDataStoreNodes = new Hashtable();
        }

        private XmlDataStoreNode FindNode(string path, bool forceCreate)
        {
            string property;
            string newPath = NormalizePath(path);

            StringUtils.Extract(out property, ref newPath, NodePathSeparator);

            property = XmlConvert.EncodeName(property);

            // The indexer returns the first child element with this name, so duplicate names
            // resolve to the first one.
            var child = XmlNode[property];
            if (child == null)
                {
                    if (forceCreate)
                        child = (XmlElement) XmlNode.AppendChild(XmlDocument.CreateElement(property));
                    else
                        return null;
                }

            XmlDataStoreNode node = _childrenDataStoreNodes[property] as XmlDataStoreNode;
            if (node == null)
                {
                    node = new XmlDataStoreNode(XmlDocument, child);
                    // Subscribed once per cached wrapper, so changes bubble one level up at a time
                    // to the root.
                    node.Change.Event += leftNode_Change;
                    _childrenDataStoreNodes[property] = node;
                }

            // Recursion continues on the child until no path remains.
            if (newPath == "")
                return node;
            else
                return node.FindNode(newPath, forceCreate);
        }

        private void leftNode_Change(object sender, EventArgs e)
        {
            OnChange();
        }

    }
}
