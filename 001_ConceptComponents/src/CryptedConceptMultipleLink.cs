/*
 * Multiple link whose stored paths are encrypted with StringUtils.SimpleEncrypt and decrypted with
 * SimpleDecrypt. Each entry uses Key plus its position in the list. Reading must use the same Key
 * and the same order as writing, or the paths will not decrypt correctly.
 */
using System;
using System.Collections.Generic;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components
{
    public class CryptedConceptMultipleLink<T> : ConceptMultipleLink<T> where T : ConceptElement
    {
        const string CryptedLinkEntry = "CryptedPath";

        /// <summary>
        /// Key used to crypt the link paths
        /// </summary>
        public int Key { get; set; }

        public override void ReadFrom(IDataStoreNode node, ConceptFactories factories, IMessageCollector messageCollector)
        {
            // OnBeforeChange and OnChange bracket the replacement, and the lock covers only the
            // assignment of LinkPaths.
            OnBeforeChange();

            lock (this)
            {
                LinkPaths = ReadCryptedRightsLink(node, messageCollector);
            }
            OnChange();
        }

        public override void WriteTo(IDataStoreNode node)
        {
            WriteCryptedRightsLinks(node, LinkPaths);
        }

        IEnumerable<string> ReadCryptedRightsLink(IDataStoreNode node, IMessageCollector messageCollector)
        {
            var decryprtedRightsLinks = new List<string>();
            foreach (var cryptedRightsLink in node.ReadStrings(CryptedLinkEntry, messageCollector))
            {
                // Count before the Add is the entry's index. With Key 100, the first path is
                // decrypted with 100 and the third with 102.
                decryprtedRightsLinks.Add(StringUtils.SimpleDecrypt(cryptedRightsLink, Key + decryprtedRightsLinks.Count));    
            }

            return decryprtedRightsLinks;
        }
        void WriteCryptedRightsLinks(IDataStoreNode node, IEnumerable<string> rightsLink)
        {
            var encryptedRightsLinks = new List<string>();
            foreach (var rightsLinkPath in rightsLink)
            {
                // Same index offset as when reading: entry n is encrypted with Key + n.
                encryptedRightsLinks.Add(StringUtils.SimpleEncrypt(rightsLinkPath, Key + encryptedRightsLinks.Count));
            }

            // All encrypted paths are written as one string list under the single CryptedPath
            // entry.
            node.WriteStrings(CryptedLinkEntry, encryptedRightsLinks);
        }
    }
}
