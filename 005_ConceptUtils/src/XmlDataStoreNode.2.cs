/*
 * Stores settings as a tree of XML elements and exposes each element through an XmlDataStoreNode
 * wrapper. A path is normalized and split at NodePathSeparator, and FindNode walks it one segment
 * at a time. It creates elements when asked and caches one wrapper per child name in a Hashtable.
 * All wrappers in a tree share one XmlDocument and lock on it. Each parent subscribes to its child
 * wrappers' Change events, so a change anywhere bubbles up to the root; the public mutators raise
 * Change outside their own lock block.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;

namespace Concept.Utils
{
    public class XmlDataStoreNode : DataStoreNode
    {
        internal XmlDataStoreNode(string rootName)
        {
            XmlDocument = new XmlDocument();
            // A fresh document has no root yet, so CreateRootNode skips clearing the cache, which
            // is created only on the next line.
            CreateRootNode(rootName);
            _childrenDataStoreNodes = new Hashtable();
        }

        /// <summary>
        /// Any existing root is removed, with the nodes cached under it, before the new element is
        /// appended as the document element.
        /// </summary>
        internal void CreateRootNode(string rootName)
        {
            if (XmlDocument.DocumentElement != null)
            {
                XmlDocument.RemoveChild(XmlDocument.DocumentElement);
                _childrenDataStoreNodes.Clear();
            }
            XmlNode = XmlDocument.CreateElement(NormalizePath(rootName));
            XmlDocument.AppendChild(XmlNode);
        }
        internal XmlNode XmlNode
        {
            get;
            set;
        }

        internal XmlDocument XmlDocument
        {
            get;
            private set;
        }

        private Hashtable _childrenDataStoreNodes;

        private XmlDataStoreNode(XmlDocument document, XmlNode node)
        {
            XmlDocument = document;
            XmlNode = node;
            _childrenDataStoreNodes = new Hashtable();
        }

        public override bool HasItem(string path)
        {
            lock (XmlDocument)
            {
                return FindNode(path, false) != null;
            }
        }

        public override void WriteString(string path, string value)
        {
            lock (XmlDocument)
            {
                string normalizedPath = NormalizePath(path);
                XmlDataStoreNode node = FindNode(normalizedPath, true);
                // Only the first text child is considered, and element children of the node are
                // left alone.
                var textNode = node.XmlNode.ChildNodes.OfType<XmlText>().FirstOrDefault();

                // A null or empty value with no existing text changes no content. FindNode has
                // still created the element, though, and Change is still raised.
                if (textNode == null && !String.IsNullOrEmpty(value))
                {
                    node.XmlNode.AppendChild(XmlDocument.CreateTextNode(value));
                }
                else if (textNode != null)
                {
                    if (String.IsNullOrEmpty(value))
                    {
                        if (textNode.ParentNode is XmlElement parentElement)
                        {
                            parentElement.RemoveChild(textNode);
                            // With no children left, the element is written in short form, as in
                            // <Name />.
                            if (!parentElement.HasChildNodes)
                                parentElement.IsEmpty = true;
                        }
                    }
                    else
                    {
                        textNode.Value = value;
                    }
                }
            }
            OnChange();
        }

        public override string ReadString(string path, string defaultValue, IMessageCollector messageCollector)
        {
            lock (XmlDocument)
            {
                string normalizedPath = NormalizePath(path);

                XmlDataStoreNode node = FindNode(normalizedPath, false);
                if (node != null)
                {
                    XmlNode n = null;
                    foreach (XmlNode x in node.XmlNode.ChildNodes)
                    {
                        if (x is XmlText)
                        {
                            n = x;
                            break;
                        }
                    }
                    if (n is XmlText)
                    {
                        return n.Value;
                    }

                    // An existing element without text yields an empty string, not defaultValue,
                    // and no warning is given.
                    return "";
                }
                ConceptUtilsUtils.WarnPropertyNotFound(messageCollector, this, normalizedPath, defaultValue);
                return defaultValue;
            }
        }

        public override void DeleteItem(string path)
        {
            XmlDataStoreNode nodeToRemove;
            lock (XmlDocument)
            {
                string firstPathPart;
                string normalizedPath = NormalizePath(path);
                StringUtils.Extract(out firstPathPart, ref normalizedPath, NodePathSeparator);

                // Only children already reached through FindNode have a cached wrapper. An element
                // that exists in the XML but was never looked up is not deleted, and no change is
                // raised.
                nodeToRemove = _childrenDataStoreNodes[firstPathPart] as XmlDataStoreNode;
                if (nodeToRemove != null)
                {
                    XmlNode xmlToRemove = XmlNode[firstPathPart];
                    bool remove = false;

                    if (normalizedPath != "")
                    {
                        nodeToRemove.DeleteItem(normalizedPath);
                    }
                    else
                    {
                        remove = true;
                    }
                    // The parent element is also removed once it is empty. Deleting b below a,
                    // when a holds only b, removes both a and b.
                    if (xmlToRemove != null)
                    {
                        remove |= (xmlToRemove.ChildNodes.Count == 0);
                    }
                    if (remove)
                    {
                        _childrenDataStoreNodes.Remove(firstPathPart);
                        XmlNode.RemoveChild(xmlToRemove);
                    }
                }
            }
            if (nodeToRemove != null)
            {
                OnChange();
            }
        }

        public override void Clear()
        {
            lock (XmlDocument)
            {
                // Text children are removed as well as element children. The wrapper cache is
                // emptied so that stale wrappers are not returned.
                while (XmlNode.ChildNodes.Count > 0)
                {
                    XmlNode.RemoveChild(XmlNode.ChildNodes[0]);
                }

                _childrenDataStoreNodes.Clear();
            }
            OnChange();
        }

        public ConceptWeakEventSource Change = new ConceptWeakEventSource();

        protected virtual void OnChange()
        {
            Change.RaiseEvent();
        }

        protected string NormalizePath(string path)
        {
            // Order matters: " : " is replaced before spaces, so "Axis 1 : Speed" becomes
            // "Axis_1-Speed" rather than "Axis_1_:_Speed". Backslashes become NodePathSeparator.
            path = path.Replace(" : ", "-");
            path = path.Replace("\\", NodePathSeparator);
            return path.Replace(' ', '_');
        }

        private XmlDataStoreNode FindNode(string path, bool forceCreate)
        {
            string firstPathPart;
            string childPath = NormalizePath(path);
            StringUtils.Extract(out firstPathPart, ref childPath, NodePathSeparator);

            // The indexer returns the first child element with that name, so later siblings with
            // the same name are never reached.
            XmlNode theNode = XmlNode[firstPathPart];

            if (theNode == null)
            {
                if (forceCreate)
                {
                    theNode = XmlNode.AppendChild(XmlDocument.CreateElement(firstPathPart));
                }
                else
                {
                    return null;
                }
            }

            var result = _childrenDataStoreNodes[firstPathPart] as XmlDataStoreNode;
            // Caching the wrapper keeps one event subscription per child and returns the same
            // wrapper on later lookups.
            if (result == null)
            {
                result = new XmlDataStoreNode(XmlDocument, theNode);
                result.Change.Event += leftNode_Change;
                _childrenDataStoreNodes[firstPathPart] = result;
            }

            if (childPath == "")
            {
                return result;
            }
            // The rest of the path is resolved inside the child, one segment per level.
            return result.FindNode(childPath, forceCreate);
        }

        private void leftNode_Change(object sender, EventArgs e)
        {
            OnChange();
        }

        public override IDataStoreNode GetNode(string path, bool forceCreate)
        {
            lock (XmlDocument)
            {
                return FindNode(path, forceCreate);
            }
        }

        public override string GetPath()
        {
            lock (XmlDocument)
            {
                string path = "";
                XmlNode x = XmlNode;
                bool first = true;
                // Names are prepended while walking up to the root element, which is not included.
                // The root itself yields an empty path, and b under a gives a, then
                // NodePathSeparator, then b.
                while (x != null && x != XmlDocument.DocumentElement)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        path = NodePathSeparator + path;
                    }

                    path = x.Name + path;
                    x = x.ParentNode;
                }

                return path;
            }
        }
    }
}
