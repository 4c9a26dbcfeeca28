/*
 * Abstract base for a WPF-bindable project manager. It holds permission flags for add, edit,
 * remove, load, unload and clone, plus an edit-in-progress flag, and raises PropertyChanged for
 * each flag only when its value actually changes. Subclasses supply project storage, selection,
 * creation, folders and the lifecycle hooks. DoBeforeEdit and DoAfterEdit switch IsInEdition on
 * and off, so a listener bound to it sees true, then false, around an edit.
 */
using System.Collections.Generic;
using Concept.Model;
using Concept.Utils;

namespace Concept.Components.Wpf
{
    public abstract class ProjectManagerBase : System.ComponentModel.INotifyPropertyChanged
    {
        #region Constants

        public const string SubjectManager = "Manager";
        public const string SubjectPreview = "Preview";
        public const string SubjectEditor = "Editor";
        /// <summary>
        /// The property names raised by this class itself are IsInEditionPropertyName and the six
        /// Can* names. The other names are never passed to DoPropertyChanged in the members shown
        /// here.
        /// </summary>
        public const string SelectedProjectPropertyName = "SelectedProject";
        public const string SelectedProjectNamePropertyName = "SelectedProjectName";
        public const string ReloadSelectedItemPropertyName = "ReloadSelectedItem";
        public const string FolderPropertyName = "Folder";
        public const string LoadSelectedItemPropertyName = "LoadSelectedItem";
        public const string ProjectListPropertyName = "ProjectList";
        public const string AddNewProjectPropertyName = "AddNewProject";
        public const string CloneProjectPropertyName = "CloneProject";
        public const string RemoveProjectPropertyName = "RemoveProject";
        public const string IsInEditionPropertyName = "IsInEdition";
        public const string CanAddPropertyName = "CanAdd";
        public const string CanEditPropertyName = "CanEdit";
        public const string CanRemovePropertyName = "CanRemove";
        public const string CanLoadPropertyName = "CanLoad";
        public const string CanUnloadPropertyName = "CanUnload";
        public const string CanClonePropertyName = "CanClone";
        #endregion

        #region Fields

        /// <summary>
        /// The setter is protected, so only derived classes can assign Name. Outside code can only
        /// read it.
        /// </summary>
        private string _name;

        /// <summary>
        /// Gets the name of the <see cref="ProjectManagerBase"/>
        /// </summary>
        public string Name
        {
            get { return _name; }
            protected set { _name = value; }
        }

        private string _filext;

        public string FileExtension
        {
            get { return _filext; }
            set { _filext = value; }
        }

        /// <summary>
        /// Starts as null and nothing in this class checks it, so it has no value until a caller or
        /// subclass assigns one.
        /// </summary>
        private ConceptFactories _factories = null;

        public ConceptFactories Factories
        {
            get { return _factories; }
            set { _factories = value; }
        }
        #endregion

        #region IsInEdition

        private bool _isInEdition = false;

        public bool IsInEdition
        {
            get
            {
                return _isInEdition;
            }

            set
            {
                // The equality guard means assigning the current value raises no event. This
                // avoids redundant binding refreshes and handler loops that would set the same
                // value again.
                if (_isInEdition != value)
                {
                    _isInEdition = value;
                    DoPropertyChanged(IsInEditionPropertyName);
                }
            }
        }
        #endregion

        #region KeepOpenChoice
        /// <summary>
        /// Unlike the flags in this class, this property raises no change notification. A binding
        /// will not refresh when code changes it.
        /// </summary>
        private KeepingOpenChoices _keepOpenChoice;

        public KeepingOpenChoices KeepOpenChoice
        {
            get { return _keepOpenChoice; }
            set { _keepOpenChoice = value; }
        }
        #endregion

        /// <summary>
        /// Virtual method: an override that does not call the base leaves IsInEdition false, and
        /// listeners never see the edit start.
        /// </summary>
        internal virtual void DoBeforeEdit()
        {
            IsInEdition = true;
        }

        /// <summary>
        /// isCanceled is ignored here, and the flag is cleared whether the edit was canceled or
        /// not. Overrides can use it to tell the two cases apart.
        /// </summary>
        internal virtual void DoAfterEdit(bool isCanceled = false)
        {
            IsInEdition = false;
        }

        #region canAdd

        /// <summary>
        /// Every Can* flag starts as true, so each action is allowed until a subclass or caller
        /// turns it off. Turning one off raises its named property change.
        /// </summary>
        private bool _canAdd = true;

        public bool CanAdd
        {
            get
            {
                return _canAdd;
            }

            set
            {
                if (_canAdd != value)
                {
                    _canAdd = value;
                    DoPropertyChanged(CanAddPropertyName);
                }
            }
        }
        #endregion

        #region canEdit

        private bool _canEdit = true;

        public bool CanEdit
        {
            get
            {
                return _canEdit;
            }

            set
            {
                if (_canEdit != value)
                {
                    _canEdit = value;
                    DoPropertyChanged(CanEditPropertyName);
                }
            }
        }
        #endregion

        #region canRemove

        private bool _canRemove = true;

        public bool CanRemove
        {
            get
            {
                return _canRemove;
            }

            set
            {
                if (_canRemove != value)
                {
                    _canRemove = value;
                    DoPropertyChanged(CanRemovePropertyName);
                }
            }
        }
        #endregion

        #region canLoad

        private bool _canLoad = true;

        public bool CanLoad
        {
            get
            {
                return _canLoad;
            }

            set
            {
                if (_canLoad != value)
                {
                    _canLoad = value;
                    DoPropertyChanged(CanLoadPropertyName);
                }
            }
        }
        #endregion

        #region canUnload

        private bool _canUnload = true;


        public bool CanUnload
        {
            get
            {
                return _canUnload;
            }

            set
            {
                if (_canUnload != value)
                {
                    _canUnload = value;
                    DoPropertyChanged(CanUnloadPropertyName);
                }
            }
        }
        #endregion

        #region canclone

        private bool _canClone = true;
        public bool CanClone
        {
            get
            {
                return _canClone;
            }

            set
            {
                if (_canClone != value)
                {
                    _canClone = value;
                    DoPropertyChanged(CanClonePropertyName);
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged Membres

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Checks PropertyChanged for null because the event field stays null until at least one
        /// handler subscribes. The argument is one of the *PropertyName constants, so it must match
        /// the bound property's name exactly.
        /// </summary>
        protected void DoPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Member
        public abstract void Unload();
        /// <summary>
        /// The setter is protected, so only subclasses can replace the list of names. Callers can
        /// still read the list and change its contents.
        /// </summary>
        public abstract List<string> ExistingProjectsNames { get; protected set; }
        public abstract ConceptComponent CreateComponent();
        public abstract ConceptComponent CastComponent(ConceptComponent component);
        public abstract ConceptComponent CreateComponentFromFile(string fileName, MessageCollection messages);
        /// <summary>
        /// Loaded and selected projects are kept as separate get/set pairs, so the selected
        /// component can differ from the one currently loaded.
        /// </summary>
        public abstract ConceptComponent GetLoadedProject();
        public abstract void SetLoadedComponent(ConceptComponent component);
        public abstract ConceptComponent GetSelectedProject();
        public abstract void SetSelectedComponent(ConceptComponent component);
        public abstract ConceptComponent AddNewProject();

        public abstract void RemoveSelectedProject();

        public abstract ConceptComponent CloneSelectedProject();
        
        #endregion

        #region Properties

        /// <summary>
        /// Factory is a single abstract read-only member. It is separate from the settable
        /// Factories collection held in the field above.
        /// </summary>
        public abstract ConceptFactory Factory { get; }
        #region DB

        /// <summary>
        /// RootFolder, Folder, LastFilename and SelectedProjectName are all abstract, so each
        /// subclass decides where these strings are stored and how they are kept.
        /// </summary>
        public abstract string RootFolder { get; set; }
        public abstract string Folder { get; set; }
        public abstract string LastFilename { get; set; }
        public abstract string SelectedProjectName { get; set; }

       
        #endregion
        #endregion

        #region Abstract methods to be executed before and after load, unload, add, remove and clone.
        /// <summary>
        /// Each lifecycle step has a Before and an After hook. The add, clone and remove Before
        /// hooks return bool, while the load and unload hooks return nothing.
        /// </summary>
        internal abstract void DoBeforeLoad();
        internal abstract void DoAfterLoad();
        internal abstract void DoBeforeUnLoad();
        internal abstract void DoAfterUnLoad();
        internal abstract bool DoBeforeAdd();
        internal abstract void DoAfterAdd();
        internal abstract bool DoBeforeClone();
        internal abstract void DoAfterClone();
        internal abstract bool DoBeforeRemove();
        internal abstract void DoAfterRemove();
        #endregion

        #region Methods

        #region Constructor
        /// <summary>
        /// The constructor does no work. Setup belongs in DoInitialization, which nothing in this
        /// class calls.
        /// </summary>
        protected ProjectManagerBase()
        {
        }
        #endregion
        #region Initialization
        internal abstract void DoInitialization();
        #endregion
        #endregion
    }
}
