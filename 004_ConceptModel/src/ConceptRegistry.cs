/*
 * Process-wide registry that maps referential names to containers and keeps weak references to
 * every live link. Changes to a referential or repository can therefore make the affected links
 * drop their resolved targets. ConceptLink adds itself through RegisterLink and leaves through
 * UnregisterLink, and every public operation locks the single instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Concept.Utils;

namespace Concept.Model
{
    public class ConceptRegistry
    {
        static ConceptRegistry _registry;
        Hashtable _hashtable;
        internal List<ConceptWeakReference<ConceptLink>> _links;

        static ConceptRegistry()
        {
            _registry = new ConceptRegistry();
        }

        ConceptRegistry()
        {
            _hashtable = new Hashtable();
            _links = new List<ConceptWeakReference<ConceptLink>>();
        }

        public static ConceptRegistry Registry
        {
            get { return _registry; }
        }

        public void RegisterReferential(ConceptContainer container)
        {
            lock (this)
            {
                // Unregistering first releases the links that name this container in Referentials
                // and removes any entry under the same name. As a result Hashtable.Add does not
                // throw on re-registration, and the newer container replaces the older one.
                UnregisterReferential(container);
                _hashtable.Add(container.Name, container);
            }
        }

        public void UnregisterReferential(ConceptContainer container)
        {
            lock (this)
            {
                foreach (var single in _links)
                {
                    if ((single.Reference != null) && StringUtils.Contains(single.Reference.Referentials, container.Name))
                        single.Reference.ReleaseReferences();
                }
                _hashtable.Remove(container.Name);
            }
        }

        /// <summary>
        /// With no container, every live link releases its targets. Otherwise, links that have
        /// Repositories are matched by containment, and links without them are matched by
        /// referential name.
        /// </summary>
        public void ReleaseReferences(ConceptContainer container = null)
        {
            lock (this)
            {
                foreach (var single in _links)
                {
                    if (single.Reference != null)
                    {
                        if (container == null)
                            single.Reference.ReleaseReferences();
                        else if (single.Reference.Repositories != null)
                        {
                            if (single.Reference.Repositories.Contains(container))
                                single.Reference.ReleaseReferences();
                        }
                        else if (StringUtils.Contains(single.Reference.Referentials, container.Name))
                            single.Reference.ReleaseReferences();
                    }
                }
            }
        }

        public ConceptContainer? FindReferentialByName(string name)
        {
            // Returns null for an unknown name, since the Hashtable indexer yields null for a
            // missing key.
            lock (this)
                return _hashtable[name] as ConceptContainer;
        }

        internal void RegisterLink(ConceptLink link)
        {
            lock (this)
                _links.Add(new ConceptWeakReference<ConceptLink>(link));
        }
        
        internal void UnregisterLink(ConceptLink link)
        {
            lock (this)
                for (int i = _links.Count - 1; i >= 0; i--)
                {
                    if ((_links[i].Reference == link) || (_links[i].Reference == null))
                        _links.RemoveAt(i);
                }
        }
    }
}
