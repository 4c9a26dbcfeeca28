/*
 * Provides the shared base for a WPF project manager: derived classes supply the creation,
 * cloning, loading, selection and edition logic through abstract members, while this class keeps
 * the edit and permission flags, the unload events and a list of repository containers. Every flag
 * setter raises PropertyChanged only when the value actually changes, using the matching
 * property-name constant. Repositories added here feed two paths: RetrievedFactories asks each one
 * for its factories, and InitRepositoriesOnNewComponent attaches each one to a new component.
 * Before-unload subscribers can veto an unload, and AfterUnload is raised once it is done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Concept.Model;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Base class for the project manager
    /// </summary>
    public abstract class ProjectManagerBase : INotifyPropertyChanged
    {
        // All those property names are the root for the subscription messages sent using the MessageManager
        public const string SubjectManager = "Manager";
        public const string SubjectPreview = "Preview";
        public const string SubjectEditor = "Editor";
        public const string SelectedProjectPropertyName = "SelectedProject";
        public const string ProjectInEditionPropertyName = "ProjectInEdition";
        public const string SelectedProjectNamePropertyName = "SelectedProjectName";
        public const string ReloadSelectedItemPropertyName = "ReloadSelectedItem";
        public const string FolderPropertyName = "Folder";
        public const string LoadSelectedItemPropertyName = "LoadSelectedItem";
        public const string ProjectListPropertyName = "ProjectList";
        public const string AddNewProjectPropertyName = "AddNewProject";
        public const string CloneProjectPropertyName = "CloneProject";
        public const string RemoveProjectPropertyName = "RemoveProject";
        public const string LoadedProjectPropertyName = "LoadedProject";
        public const string IsInEditionPropertyName = "IsInEdition";

        /// <summary>
        /// Starts false; DoBeforeEdit sets it and DoAfterEdit clears it, both through IsInEdition,
        /// so bindings are notified.
        /// </summary>
        private bool _isInEdition = false;

        #region Properties

        /// <summary>
        /// Each Can flag below starts true, so every action is permitted until something switches
        /// it off; each has a name constant that its setter passes to DoPropertyChanged.
        /// </summary>
        private bool _canAdd = true;
        public const string CanAddPropertyName = "CanAdd";

        private bool _canEdit = true;
        public const string CanEditPropertyName = "CanEdit";

        private bool _canRemove = true;
        public const string CanRemovePropertyName = "CanRemove";

        private bool _canLoad = true;
        public const string CanLoadPropertyName = "CanLoad";

        private bool _canUnload = true;
        public const string CanUnloadPropertyName = "CanUnload";

        private bool _canClone = true;
        public const string CanClonePropertyName = "CanClone";

        /// <summary>
        /// The name is exposed for displaying in the tab header
        /// </summary>
        public string Name { get; protected set; }

        public abstract List<string> ExistingProjectsNames { get; protected set; }

        /// <summary>
        /// Gets or sets the extension for the file to save
        /// </summary>
        /// <value>The file extension.</value>
        public string FileExtension { get; set; }

        /// <summary>
        /// When this holds a non-null value, RetrievedFactories returns it as is and skips building
        /// a collection.
        /// </summary>
        public ConceptFactories Factories { get; set; }

        public abstract bool Unload();
        public abstract ConceptComponent CreateComponent();
        public abstract ConceptComponent CloneComponent(ConceptComponent component);
        public abstract ConceptComponent CastComponent(ConceptComponent component);
        public abstract ConceptComponent CreateComponentFromFile(string fileName, Utils.MessageCollection messages);
        public abstract ConceptComponent GetLoadedProject();
        public abstract void SetLoadedComponent(ConceptComponent component);
        public abstract ConceptComponent GetSelectedProject();
        public abstract ConceptComponent GetProjectInEdition();
        public abstract void SetSelectedComponent(ConceptComponent component);
        /// <summary>
        /// Because this and the other hooks are internal abstract, only types in the same assembly
        /// can derive from this class.
        /// </summary>
        internal abstract void SetComponentInEdition(ConceptComponent component);
        public abstract ConceptComponent AddNewProject();
        public abstract void RemoveSelectedProject();
        public abstract ConceptComponent CloneSelectedProject();
        public abstract ConceptFactory Factory { get; }

        /// <summary>
        ///     Gets or sets where components are stored
        /// </summary>
        /// <value>The project folder.</value>
        [Obsolete("Please avoid using this property as it will be removed in next main version of ConceptHmi", false)]
        public abstract String RootFolder { get; set; }

        public abstract String Folder { get; set; }

        public abstract string LastFilename { get; set; }

        public abstract string SelectedProjectName { get; set; }


        /// <summary>
        /// With no explicit Factories, a new collection is built on every read and is not cached.
        /// Plugin factories are registered first, then each repository adds its own, in the order
        /// the repositories were added.
        /// </summary>
        public ConceptFactories RetrievedFactories
        {
            get
            {
                if (Factories != null)
                    return Factories;
                var factories = new ConceptFactories();
                foreach (var factory in PluginClassManager.AllFactories)
                {
                    factories.RegisterFactory(factory);
                }
                foreach (var repository in _repositories)
                {
                    repository.RetrieveProvidedFactories(factories);
                }
                return factories;
            }
        }

        /// <summary>
        /// Assigning the current value does nothing, so no duplicate change notification is raised.
        /// </summary>
        public bool IsInEdition
        {
            get { return _isInEdition; }
            set
            {
                if (_isInEdition != value)
                {
                    _isInEdition = value;
                    DoPropertyChanged(IsInEditionPropertyName);
                }
            }
        }

        public KeepingOpenChoices KeepOpenChoice { get; set; }

        #endregion
        #region Life cycle

        /// <summary>
        /// The base version only marks edition as started and always returns true; the component
        /// argument is not used here.
        /// </summary>
        internal virtual bool DoBeforeEdit(ConceptComponent component)
        {
            IsInEdition = true;
            return true;
        }

        /// <summary>
        /// The flag is cleared whether the edit was canceled or not; isCanceled is ignored in the
        /// base version.
        /// </summary>
        internal virtual void DoAfterEdit(ConceptComponent component, bool isCanceled =false)
        {
            IsInEdition = false;
        }

        /// <summary>
        /// Occurs after the unloading of component
        /// </summary>
        public event EventHandler AfterUnload;

        internal virtual void DoAfterUnLoad()
        {
            // Copying the delegate to a local first means a subscriber detaching between the null
            // check and the call cannot cause a null invocation.
            var handler = AfterUnload;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs before the unloading of component. This Event allow to know if an element is currently in use by a project and cancel the Unload
        /// </summary>
        public event BooleanHandler BeforeUnload;

        /// <summary>
        /// This method will be called before Unload process. It allow to know if an element is currently in use by a project and cancel the Unload
        /// </summary>
        internal virtual bool DoBeforeUnLoad(ConceptComponent component)
        {
            // With several subscribers, each handler is asked in turn and any one voting against
            // the unload cancels it.
            var handler = BeforeUnload;
            // With no subscribers the unload is allowed and true is returned.
            if (handler != null)
            {
                var args = new Utils.EventArgs<ConceptComponent>(component);
                // Subscribers run in subscription order and the loop stops at the first false; for
                // example, with three subscribers where the second returns false, the third is
                // never called and the result is false.
                foreach (BooleanHandler subscriber in handler.GetInvocationList())
                {
                    if (!subscriber(this, args))
                        return false;
                }
            }

            return true;
        }

        #endregion

        /// <summary>
        /// CanAdd and the other Can properties below follow the same rule as IsInEdition: they
        /// notify only on an actual change.
        /// </summary>
        public bool CanAdd
        {
            get { return _canAdd; }
            set
            {
                if (_canAdd != value)
                {
                    _canAdd = value;
                    DoPropertyChanged(CanAddPropertyName);
                }
            }
        }

        public bool CanEdit
        {
            get { return _canEdit; }
            set
            {
                if (_canEdit != value)
                {
                    _canEdit = value;
                    DoPropertyChanged(CanEditPropertyName);
                }
            }
        }

        public bool CanRemove
        {
            get { return _canRemove; }
            set
            {
                if (_canRemove != value)
                {
                    _canRemove = value;
                    DoPropertyChanged(CanRemovePropertyName);
                }
            }
        }

        public bool CanLoad
        {
            get { return _canLoad; }
            set
            {
                if (_canLoad != value)
                {
                    _canLoad = value;
                    DoPropertyChanged(CanLoadPropertyName);
                }
            }
        }

        public bool CanUnload
        {
            get { return _canUnload; }
            set
            {
                if (_canUnload != value)
                {
                    _canUnload = value;
                    DoPropertyChanged(CanUnloadPropertyName);
                }
            }
        }

        public bool CanClone
        {
            get { return _canClone; }
            set
            {
                if (_canClone != value)
                {
                    _canClone = value;
                    DoPropertyChanged(CanClonePropertyName);
                }
            }
        }

        /// <summary>
        /// Each Before hook returns a bool, while each After hook returns nothing and receives the
        /// affected component, except DoAfterRemove, which takes none.
        /// </summary>
        internal abstract bool DoBeforeLoad(ConceptComponent component);
        internal abstract void DoAfterLoad(ConceptComponent component);
        internal abstract bool DoBeforeAdd();
        internal abstract void DoAfterAdd(ConceptComponent component);
        internal abstract bool DoBeforeClone(ConceptComponent component);
        internal abstract void DoAfterClone(ConceptComponent component);
        internal abstract bool DoBeforeRemove(ConceptComponent component);
        internal abstract void DoAfterRemove();
        internal abstract void DoInitialization();
        #region Repositories
        /// <summary>
        /// Insertion order matters, because RetrievedFactories and InitRepositoriesOnNewComponent
        /// both walk this list from first to last.
        /// </summary>
        List<ConceptContainer> _repositories = new List<ConceptContainer>();
        /// <summary>
        /// A container may appear only once; Contains compares with Equals, so adding an equal
        /// container again throws instead of being ignored.
        /// </summary>
        public void AddRepository(ConceptContainer container)
        {
            if (!(_repositories.Contains(container)))
            {
                _repositories.Add(container);
            }
            else
            {
                throw new NotSupportedException(string.Format("Repository '{0}' already in the repositories of '{1}'", container.Name, Name));
            }
        }

        public void RemoveRepository(ConceptContainer container)
        {
            if (_repositories.Contains(container))
            {
                _repositories.Remove(container);
                // The registry release runs once per removed repository, so clearing three
                // repositories calls it three times.
                ConceptRegistry.Registry.ReleaseReferences(null);
            }
            else
            {
                // Removing a container that was never added, or was already removed, throws rather
                // than being silently ignored.
                throw new NotSupportedException(string.Format("Repository '{0}' does not exist in the repositories of '{1}'", container.Name, Name));
            }
        }

        public bool ContainsRepository(ConceptContainer container)
        {
            return _repositories.Contains(container);
        }
        public void ClearRepositories()
        {
            // Removing index 0 through RemoveRepository, rather than clearing the list directly,
            // makes every removal trigger the registry release; with an empty list the loop does
            // nothing.
            while (_repositories.Count > 0)
            {
                RemoveRepository(_repositories[0]);
            }
        }

        /// <summary>
        /// Attaches every repository currently held by the manager to the given component, in list
        /// order; repositories added later do not reach components that were already initialized.
        /// </summary>
        protected void InitRepositoriesOnNewComponent(ConceptComponent component)
        {
            foreach (var repository in _repositories)
            {
                component.AddRepository(repository);
            }
        }
        #endregion

        #region INotifyPropertyChanged Membres

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Uses the same local-copy pattern as DoAfterUnLoad, so raising the event is skipped
        /// cleanly when no one is subscribed.
        /// </summary>
        protected void DoPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
