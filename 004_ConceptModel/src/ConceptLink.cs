/*
 * Base class for links that point from a concept element to other elements through a stored path
 * string. Each instance adds itself to the shared ConceptRegistry when constructed and removes
 * itself on Dispose, so the registry can tell links to drop their resolved targets when a
 * referential or repository changes. LinkedItemPath turns a target into a path and ResolveLink
 * turns a path back into an element, so subclasses can persist the path and rebuild the target
 * later. CanAccept, driven by ItemType and the optional Filter event, decides which elements
 * LinkableObjects offers.
 */
using System;
using System.Collections.Generic;

using Concept.Utils;

namespace Concept.Model
{
    [ConceptViewVisible(true)]
    public abstract class ConceptLink : ConceptElement
    {
        protected const string DisplayValuePropertyName = "DisplayValue";
        protected const string LinkDiagnosticPropertyName = "LinkDiagnostic";
        public const string EntryLinkPath = "LinkPath";
        public ConceptWeakEventSource LinkChanged;
        public ConceptWeakEventSource BeforeLinkChanged;
        bool _isDisposed;

        public ConceptLink()
        {
            ConceptRegistry.Registry.RegisterLink(this);
            // The single entry "." makes LinkableObjects search the link's own RootContainer when
            // no Repositories are set.
            Referentials = new string[] { "." };
            LinkChanged = new ConceptWeakEventSource{Sender = this};
            BeforeLinkChanged = new ConceptWeakEventSource { Sender = this };
            SetDefaultValues();
        }

        public abstract string DisplayValue { get; }

        public bool ElementLinked { get; set; }

        public abstract bool IsLinkedTo(ConceptElement reference);

        /// <summary>
        /// Rejects any element for which ConceptUtilsUtils.IsA against ItemType fails. Otherwise
        /// each Filter handler may set Accept to false, and the value left after all handlers run
        /// is returned. With no Filter handler, every element of a matching type is accepted.
        /// </summary>
        public virtual bool CanAccept(ConceptElement reference)
        {
            if (ConceptUtilsUtils.IsA(reference.GetType(), ItemType))
            {
                if (Filter != null)
                {
                    var ev = new FilterEventArgs<ConceptElement>();
                    ev.Item = reference;
                    ev.Accept = true;
                    Filter(this, ev);
                    return ev.Accept;
                }
                return true;
            }
            return false;
        }

        public virtual Type ItemType
        {
            get { return typeof(ConceptElement); }
        }

        public IEnumerable<string> Referentials { get; set; }
		
        public event FilterEvent<ConceptElement> Filter;

        /// <summary>
        /// Returns an empty string when reference or this link's RootContainer is null. For a
        /// target under the same root, the result starts at "." (the link's Container), adds "\.."
        /// for each level climbed, then names each step down. Example: the link is in container A,
        /// the target X is inside B, and A and B sit directly under root R. Climbing once gives
        /// ".\..", and the walk down then yields ".\..\B\X".
        /// </summary>
        public string LinkedItemPath(ConceptElement reference)
        {
            string result = string.Empty;
            if (reference != null && RootContainer != null)
            {
                if (reference.RootContainer == RootContainer)
                {
                    result = ".";
                    ConceptContainer basePath = Container;
                    // Climbs until basePath is a parent of reference. The second loop relies on
                    // reference's Container chain reaching that same basePath.
                    while (!reference.HasParent(basePath))
                    {
                        result += @"\..";
                        basePath = basePath.Container;
                    }
                    string current = string.Empty;
                    var item = reference;
                    while (item != basePath)
                    {
                        current = @"\" + item.Name + current;
                        item = item.Container;
                    }
                    result += current;
                }
                else
                {
                    // Targets under another root are written as "\Repository\...\Name", using the
                    // first repository that contains them. If Repositories is set but none
                    // contains the target, the result stays empty.
                    IEnumerable<ConceptContainer> repositories = Repositories;
                    if (repositories != null)
                    {
                        foreach (ConceptContainer repository in repositories)
                        {
                            if (reference.HasParent(repository))
                            {
                                result = reference.Name;
                                var item = reference.Container;
                                while (item != repository)
                                {
                                    result = item.Name + @"\" + result;
                                    item = item.Container;
                                }
                                result = @"\" + repository.Name + @"\" + result;
                                break;
                            }
                        }
                    }
                    else
                        result = @"\" + reference.Path;
                }
            }
            return result;
        }
		
        /// <summary>
        /// Enumerated lazily. When Repositories is set, Referentials are ignored, and a referential
        /// name that is not registered in ConceptRegistry is skipped.
        /// </summary>
        public IEnumerable<ConceptElement> LinkableObjects
        {
            get
            {
                IEnumerable<ConceptContainer> repositories = Repositories;
                if (repositories != null)
                {
                    foreach (ConceptContainer repository in repositories)
                        foreach (ConceptElement element in GetAllAcceptedNestedItems(repository))
                            yield return element;
                }
				else
                    foreach (string path in Referentials)
                    {
                        ConceptContainer referential;
                        if (StringUtils.SameText(path, "."))
                            referential = RootContainer;
                        else
                            referential = ConceptRegistry.Registry.FindReferentialByName(path);
                        if (referential != null)
                            foreach (ConceptElement item in GetAllAcceptedNestedItems(referential))
                                yield return item;
                    }
            }
        }
		
        /// <summary>
        /// Inverse of LinkedItemPath. A leading backslash means the first segment names a
        /// repository, or a registered referential when there are no Repositories. Otherwise the
        /// first segment must be ".", and the rest is looked up with Find from the link's
        /// Container. Any other first segment, or an unknown repository name, yields null.
        /// </summary>
        protected ConceptElement ResolveLink(string linkPath)
        {
            ConceptContainer? result = null;
            string path;
            if (linkPath.StartsWith(@"\"))
            {
                path = linkPath.Substring(@"\".Length);
                StringUtils.Extract(out string refeName, ref path, @"\");
                IEnumerable<ConceptContainer> repositories = Repositories;
                if (repositories != null)
                {
                    foreach (ConceptContainer repository in repositories)
                        if (repository.Name == refeName)
                        {
                            result = repository;
                            break;
                        }
                }
				else
					result = ConceptRegistry.Registry.FindReferentialByName(refeName);
            }
            else 
            {
                path = linkPath;
                StringUtils.Extract(out string refeName, ref path, @"\");
                if (StringUtils.SameText(refeName, "."))
                    result = Container;
                else
                    result = null;
            }
            return result != null ? result.Find(path) : null;
        }

        /// <summary>
        /// Unhooks the old target before hooking the new one, so the link follows only the current
        /// target's IdentityChanged event. A null newReference just unhooks.
        /// </summary>
        protected void RegisterReferenceIdentityChange(ConceptElement newReference, ConceptElement? oldReference = null)
        {
            UnRegisterReferenceIdentityChange(oldReference);
            if (newReference != null)
            {
                newReference.IdentityChanged.Event += ReferenceIdentityChanged;
            }
        }

        protected void UnRegisterReferenceIdentityChange(ConceptElement? oldReference)
        {
            if (oldReference != null)
                oldReference.IdentityChanged.Event -= ReferenceIdentityChanged;
        }

        void ReferenceIdentityChanged(object sender, EventArgs e)
        {
            ReferenceIdentityChange(sender as ConceptElement);
        }
		
        IEnumerable<ConceptElement> GetAllAcceptedNestedItems(ConceptContainer container)
        {
            foreach (ConceptElement element in container.AllNestedItems)
            {
                if (CanAccept(element))
                    yield return element;
            }
        }
		
        protected virtual void ReferenceIdentityChange(ConceptElement reference)
        {
        }

        protected virtual void OnChange()
        {
            LinkChanged.RaiseEvent();
        }

        protected virtual void OnBeforeChange()
        {
            BeforeLinkChanged.RaiseEvent();
        }

        /// <summary>
        /// Runs once, and only when disposing managed resources. Cached targets are released before
        /// the link leaves the registry, and _isDisposed stops a second pass.
        /// </summary>
        public override void Dispose(bool disposeManagedResources)
        {
            if (!_isDisposed & disposeManagedResources)
            {
                ReleaseReferences();
                ConceptRegistry.Registry.UnregisterLink(this);
                _isDisposed = true;
                base.Dispose(disposeManagedResources);
            }
        }
        
        public abstract void ReleaseReferences(bool notifyLinkChanged = true);

        public abstract ConceptLinkDiagnostic LinkDiagnostic { get; }
        public abstract string DiagnosticText { get; }
		
        /// <summary>
        /// Shared by every link. Subclasses check it together with ElementLinked to decide whether
        /// an identity change rewrites the stored path or drops the cached target.
        /// </summary>
        public static bool LinkedToElement {get; set;}
    }
}
