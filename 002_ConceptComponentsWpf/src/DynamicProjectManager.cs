/*
 * A generic WPF project manager for projects of type TProjectType. It tracks three projects: the
 * one selected in the menu, the one in edition and the one loaded. The folder and the last used
 * file name are persisted through UserOptions under keys built from the manager's Name. Add,
 * clone, remove, reload, load-selected and list refresh only raise named property-change
 * notifications through DoPropertyChanged; this class does no further work for them. Loading
 * always goes through the private LoadedProject setter, which asks DoBeforeLoad, unloads the
 * previous project and then calls DoAfterLoad. Folder selection subscribes OK/Cancel callbacks on
 * a popup, and whichever callback runs removes both.
 */
namespace Concept.Components.Wpf
{
    #region Using directives

    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Windows;

    using Utils;
    using Utils.Wpf;
    using Utils.UserPreference;
    using Model;
    using Model.Wpf;

    #endregion
    /// <summary>
    /// TProjectType must derive from ConceptComponent, so every project created from a file or
    /// factory is cast to it.
    /// </summary>
    public class DynamicProjectManager<TProjectType> : ProjectManagerBase where TProjectType : ConceptComponent
    {
        #region Fields

        private IEnumerable<ApplicationFunctionItem> _additionalCommands;
        public const string AdditionalCommandsPropertyName = "AdditionalCommands";

        private string _rootFolder;
        public const string RootFolderPropertyName = "RootFolder";
        /// <summary>
        /// Factory chosen by the user in CreateComponent and reused by later calls; DoBeforeAdd
        /// resets it to null so each add asks again.
        /// </summary>
        private ConceptFactory _factory;

        public const string LoadedProjectHeaderTextPropertyName = "LoadedProjectHeaderText";
        private IntlText _loadedProjectHeaderString;

        public const string ProjectsHeaderTextPropertyName = "ProjectsHeaderText";
        private IntlText _projectsHeaderText;

        private IntlText _emptyListInformation;
        public const string EmptyListInformationPropertyName = "EmptyListInformation";

        /// <summary>
        /// Backing field for SelectedProject; Unload compares it with the loaded project to decide
        /// whether to dispose that project.
        /// </summary>
        private TProjectType _selectedProject;

        private TProjectType _projectInEdition;
        private string _selectedProjectName;

        private TProjectType _loadedProject;
        /// <summary>
        /// Project that Load() assigns back to LoadedProject; only Unload sets it.
        /// </summary>
        private TProjectType _lastProject;

        public const string SelectedCompletePathPropertyName = "SelectedCompletePath";
        public const string LoadedProjectCompletePathPropertyName = "LoadedProjectCompletePath";


        public const string IsAddButtonVisiblePropertyName = "IsAddButtonVisible";
        /// <summary>
        /// All six button visibility flags start true, so every button shows until a caller hides
        /// it.
        /// </summary>
        private bool _isAddButtonVisibible = true;

        public const string IsRemoveButtonVisiblePropertyName = "IsRemoveButtonVisible";
        private bool _isRemoveButtonVisibible = true;

        public const string IsEditButtonVisiblePropertyName = "IsEditButtonVisible";
        private bool _isEditButtonVisibible = true;

        public const string IsCloneButtonVisiblePropertyName = "IsCloneButtonVisible";
        private bool _isCloneButtonVisibible = true;

        public const string IsUnloadButtonVisiblePropertyName = "IsUnloadButtonVisible";
        private bool _isUnloadButtonVisibible = true;

        public const string IsLoadButtonVisiblePropertyName = "IsLoadButtonVisible";
        private bool _isLoadButtonVisibible = true;
        #endregion
        #region Constructor
        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="name">Used to name the configuration file extension and the manager</param>
        /// <param name="extension">Used to add an extension into the save configuration file</param>
        public DynamicProjectManager(string name, string extension, IntlText loadedProjectHeader = null, IntlText projectsHeader = null, IntlText emptyListInfos = null, string rootFolder = "")
        {
            // Raises change notifications for the three header and information texts whenever the
            // language changes, so their bindings read the translated text again.
            Intl.Dictionnary.SelectedLanguageChanged.Event += SelectedLanguageChanged_Event;

            // Name must be set before RootFolder is read back below, because FolderEntry builds
            // its key from Name.
            Name = name;
            FileExtension = extension;
            ExistingProjectsNames = new List<string>();
            // HasBeenModified is still false here, so New shows no prompt; passing false keeps the
            // persisted LastFilename instead of clearing it.
            New(false);
            KeepOpenChoice = KeepingOpenChoices.Dispose;
            if (loadedProjectHeader == null)
            {
                loadedProjectHeader = new IntlText("Concept.Components.Wpf.ConceptBaseApp.LoadedProjectHeader", "Loaded project");
            }
            LoadedProjectHeaderText = loadedProjectHeader;
            if (projectsHeader == null)
            {
                projectsHeader = new IntlText("Concept.Components.Wpf.ConceptBaseApp.Projects", "Projects");
            }
            ProjectsHeaderText = projectsHeader;
            if (emptyListInfos == null)
            {
                // The manager name is passed as the argument for the {0} placeholder of the
                // default text.
                emptyListInfos = new IntlText("Concept.Components.Wpf.ConceptBaseApp.PleaseCreateAProject", "Please create a new {0}", name);
            }
            EmptyListInformation = emptyListInfos;

            if (rootFolder == "")
            {
                // Name is appended directly to the base directory with no separator added between
                // them.
                RootFolder = AppDomain.CurrentDomain.BaseDirectory + Name;
            }
            else
            {
                RootFolder = rootFolder;
            }
            // The value computed above is only a default: a folder already stored under
            // FolderEntry replaces it.
            RootFolder = UserOptions.ReadString(FolderEntry,
                string.Format("{0}", RootFolder), null);
        }
        #endregion
        #region Events

        /// <summary>
        /// Event fired before a project is loaded
        /// If event does not exist or is null, the load will be done
        /// The event must allow or refuse the load
        /// </summary>
        public event BooleanHandler BeforeLoad;

        /// <summary>
        /// Event fired after a project has been loaded
        /// </summary>
        public event EventHandler AfterLoad;

        /// <summary>
        /// Event fired before edition is entered
        /// If event does not exist or is null, the edition will be done
        /// If BeforeEdit returns false, AfterEditCanceled is called
        /// </summary>
        public event BooleanHandler BeforeEdit;

        /// <summary>
        /// Event fired after edition is entered
        /// </summary>
        public event EventHandler AfterEdit;

        /// <summary>
        /// Event fired when edit is canceled
        /// </summary>
        public event EventHandler AfterEditCanceled;

        /// <summary>
        /// Event fired before a project is added
        /// If event does not exist or is null, the add will be done
        /// The event must allow or refuse the add
        /// </summary>
        public event BooleanHandler BeforeAdd;

        /// <summary>
        /// Event fired after a project has been added
        /// </summary>
        public event EventHandler AfterAdd;
        /// <summary>
        /// Call BeforeAdd event
        /// </summary>
        /// <returns>False if the add is refused</returns>
        internal override bool DoBeforeAdd()
        {
            // Clearing the factory makes the next CreateComponent call show the factory selection
            // again. With no handler the add is allowed. With several handlers, C# delegate
            // invocation returns only the last handler's result.
            _factory = null;
            return BeforeAdd == null || BeforeAdd(this, EventArgs.Empty);
        }

        public event BooleanHandler BeforeClone;
        /// <summary>
        /// Event fired after a project has been cloned
        /// </summary>
        public event EventHandler AfterClone;

        /// <summary>
        /// Event fired before a project is removed
        /// If event does not exist or is null, the remove will be done
        /// The event must allow or refuse the remove
        /// </summary>
        public event BooleanHandler BeforeRemove;

        /// <summary>
        /// Event fired after a project has been removed
        /// </summary>
        public event EventHandler AfterRemove;


        /// <summary>
        /// Call DoAfterRemove event
        /// </summary>
        internal override void DoAfterRemove()
        {
            // The event is raised only when at least one handler is attached.
            if (AfterRemove != null)
            {
                AfterRemove(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Event fired once at manager creation on each applications
        /// </summary>
        public event EventHandler Initialization;

        /// <summary>
        /// Launch the initialization event
        /// </summary>
        internal override void DoInitialization()
        {
            // Raises Initialization only if a handler is attached.
            if (Initialization != null)
            {
                Initialization(this, EventArgs.Empty);
            }
        }
        #endregion
        #region Properties

        #region AdditionalCommands

        /// <summary>
        /// Setting a different collection reference raises AdditionalCommands; assigning the same
        /// reference does nothing.
        /// </summary>
        public IEnumerable<ApplicationFunctionItem> AdditionalCommands
        {
            get
            {
                return _additionalCommands;
            }

            set
            {
                if (_additionalCommands != value)
                {
                    _additionalCommands = value;
                    DoPropertyChanged(AdditionalCommandsPropertyName);
                }
            }
        }

        #endregion
        #region RootFolder

        /// <summary>
        /// Gets or sets the root folder of the project manager (don't store as a Property into a configuration)
        /// </summary>
        [Obsolete("Please avoid using this property as it will be removed in next main version of ConceptHmi")]
        public override string RootFolder
        {
            get
            {
                return _rootFolder;
            }
            set
            {
                // Raises RootFolder only when the value changes; the persisted folder itself is
                // handled by Folder.
                if (_rootFolder != value)
                {
                    _rootFolder = value;
                    DoPropertyChanged(RootFolderPropertyName);
                }
            }
        }
        #endregion

        #region Factory

        /// <summary>
        /// Create an object from the retrieved factories (auto selection or dialog)
        /// </summary>
        /// <returns>The created object</returns>
        public override ConceptComponent CreateComponent()
        {
            // With no cached factory, the selection view lists only the retrieved factories that
            // produce TProjectType. The choice is kept in _factory for later calls.
            if (_factory == null)
            {
                _factory = ConceptModelWpfUtils.ShowFactorySelectionView(ConceptModelUtils.FactoriesOf(RetrievedFactories, typeof(TProjectType)), false, "ListFactories");
            }
            // If no factory comes back from the selection, no object is created and null is
            // returned.
            if (_factory != null)
            {
                // Repositories are initialised on each object this factory creates before it is
                // returned.
                var newProject = (ConceptComponent)_factory.CreateObject();
                InitRepositoriesOnNewComponent(newProject);
                return newProject;
            }
            return null;
        }

        /// <summary>
        /// Create a copy of a component using its own factory
        /// </summary>
        /// <returns>The cloned object</returns>
        public override ConceptComponent CloneComponent(ConceptComponent component)
        {
            // The copy is built by the source component's own factory, so it has the same concrete
            // type. Repositories are initialised on the empty object before CopyFrom fills it.
            var newProject = (ConceptComponent)component.Factory.CreateObject();
            InitRepositoriesOnNewComponent(newProject);
            newProject.CopyFrom(component);
            return newProject;
        }


        public override ConceptComponent CreateComponentFromFile(string fileName, MessageCollection messages)
        {
            // The cast throws if the file holds a component that is not a TProjectType; a null
            // result passes through the cast as null.
            var newProject = (TProjectType)ConceptElement.CreateObjectFromFile(fileName, RetrievedFactories, messages, null);
            InitRepositoriesOnNewComponent(newProject);
            return newProject;
        }

        /// <summary>
        /// Get the selected project or null if none
        /// </summary>
        /// <returns>The selected project</returns>
        public override ConceptComponent GetSelectedProject()
        {
            return SelectedProject;
        }

        /// <summary>
        /// Get the current project in edition or null if none
        /// </summary>
        /// <returns>The current project in edition</returns>
        public override ConceptComponent GetProjectInEdition()
        {
            return ProjectInEdition;
        }
        /// <summary>
        /// Add a new project
        /// </summary>
        /// <returns>The new element</returns>
        public override ConceptComponent AddNewProject()
        {
            // Returns SelectedProject as it stands once DoPropertyChanged returns, so it includes
            // any selection a handler made during the notification.
            DoPropertyChanged(AddNewProjectPropertyName);
            return SelectedProject;
        }

        /// <summary>
        /// Clone selected a project
        /// </summary>
        /// <returns>The clone element</returns>
        public override ConceptComponent CloneSelectedProject()
        {
            // Same pattern as AddNewProject: the clone is expected to appear as SelectedProject
            // after the notification.
            DoPropertyChanged(CloneProjectPropertyName);
            return SelectedProject;
        }

        /// <summary>
        /// Remove selected project
        /// </summary>
        public override void RemoveSelectedProject()
        {
            // Only raises the RemoveProject notification; the selected project is not touched
            // here.
            DoPropertyChanged(RemoveProjectPropertyName);
        }

        public override ConceptFactory Factory
        {
            get
            {
                // Null until CreateComponent obtains a factory, and again after each DoBeforeAdd.
                return _factory;
            }
        }

        /// <summary>
        /// Gets the existing project names
        /// </summary>
        public override List<string> ExistingProjectsNames
        {
            // Starts as an empty list in the constructor; only this class or derived classes can
            // replace it.
            get;
            protected set;
        }

        /// <summary>
        /// Get the loaded project or null if none
        /// </summary>
        /// <returns>The loaded project</returns>
        public override ConceptComponent GetLoadedProject()
        {
            return LoadedProject;
        }

        #endregion

        #region LoadedProjectHeaderText
        /// <summary>
        /// Gets or sets the loaded project header text.
        /// </summary>
        /// <value>The Loaded object header text.</value>
        public IntlText LoadedProjectHeaderText
        {
            get
            {
                // Converts the stored text to a string and back into a new IntlText on every read.
                // A binding refreshed by SelectedLanguageChanged_Event therefore gets a fresh
                // object built from the current string.
                return (IntlText)_loadedProjectHeaderString.ToString();
            }

            set
            {
                if (_loadedProjectHeaderString != value)
                {
                    _loadedProjectHeaderString = value;
                    DoPropertyChanged(LoadedProjectHeaderTextPropertyName);
                }
            }
        }
        #endregion
        #region ProjectsHeaderText
        /// <summary>
        /// Gets or sets the Projects header text.
        /// </summary>
        /// <value>The Projects header text.</value>
        public IntlText ProjectsHeaderText
        {
            get
            {
                // Same string round-trip as LoadedProjectHeaderText.
                return (IntlText)_projectsHeaderText.ToString();
            }

            set
            {
                if (_projectsHeaderText != value)
                {
                    _projectsHeaderText = value;
                    DoPropertyChanged(ProjectsHeaderTextPropertyName);
                }
            }
        }
        #endregion
        #region EmptyListInformation
        public IntlText EmptyListInformation
        {
            get
            {
                // Same string round-trip as the header texts.
                return (IntlText)_emptyListInformation.ToString();
            }

            set
            {
                if (_emptyListInformation != value)
                {
                    _emptyListInformation = value;
                    DoPropertyChanged(EmptyListInformationPropertyName);
                }
            }
        }
        #endregion

        #region SelectedProject

        /// <summary>
        /// Gets or sets the project menu selected item.
        /// </summary>
        public TProjectType SelectedProject
        {
            get
            {
                return _selectedProject;
            }

            set
            {
                // Selecting a project also updates SelectedProjectName, which becomes an empty
                // string when the selection is cleared. SelectedCompletePath is announced too,
                // because it is derived from the selected project.
                if (_selectedProject != value)
                {
                    _selectedProject = value;
                    SelectProject(_selectedProject != null ? _selectedProject.Name : string.Empty);
                    DoPropertyChanged(SelectedProjectPropertyName);
                    DoPropertyChanged(SelectedCompletePathPropertyName);
                }
            }
        }
        #endregion

        #region ProjectInEdition
        /// <summary>
        /// Gets or sets the Project in edition.
        /// </summary>
        internal TProjectType ProjectInEdition
        {
            get
            {
                return _projectInEdition;
            }

            set
            {
                if (_projectInEdition != value)
                {
                    _projectInEdition = value;
                    // Only the ProjectInEdition notification is raised; nothing is loaded or
                    // selected here.
                    DoPropertyChanged(ProjectInEditionPropertyName);
                }
            }
        }
        #endregion

        /// <summary>
        /// Select a project in the menu by its name
        /// </summary>
        /// <param name="projectName"></param>
        /// <returns>True is the project name is corresponding to the SelectedProject after this method execution.</returns>
        public bool SelectProject(string projectName)
        {
            // Only the name is stored; SelectedProject is not looked up or changed. If
            // SelectedProject is named "A", SelectProject("B") sets the name to "B" and returns
            // false.
            SelectedProjectName = projectName;
            return SelectedProject != null && SelectedProject.Name == projectName;
        }

        /// <summary>
        /// Gets or sets the Selected project name.
        /// </summary>
        /// <value>The selected project name.</value>
        public override string SelectedProjectName
        {
            get
            {
                return _selectedProjectName;
            }

            set
            {
                // Raises SelectedProjectName only on a real change, so the SelectedProject setter
                // calling back through SelectProject does not notify twice for the same name.
                if (_selectedProjectName != value)
                {
                    _selectedProjectName = value;
                    DoPropertyChanged(SelectedProjectNamePropertyName);
                }
            }
        }

        /// <summary>
        /// Reload the selected project
        /// </summary>
        public void ReloadSelectedProject()
        {
            // Only raises the ReloadSelectedItem notification.
            DoPropertyChanged(ReloadSelectedItemPropertyName);
        }

        #region LoadedProject

        /// <summary>
        /// Gets the loaded project on the simulation.
        /// </summary>
        /// <value>The loaded project.</value>        
        public TProjectType LoadedProject
        {
            get
            {
                return _loadedProject;
            }
            private set
            {
                // DoBeforeLoad is asked first, even when the value equals the current project, so
                // the hook runs for assignments that change nothing. A refusal leaves everything
                // unchanged.
                if (DoBeforeLoad(value) && _loadedProject != value)
                {
                    bool loadAllowed = true;
                    if (_loadedProject != null)
                    {
                        // Unload empties LastFilename, so the name is saved first. It is restored
                        // only when a new project replaces the old one. Assigning null leaves it
                        // empty.
                        string lastFilename = LastFilename;
                        loadAllowed = Unload();
                        if (loadAllowed && value != null)
                            LastFilename = lastFilename;
                    }
                    // If Unload was refused, the previous project stays loaded and no notification
                    // is raised.
                    if (loadAllowed)
                    {
                        _loadedProject = value;
                        if (_loadedProject != null)
                        {
                            // DoAfterLoad runs only for a real project, not when the loaded
                            // project is cleared.
                            DoAfterLoad(value);
                        }

                        DoPropertyChanged(LoadedProjectPropertyName);
                        DoPropertyChanged(LoadedProjectCompletePathPropertyName);
                    }
                }
            }
        }
        #region Complete path

        public string SelectedCompletePath
        {
            get
            {
                if (SelectedProject != null)
                {
                    // The path is built from Folder, the project name and the extension. For
                    // example, Folder "C:\Data\Recipes", name "Line1" and extension "rcp" give
                    // "C:\Data\Recipes\Line1.rcp". Folder is re-read from user options on each
                    // call.
                    return Folder + @"\" + SelectedProject.Name + "." + FileExtension;
                }
                else
                {
                    return null;
                }
            }
        }

        public string LoadedProjectCompletePath
        {
            get
            {
                if (LoadedProject != null)
                {
                    // Same construction as SelectedCompletePath, using the loaded project's name.
                    return Folder + @"\" + LoadedProject.Name + "." + FileExtension;
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Update the project list
        /// </summary>
        public void UpdateProjectList()
        {
            // Only raises the ProjectList notification.
            DoPropertyChanged(ProjectListPropertyName);
        }

        /// <summary>
        /// New asks to save only when this is true; SaveToFile and LoadFromFile reset it to false.
        /// </summary>
        public bool HasBeenModified
        {
            get;
            set;
        }
        #endregion
        #region Unload

        /// <summary>
        /// Returns true when nothing is loaded. Returns false when DoBeforeUnLoad refuses, and
        /// nothing changes in that case.
        /// </summary>
        public override bool Unload()
        {
            bool unLoadAllowed = true;
            if (_loadedProject != null)
            {
                unLoadAllowed = DoBeforeUnLoad(_loadedProject);
                if (unLoadAllowed)
                {
                    // A project that is also the selected one is not disposed here.
                    if (_loadedProject != _selectedProject)
                    {
                        _loadedProject.Dispose(true);
                    }
                    // Load() restores this reference, so after an unload Load() brings back the
                    // project that was just unloaded when it was kept and not disposed.
                    _lastProject = _loadedProject != _selectedProject ? null : _loadedProject;
                    _loadedProject = null;
                    // Clearing LastFilename also writes the empty name to user options through the
                    // property setter.
                    LastFilename = string.Empty;
                    DoAfterUnLoad();
                    DoPropertyChanged(LoadedProjectPropertyName);
                }
            }
            return unLoadAllowed;
        }
        #endregion
        #region Load

        /// <summary>
        /// Load the last selected project
        /// </summary>
        public void Load()
        {
            // Goes through the LoadedProject setter, so DoBeforeLoad, Unload and DoAfterLoad all
            // apply. When _lastProject is null and a project is loaded, this unloads it.
            LoadedProject = _lastProject;
        }

        #endregion

        #region New

        public bool New(bool updateLastFilename = true)
        {
            bool newAllowed = true;
            MessageCollection message = new MessageCollection();
            // On Yes, the flag stays set only if Save succeeds; for example, cancelling the SaveAs
            // dialog makes Save return false. On No, continuing is allowed without saving. On
            // Cancel, it is refused.
            if (HasBeenModified)
            {
                var result = ConceptMessage.ShowWarning(Intl.Format("Concept.Components.Wpf.ProjectManager.SaveModifications", "Do you want to save the modifications of the following files ? {0}", message.Text), MessageBoxButton.YesNoCancel);

                if (result == MessageBoxResult.Yes)
                {
                    newAllowed &= Save();
                }
                newAllowed &= result != MessageBoxResult.Cancel;
            }
            // New neither unloads nor creates a project; when allowed, it only clears the last
            // file name on request.
            if (newAllowed)
            {
                if (updateLastFilename)
                {
                    LastFilename = string.Empty;
                }
            }
            return newAllowed;
        }

        #endregion

        #region Open

        public bool Open()
        {
            //Windows FileDialog
            var openFileDialog = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
            // With Name "Recipe" and extension "rcp", the filter reads "Recipe (*.rcp)|*.rcp".
            openFileDialog.Filter = string.Format("{0} (*.{1})|*.{1}", Name, FileExtension);
            openFileDialog.InitialDirectory = Folder;
            var result = (bool)openFileDialog.ShowDialog();
            if (result)
            {
                Open(openFileDialog.FileName);
            }
            // Returns whether a file was chosen, not whether the load succeeded.
            return result;
        }

        public void Open(string filename)
        {
            string extension = Path.GetExtension(filename);
            // Path.GetExtension keeps the leading dot and the comparison is exact. "a.rcp" matches
            // extension "rcp", but "a.RCP" throws NotSupportedException.
            if (extension == string.Format(".{0}", FileExtension))
            {
                // LoadLast then decides whether to load the file directly or to offer copying it
                // into Folder first.
                LastFilename = filename;
                LoadLast();
            }
            else
            {
                throw new NotSupportedException(string.Format("Cannot open '.{0}' files", extension));
            }
        }

        #endregion
        #region Save

        public bool Save()
        {
            // Without a remembered file name, saving falls back to the SaveAs dialog.
            if (LastFilename == string.Empty)
            {
                return SaveAs();
            }
            else
            {
                SaveToFile(LastFilename);
                return true;
            }
        }

        public bool SaveAs()
        {
            //Windows FileDialog
            var saveFileDialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
            saveFileDialog.Filter = string.Format("{0} (*.{1})|*.{1}", Name, FileExtension);
            saveFileDialog.DefaultExt = FileExtension;
            saveFileDialog.InitialDirectory = Folder;
            // The dialog opens in the last file's directory if it still exists, otherwise in
            // Folder.
            if (LastFilename != String.Empty)
            {
                var directoryToBeSelected = Path.GetDirectoryName(LastFilename);
                if (Directory.Exists(directoryToBeSelected))
                {
                    saveFileDialog.InitialDirectory = directoryToBeSelected;
                }
            }
            // The suggested file name is the manager Name, not the loaded project's name.
            saveFileDialog.FileName = Name;
            if (saveFileDialog.ShowDialog() == true)
            {
                SaveToFile(saveFileDialog.FileName);
                return true;
            }
            return false;
        }

        #endregion
        #region IsButton Visible

        public bool IsAddButtonVisible
        {
            get
            {
                return _isAddButtonVisibible;
            }

            set
            {
                if (_isAddButtonVisibible != value)
                {
                    _isAddButtonVisibible = value;
                    DoPropertyChanged(IsAddButtonVisiblePropertyName);
                }
            }
        }

        public bool IsRemoveButtonVisible
        {
            get
            {
                return _isRemoveButtonVisibible;
            }

            set
            {
                if (_isRemoveButtonVisibible != value)
                {
                    _isRemoveButtonVisibible = value;
                    DoPropertyChanged(IsRemoveButtonVisiblePropertyName);
                }
            }
        }

        public bool IsEditButtonVisible
        {
            get
            {
                return _isEditButtonVisibible;
            }

            set
            {
                if (_isEditButtonVisibible != value)
                {
                    _isEditButtonVisibible = value;
                    DoPropertyChanged(IsEditButtonVisiblePropertyName);
                }
            }
        }

        public bool IsCloneButtonVisible
        {
            get
            {
                return _isCloneButtonVisibible;
            }

            set
            {
                if (_isCloneButtonVisibible != value)
                {
                    _isCloneButtonVisibible = value;
                    DoPropertyChanged(IsCloneButtonVisiblePropertyName);
                }
            }
        }

        public bool IsUnloadButtonVisible
        {
            get
            {
                return _isUnloadButtonVisibible;
            }

            set
            {
                if (_isUnloadButtonVisibible != value)
                {
                    _isUnloadButtonVisibible = value;
                    DoPropertyChanged(IsUnloadButtonVisiblePropertyName);
                }
            }
        }

        public bool IsLoadButtonVisible
        {
            get
            {
                return _isLoadButtonVisibible;
            }

            set
            {
                if (_isLoadButtonVisibible != value)
                {
                    _isLoadButtonVisibible = value;
                    DoPropertyChanged(IsLoadButtonVisiblePropertyName);
                }
            }
        }
        #endregion
        #region Project management        

        private const string BasePuoNode = "Concept.Components.Wpf.ProjectManager";

        private string PuoNode
        {
            get
            {
                // With Name "Recipe", this gives "Concept.Components.Wpf.ProjectManager.Recipe".
                // Managers with the same Name therefore share their persisted folder and last file
                // entries.
                return string.Format("{0}.{1}", BasePuoNode, Name);
            }
        }

        #region Folder        

        public string FolderEntry
        {
            get
            {
                return string.Format("{0}.{1}", PuoNode, FolderPropertyName);
            }
        }

        private string _folder;
        public override string Folder
        {
            get
            {
                // Every read goes back to user options and caches the result in _folder, falling
                // back to RootFolder when nothing is stored.
                return _folder = UserOptions.ReadString(FolderEntry,
                    string.Format("{0}", RootFolder), null);
            }
            set
            {
                // The comparison uses _folder from the last read. The setter does not update
                // _folder; the next read of Folder picks up the written value.
                if (_folder != value)
                {
                    UserOptions.WriteString(FolderEntry, value);
                    DoPropertyChanged(FolderPropertyName);
                }
            }
        }

        #endregion

        #region LastFilename

        public string LastFilenameEntry
        {
            get
            {
                // Gives, for example, "Concept.Components.Wpf.ProjectManager.Recipe.LastFilename".
                return string.Format("{0}.{1}", PuoNode, "LastFilename");
            }
        }

        private string _lastFilename;
        /// <summary>
        /// Gets or sets the last used file name.
        /// </summary>
        /// <value>The last used file name.</value>
        public override string LastFilename
        {
            get
            {
                // Null means the option has not been read yet, while an empty string means there
                // is no last file. The option is read only once.
                if (_lastFilename == null)
                {
                    _lastFilename = UserOptions.ReadString(LastFilenameEntry, string.Empty, null);
                }
                return _lastFilename;
            }
            set
            {
                // Each change is written to user options at once, including the empty string used
                // to forget the file.
                if (_lastFilename != value)
                {
                    _lastFilename = value;
                    UserOptions.WriteString(LastFilenameEntry, _lastFilename);
                }
            }
        }

        public void LoadLast()
        {
            // With no remembered file, nothing happens.
            if (LastFilename != String.Empty)
            {
                // The directories are compared as exact strings. "C:\Data\Recipes\Line1.rcp"
                // yields "C:\Data\Recipes", which matches only if Folder is exactly that text.
                if (Path.GetDirectoryName(LastFilename) == Folder)
                {
                    var messages = new MessageCollection();
                    LoadFromFile(LastFilename, RetrievedFactories, messages);
                    UpdateProjectList();
                    // The error is shown only when messages were collected and a project did load.
                    // The remembered file name is then cleared.
                    if (messages.Count > 0 && LoadedProject != null)
                    {
                        ConceptMessage.ShowError(messages.Text, Intl.Text("Concept.Components.Wpf.ProjectManager.ErrorLoading", "Error loading configuration"));
                        LastFilename = string.Empty;
                    }
                }
                else
                {
                    if (ConceptMessage.Show(Intl.Format("Concept.Components.Wpf.ProjectManager.CopyFile", "File {0} not found in directory {1} do you want to copy it to the new directory ?", LastFilename, Folder), Intl.Text("Concept.Components.Wpf.ProjectManager.LastFileNotFound", "Last file not found"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        // The file is copied into Folder, overwriting any file of the same name,
                        // and the copy is loaded instead of the original.
                        var fi = new FileInfo(LastFilename);
                        if (File.Exists(fi.FullName))
                        {
                            CheckFolderExistOrCreate(Folder);
                            fi.CopyTo((Folder + @"\" + fi.Name), true);
                            LastFilename = Folder + @"\" + fi.Name;
                            var messages = new MessageCollection();
                            LoadFromFile(LastFilename, RetrievedFactories, messages);
                        }
                        else
                        {
                            ConceptMessage.Show(Intl.Format("Concept.Components.Wpf.ProjectManager.UnableToFind", "Unable to find {0}, check if the path is valid.", LastFilename, Folder), Intl.Text("Concept.Components.Wpf.ProjectManager.UnableToFindLastFile", "Last file not found"), MessageBoxButton.OK, MessageBoxImage.Warning);
                            LastFilename = string.Empty;
                        }
                    }
                    else
                    {
                        // Declining the copy forgets the file, so LoadLast will not ask about it
                        // again.
                        LastFilename = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Save the current project to a file.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            // Writes LoadedProject, then records the file as the last used one and marks the
            // project unmodified.
            ConceptElement.SaveObjectToFile(LoadedProject, fileName, null);
            LastFilename = fileName;
            HasBeenModified = false;
        }

        /// <summary>
        /// Load the current project from a file.
        /// </summary>
        public void LoadFromFile(string fileName, ConceptFactories factories, IMessageCollector messageCollector)
        {
            // LoadedProject is assigned before repositories are initialised and before the name is
            // set. DoAfterLoad handlers therefore see the project in that earlier state. A null
            // result also unloads the current project, if the unload is allowed.
            var newProject = (TProjectType)ConceptElement.CreateObjectFromFile(fileName, factories, messageCollector, null);
            LoadedProject = newProject;
            InitRepositoriesOnNewComponent(newProject);
            if (newProject != null)
            {
                // The project is named after the file: "C:\Data\Line1.rcp" gives "Line1".
                newProject.Name = Path.GetFileNameWithoutExtension(fileName);
            }
            else
            {
                ConceptMessage.ShowInformation(Intl.Format("Concept.Components.Wpf.ProjectManager.FileNotFound", "The file {0} has not been found it will not be loaded.", fileName));
                LastFilename = string.Empty;
            }
            HasBeenModified = false;
        }

        #endregion
        #region CommandSelectFolder

        private WpfCommand _commandSelectFolder;
        public WpfCommand CommandSelectFolder
        {
            get
            {
                if (_commandSelectFolder == null)
                {
                    _commandSelectFolder = new WpfCommand();
                    // Acts only when the command parameter is a Button placed inside a
                    // NotifiableContentControl. The current Folder is kept in _lastFolder so
                    // Cancel can restore it.
                    _commandSelectFolder.Executed += (sender, e) =>
                    {
                        if (e.Value is System.Windows.Controls.Button)
                        {
                            NotifiableContentControl popup = null;
                            popup = (e.Value as System.Windows.Controls.Button).FindFirstAncestor<NotifiableContentControl>();
                            if (popup != null)
                            {
                                _lastFolderSelectContent = popup;
                                popup.OkCallBack += SelectFolder_OkCallBack;
                                popup.CancelCallBack += SelectFolder_CancelCallBack;
                                _lastFolder = Folder;
                                popup.Show(new ProjectManagerFolderSelector(), true, true);
                            }
                        }
                    };
                    _commandSelectFolder.CanExecuteChecking += (sender, e) =>
                    {
                        // Setting Cancel disables the command while a project is loaded or a
                        // project is in edition.
                        e.Cancel = LoadedProject != null || IsInEdition;
                    };
                }
                return _commandSelectFolder;
            }
        }

        /// <summary>
        /// Folder value captured when the folder popup opened; Cancel restores it and OK compares
        /// against it.
        /// </summary>
        private string _lastFolder;
        /// <summary>
        /// Popup whose callbacks were subscribed, so either callback can unsubscribe both.
        /// </summary>
        private NotifiableContentControl _lastFolderSelectContent;

        public void LoadSelectedItem()
        {
            // Only raises the LoadSelectedItem notification.
            DoPropertyChanged(LoadSelectedItemPropertyName);
        }

        #endregion
        #region Messages

        private void SelectedLanguageChanged_Event(object sender, EventArgs e)
        {
            DoPropertyChanged(LoadedProjectHeaderTextPropertyName);
            DoPropertyChanged(ProjectsHeaderTextPropertyName);
            DoPropertyChanged(EmptyListInformationPropertyName);
        }

        private void CheckFolderExistOrCreate(string folderPath)
        {
            // Creates the folder only when it is missing.
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        #endregion
        #region CallBack Event
        private void SelectFolder_CancelCallBack(object sender, EventArgs e)
        {
            // Both handlers are removed, so reopening the popup does not attach them a second
            // time.
            _lastFolderSelectContent.OkCallBack -= SelectFolder_OkCallBack;
            _lastFolderSelectContent.CancelCallBack -= SelectFolder_CancelCallBack;
            // Writes the earlier folder back through the Folder setter, undoing any folder stored
            // while the popup was open.
            Folder = _lastFolder;
        }

        private void SelectFolder_OkCallBack(object sender, EventArgs e)
        {
            _lastFolderSelectContent.OkCallBack -= SelectFolder_OkCallBack;
            _lastFolderSelectContent.CancelCallBack -= SelectFolder_CancelCallBack;
            // RootFolder follows the newly chosen folder.
            RootFolder = Folder;
            // Copying is offered only when the folder actually changed and a last file is
            // remembered.
            if (Folder != _lastFolder && LastFilename != string.Empty)
            {
                if (ConceptMessage.Show(Intl.Format("Concept.Components.Wpf.ProjectManager.CopyDirectory", "File {0} not found in directory {1} do you want to copy the files from directory {2} to the new directory ?", LastFilename, Folder, Path.GetDirectoryName(LastFilename)), Intl.Text("Concept.Components.Wpf.ProjectManager.CopyDirectoryTitle", "Copy old files"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    var directoryToBeCopied = _lastFolder;
                    var fileName = Path.GetFileName(LastFilename);
                    var oldFolder = new DirectoryInfo(directoryToBeCopied);
                    // Every file with the manager's extension in the previous folder is copied,
                    // not only the last used one.
                    var fileInfos = oldFolder.GetFiles("*." + FileExtension);
                    foreach (var fileInfo in fileInfos)
                    {
                        // Existing files in the new folder are overwritten only after a Yes for
                        // each one; files that are not there yet are copied without asking.
                        if (File.Exists(Folder + @"\" + fileInfo.Name))
                        {
                            if (ConceptMessage.Show(Intl.Format("Concept.Components.Wpf.ProjectManager.Overwriting", "Are you sure you want to overwrite existing file \"{0}\"", fileInfo.Name), Intl.Text("Concept.Components.Wpf.ProjectManager.DuplicateFile", "File already exists"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                fileInfo.CopyTo((Folder + @"\" + fileInfo.Name), true);
                            }
                        }
                        else
                        {
                            fileInfo.CopyTo((Folder + @"\" + fileInfo.Name), true);
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
