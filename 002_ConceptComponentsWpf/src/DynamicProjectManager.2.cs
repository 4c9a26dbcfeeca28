using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils;
using static Concept.Utils.UserPreference;
using Concept.Utils.Wpf;
using Microsoft.Win32;
using Concept.Components;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Dynamic manager of projects designed for server side ABMs.
    /// </summary>
    /// <typeparam name="TProjectType">
    /// Component managed by the project manager.
    /// </typeparam>
    public class DynamicProjectManager<TProjectType> : ProjectManagerBase
        where TProjectType : ConceptComponent
    {
        /// <summary>
        /// Constant name of property keeping track of the additional UI
        /// functions available.
        /// </summary>
        public const string AdditionalCommandsPropertyName =
            "AdditionalCommands";

        /// <summary>
        /// Constant name of the property keeping track of the root folder
        /// property
        /// </summary>
        public const string RootFolderPropertyName = "RootFolder";

        /// <summary>
        /// Constant name of the property describing the text in the project
        /// manager that defines the loaded project.
        /// </summary>
        public const string LoadedProjectHeaderTextPropertyName =
            "LoadedProjectHeaderText";

        /// <summary>
        /// Constant name of the property describing the text in the project
        /// manager that defines the list of projects.
        /// </summary>
        public const string ProjectsHeaderTextPropertyName =
            "ProjectsHeaderText";

        /// <summary>
        /// Constant name of the property describing the information printed
        /// whenever the list of projects if empty.
        /// </summary>
        public const string EmptyListInformationPropertyName =
            "EmptyListInformation";

        /// <summary>
        /// Constant name of the property describing the loaded project.
        /// </summary>
        public const string LoadedProjectPropertyName =
            "LoadedProject";

        /// <summary>
        /// Constant name of the property describing the visibility of the
        /// add button.
        /// </summary>
        public const string IsAddButtonVisiblePropertyName =
            "IsAddButtonVisible";

        /// <summary>
        /// Constant name of the property describing the visibility of the
        /// remove button.
        /// </summary>
        public const string IsRemoveButtonVisiblePropertyName =
            "IsRemoveButtonVisible";

        /// <summary>
        /// Constant name of the property describing the visibility of the
        /// edit button.
        /// </summary>
        public const string IsEditButtonVisiblePropertyName =
            "IsEditButtonVisible";

        /// <summary>
        /// Constant name of the property describing the visibility of the
        /// clone button.
        /// </summary>
        public const string IsCloneButtonVisiblePropertyName =
            "IsCloneButtonVisible";

        /// <summary>
        /// Constant name of the property describing the visibility of the
        /// unload button.
        /// </summary>
        public const string IsUnloadButtonVisiblePropertyName =
            "IsUnloadButtonVisible";

        /// <summary>
        /// Constant name of the property describing the visibility of the 
        /// load button.
        /// </summary>
        public const string IsLoadButtonVisiblePropertyName =
            "IsLoadButtonVisible";

        /// <summary>
        /// Name of the node in the PuO file where the settings of this
        /// component are saved.
        /// </summary>
        private const string BasePuoNode =
            "Concept.Components.Wpf.ProjectManager";

        /// <summary>
        /// Event called right before a project is loaded (&lt;LoadedProject&gt;).
        /// Provides the means to forbid or allow the loading of a project.
        /// </summary>
        public event BooleanHandler BeforeLoad;

        /// <summary>
        /// Event invoked immediately after a project has been loaded (&lt;LoadedProject&gt;).
        /// </summary>
        public event EventHandler AfterLoad;

        /// <summary>
        /// Event called right before the project is unloaded (&lt;Unload&gt;).
        /// </summary>
        public event EventHandler BeforeUnload;

        /// <summary>
        /// Event called immediately after the project has been unloaded (&lt;Unload&gt;).
        /// </summary>
        public event EventHandler AfterUnload;

        /// <summary>
        /// Event called when the edition (&lt;Edit&gt; or &lt;Clone&gt;) of a
        /// project has completed.
        /// </summary>
        public event EventHandler AfterEdit;

        /// <summary>
        /// Event called when the edition (&lt;Edit&gt; or &lt;Clone&gt;) of a
        /// project starts.
        /// </summary>
        public event EventHandler BeforeEdit;

        /// <summary>
        /// Event called when the creation (&lt;Add&gt;) of a project has
        /// completed.
        /// </summary>
        public event EventHandler AfterAdd;

        /// <summary>
        /// Event called when the creation (&lt;Add&gt;) of a project is about
        /// to start.
        /// </summary>
        public event BooleanHandler BeforeAdd;

        /// <summary>
        /// Event called immediatly after the duplication of a project has
        /// completed.
        /// </summary>
        public event EventHandler AfterClone;

        /// <summary>
        /// Event called right before the duplication is made.
        /// </summary>
        public event BooleanHandler BeforeClone;

        /// <summary>
        /// Event called right after the removing of a project.
        /// </summary>
        public event EventHandler AfterRemove;

        /// <summary>
        /// Event called right before the removing of a project.
        /// </summary>
        public event BooleanHandler BeforeRemove;

        /// <summary>
        /// Event called when the edition of a project is canceled.
        /// </summary>
        public event EventHandler AfterEditCanceled;

        /// <summary>
        /// The aditionnal UI function to be used in this view model.
        /// </summary>
        private IEnumerable<ApplicationFunctionItem> _additionalCommands;

        /// <summary>
        /// Path to the folder containing the projects to be managed
        /// </summary>
        private string _rootFolder;

        /// <summary>
        /// Factory to be used when new components are created
        /// </summary>
        private ConceptFactory _factory;

        /// <summary>
        /// List of names of projects
        /// </summary>
        private List<string> _existingProjectsNames;

        /// <summary>
        /// Text indicating that a component has been loaded
        /// </summary>
        private IntlText _LoadedProjectHeaderString;

        /// <summary>
        /// Text presenting the list of projects
        /// </summary>
        private IntlText _projectsHeaderText;

        /// <summary>
        /// Text presenting the information that are printed when the list of
        /// projects is empty
        /// </summary>
        private IntlText _emptyListInformation;

        /// <summary>
        /// Project that is selected out of a list
        /// </summary>
        private TProjectType _selectedProject;

        /// <summary>
        /// Name of the selected project from a list.
        /// </summary>
        private string _selectedProjectName;

        /// <summary>
        /// Last folder read from the user options
        /// </summary>
        private string _folder;

        /// <summary>
        /// Path of the last opened file
        /// </summary>
        private string _lastFilename;

        /// <summary>
        /// Path of the last opened component
        /// </summary>
        private string _lastFolder;

        /// <summary>
        /// Command open a dlg window to select a Folder
        /// </summary>
        private WpfCommand _commandSelectFolder;

        /// <summary>
        /// Folder location must be update only if the DlgWindow validate
        /// changes
        /// </summary>
        private NotifiableContentControl _lastFolderSelectContent;

        /// <summary>
        /// Loaded project
        /// </summary>
        private TProjectType _loadedProject;

        /// <summary>
        /// Keep track of the last project loaded.
        /// </summary>
        private TProjectType _lastProject;

        /// <summary>
        /// Internal factories based on the given factories.
        /// </summary>
        private ConceptFactories _internalFactories;

        /// <summary>
        /// Visibility boolean of the add button.
        /// </summary>
        private bool _isAddButtonVisibible = true;

        /// <summary>
        /// Visibility boolean of the remove button.
        /// </summary>
        private bool _isRemoveButtonVisibible = true;

        /// <summary>
        /// Visibility boolean of the edit button.
        /// </summary>
        private bool _isEditButtonVisibible = true;

        /// <summary>
        /// Visibility boolean of the clone button.
        /// </summary>
        private bool _isCloneButtonVisibible = true;

        /// <summary>
        /// Visibility boolean of the unload button.
        /// </summary>
        private bool _isUnloadButtonVisibible = true;

        /// <summary>
        /// Visibility boolean of the load button.
        /// </summary>
        private bool _isLoadButtonVisibible = true;

        /// <summary>
        /// Event invoked when the initialisation process completed
        /// </summary>
        public event EventHandler Initialization;

        /// <summary>
        /// Checks if the selected project has been modified and must be saved
        /// </summary>
        private bool hasBeenModified = false;

        /// <summary>
        /// Constructor of Class DynamicProjectManager
        /// </summary>
        /// <param name="name">Name of the component managed</param>
        /// <param name="extension">
        /// The extension of the file in which the object is saved.
        /// </param>
        /// <param name="LoadedProjectHeader">
        /// The string displayed when a component has been loaded.
        /// </param>
        /// <param name="projectsHeader">
        /// A string displayed above the project list (when there is one).
        /// </param>
        /// <param name="emptyListInfos">
        /// A string displayed when the list is empty.
        /// </param>
        /// <param name="rootFolder">
        /// The Root or main folder.
        /// </param>
        public DynamicProjectManager(
            string name,
            string extension,
            IntlText LoadedProjectHeader = null,
            IntlText projectsHeader = null,
            IntlText emptyListInfos = null,
            string rootFolder = "")
            : base()
        {
            Intl.Dictionnary.SelectedLanguageChanged.Event +=
                SelectedLanguageChanged_Event;
            Name = name;
            FileExtension = extension;
            ExistingProjectsNames = new List<string>();
            // HasBeenModified is still false here, so no save prompt can appear. Passing false
            // keeps the LastFilename stored in the preferences, so LoadLast can reopen it.
            New(false);
            KeepOpenChoice = KeepingOpenChoices.Dispose;
            if (LoadedProjectHeader == null)
                LoadedProjectHeader = new IntlText(
                    "Concept.Component.WPF.ConceptBaseApp.LoadedProjectHeader",
                    "LoadedProject Project");
            LoadedProjectHeaderText = LoadedProjectHeader;
            if (projectsHeader == null)
                projectsHeader = new IntlText(
                    "Concept.Component.WPF.ConceptBaseApp.Projects",
                    "Projects");
            ProjectsHeaderText = projectsHeader;
            if (emptyListInfos == null)
                emptyListInfos = new IntlText(
                    "Concept.Component.WPF.ConceptBaseApp.PleaseCreateAProject",
                    "Please create a new {0}", name);
            EmptyListInformation = emptyListInfos;
            // No separator is inserted, so the base directory string is used as it ends, e.g.
            // "bin\" plus "Recipe" gives "bin\Recipe". A null rootFolder is not treated as empty
            // and is stored as null.
            if (rootFolder == "")
                RootFolder = AppDomain.CurrentDomain.BaseDirectory + Name;
            else
                RootFolder = rootFolder;
            // This must run after Name is set, because FolderEntry is built from Name. A folder
            // the user saved earlier for a manager with the same Name overrides the default or the
            // rootFolder argument.
            RootFolder = UserOptions.ReadString(FolderEntry,
                string.Format("{0}", RootFolder));
        }

        #region Events Handling

        /// <summary>
        /// Does the treatment to invoke just before starting editing of the
        /// current project.
        /// </summary>
        internal override void DoBeforeEdit()
        {
            base.DoBeforeEdit();
            if (BeforeEdit != null)
                BeforeEdit(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the treatment to invoke right after edition has been completed.
        /// </summary>
        internal override void DoAfterEdit(bool isCanceled=false)
        {
            // The base treatment runs before either event. A canceled edit raises only
            // AfterEditCanceled, and a completed one raises only AfterEdit.
            base.DoAfterEdit(isCanceled);

            if ((!isCanceled) && (AfterEdit != null))
                AfterEdit(this, EventArgs.Empty);
            else if ((isCanceled) && (AfterEditCanceled != null))
                AfterEditCanceled(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the treatment to be invoked before loading a project.
        /// </summary>
        internal override void DoBeforeLoad()
        {
            if (BeforeLoad != null)
                BeforeLoad(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the treatment to be invoked immediately after loading a
        /// project.
        /// </summary>
        internal override void DoAfterLoad()
        {
            if (AfterLoad != null)
                AfterLoad(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the treatment to be invoked immediately before unloading the
        /// project.
        /// </summary>
        internal override void DoBeforeUnLoad()
        {
            if (BeforeUnload != null)
                BeforeUnload(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the treatment to be invoked right after the project has been
        /// unloaded.
        /// </summary>
        internal override void DoAfterUnLoad()
        {
            if (AfterUnload != null)
                AfterUnload(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the treatment to be invoked before adding a project.
        /// </summary>
        /// <returns>whether the process should be canceled</returns>
        internal override bool DoBeforeAdd()
        {
            // Clearing the factory makes CreateComponent ask the user to choose a factory again
            // for each new project. A clone reuses the factory left from the previous creation.
            _factory = null;
            // Returns true when no handler is attached, otherwise the result of the last handler
            // invoked. The same rule applies to BeforeClone and BeforeRemove.
            if (BeforeAdd != null)
                return BeforeAdd(this, EventArgs.Empty);
            else
                return true;
        }

        /// <summary>
        /// Does the treatment to be invoked immediately after adding a project.
        /// </summary>
        internal override void DoAfterAdd()
        {
            if (AfterAdd != null)
                AfterAdd(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the treatment to be invoked before duplicating a project.
        /// </summary>
        /// <returns>whether the process should be canceled</returns>
        internal override bool DoBeforeClone()
        {
            if (BeforeClone != null)
                return BeforeClone(this, EventArgs.Empty);
            else
                return true;
        }

        /// <summary>
        /// Does the treatment to be invoked right when a project has been
        /// duplicated.
        /// </summary>
        internal override void DoAfterClone()
        {
            if (AfterClone != null)
                AfterClone(this, EventArgs.Empty);
        }

        /// <summary>
        /// Does the treatment to be invoked before removing a project.
        /// </summary>
        /// <returns>whether the process should be canceled</returns>
        internal override bool DoBeforeRemove()
        {
            if (BeforeRemove != null)
                return BeforeRemove(this, EventArgs.Empty);
            else
                return true;
        }

        /// <summary>
        /// Does the treatment to be invoked right when a project has been
        /// removed.
        /// </summary>
        internal override void DoAfterRemove()
        {
            if (AfterRemove != null)
                AfterRemove(this, EventArgs.Empty);
        }

        /// <summary>
        /// The initialisation process.
        /// </summary>
        internal override void DoInitialization()
        {
            if (Initialization != null)
                Initialization(this, EventArgs.Empty);
        }

        #endregion Events Handling

        #region Properties

        /// <summary>
        /// Gets and sets the additional commands available on the top bar.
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

        /// <summary>
        /// Gets or sets the root folder path of the design directory
        /// </summary>
        public override string RootFolder
        {
            get
            {
                return _rootFolder;
            }
            set
            {
                if (_rootFolder != value)
                {
                    _rootFolder = value;
                    DoPropertyChanged(RootFolderPropertyName);
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Creates a new component of the manager type or clone the currently
        /// selected one.
        /// </summary>
        /// <returns>
        /// The new component created
        /// </returns>
        public override ConceptComponent CreateComponent()
        {
            // The selection dialog appears only when no factory is kept. If the user dismisses it,
            // _factory stays null and null is returned.
            if (_factory == null)
            {
                ConceptFactory factory =
                    ConceptModelWpfUtils.ShowFactorySelectionView(
                    InternalFactories, false, "ListFactories");
                _factory = factory;
            }

            if (_factory != null)
                return _factory.CreateObject() as ConceptComponent;
            else
                return null;
        }

        public override ConceptComponent CreateComponentFromFile(
            string fileName,
            MessageCollection messages)
        {
            // A direct cast is used, so a file holding a different component type throws
            // InvalidCastException. A null result passes through unchanged.
            return (TProjectType)ConceptComponent.CreateObjectFromFile(
                fileName,
                (Factories != null) ? Factories : InternalFactories,
                messages);
        }

        /// <summary>
        /// Gets the selected project in the list.
        /// </summary>
        /// <returns>The selected project in the list.</returns>
        public override ConceptComponent GetSelectedProject()
        {
            return SelectedProject;
        }

        /// <summary>
        /// Creates a new component of the manager type and adds it to the
        /// list.
        /// </summary>
        /// <returns>The newly created manager type.</returns>
        public override ConceptComponent AddNewProject()
        {
            // Creates nothing itself. It only notifies listeners, then returns SelectedProject as
            // it stands after the notification. CloneSelectedProject and RemoveSelectedProject
            // follow the same pattern.
            DoPropertyChanged(AddNewProjectPropertyName);
            return SelectedProject;
        }

        /// <summary>
        /// Clones the currently selected component.
        /// </summary>
        /// <returns>The newly created component.</returns>
        public override ConceptComponent CloneSelectedProject()
        {
            DoPropertyChanged(CloneProjectPropertyName);
            return SelectedProject;
        }

        /// <summary>
        /// Removes the currently selected project.
        /// </summary>
        public override void RemoveSelectedProject()
        {
            DoPropertyChanged(RemoveProjectPropertyName);
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Gets the factory to use when new components are created
        /// </summary>
        public override ConceptFactory Factory
        {
            get
            {
                return _factory;
            }
        }

        /// <summary>
        /// Gets the list of the existing IO configuration names.
        /// </summary>
        public override List<string> ExistingProjectsNames
        {
            get
            {
                return _existingProjectsNames;
            }
            protected set
            {
                _existingProjectsNames = value;
            }
        }

        /// <summary>
        /// Get the loaded project.
        /// </summary>
        /// <returns>The loaded project.</returns>
        public override ConceptComponent GetLoadedProject()
        {
            return LoadedProject;
        }

        /// <summary>
        /// Casts a component to the manager type.
        /// </summary>
        /// <returns>The component as the manager type.</returns>
        public override ConceptComponent CastComponent(ConceptComponent component)
        {
            return (TProjectType)component;
        }

        /// <summary>
        /// Makes a component the loaded project.
        /// </summary>
        public override void SetLoadedComponent(ConceptComponent component)
        {
            LoadedProject = (TProjectType)component;
        }

        /// <summary>
        /// Makes a component the selected project.
        /// </summary>
        public override void SetSelectedComponent(ConceptComponent component)
        {
            SelectedProject = (TProjectType)component;
        }

        /// <summary>
        /// Gets or sets the text that should be displayed while the design is
        /// being edited
        /// </summary>
        public IntlText LoadedProjectHeaderText
        {
            get
            {
                // Each read builds a new IntlText from the current string form of the stored text.
                // A null stored text makes this read throw.
                return (IntlText)_LoadedProjectHeaderString.ToString();
            }
            set
            {
                if (_LoadedProjectHeaderString != value)
                {
                    _LoadedProjectHeaderString = value;
                    DoPropertyChanged(LoadedProjectHeaderTextPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the text that should be displayed before the design
        /// list
        /// </summary>
        public IntlText ProjectsHeaderText
        {
            get
            {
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

        /// <summary>
        /// GEts or sets the text that should be displayed when the design list
        /// is empty
        /// </summary>
        public IntlText EmptyListInformation
        {
            get
            {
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

        /// <summary>
        /// Gets or sets the designer that is selected out of a list
        /// </summary>
        public TProjectType SelectedProject
        {
            get
            {
                return _selectedProject;
            }
            set
            {
                if (_selectedProject != value)
                {
                    _selectedProject = value;
                    DoPropertyChanged(SelectedProjectPropertyName);
                }
            }
        }

        /// <summary>
        /// Selects a specific component in the list..
        /// </summary>
        /// <param name="projectName">
        /// Name of the project that should be selected.
        /// </param>
        /// <returns>
        /// Whether the selection has been successfully made.
        /// </returns>
        public bool SelectProject(string projectName)
        {
            // Listeners of the name change are expected to update SelectedProject. The result is
            // true only when the selection now carries that exact name. If the name was already
            // set, no notification is raised and only the current selection is checked.
            SelectedProjectName = projectName;
            return SelectedProject != null &&
                SelectedProject.Name == projectName;
        }

        /// <summary>
        /// Gets or Sets the selected project by name.
        /// </summary>
        public override string SelectedProjectName
        {
            get
            {
                return _selectedProjectName;
            }
            set
            {
                if (_selectedProjectName != value)
                {
                    _selectedProjectName = value;
                    DoPropertyChanged(SelectedProjectNamePropertyName);
                }
            }
        }

        /// <summary>
        /// Reloads the selected project.
        /// </summary>
        public void ReloadSelectedProject()
        {
            DoPropertyChanged(ReloadSelectedItemPropertyName);
        }

        /// <summary>
        /// Gets the loaded project
        /// </summary>
        public TProjectType LoadedProject
        {
            get
            {
                return _loadedProject;
            }
            private set
            {
                // The BeforeLoad veto is checked before anything else, so when a handler returns
                // false the loaded project, the unload events and the notification all stay
                // untouched. With several handlers attached, only the return value of the last one
                // invoked decides. The veto applies to every assignment, including clearing to
                // null and the reload done by Load().
                if (BeforeLoad == null || BeforeLoad(this, EventArgs.Empty))
                {
                    if (_loadedProject != value)
                    {
                        // Replacing a loaded project goes through Unload first. That raises
                        // BeforeUnload and AfterUnload and moves the old project into
                        // _lastProject, before the new value is stored. The LastFilename that
                        // Unload clears is kept for a new project. Unload also raises its own
                        // LoadedProject notification, so a replace notifies twice.
                        if (_loadedProject != null)
                        {
                            string lastFilename = LastFilename;
                            Unload();
                            if (value != null)
                                LastFilename = lastFilename;
                        }
                        _loadedProject = value;
                        // AfterLoad fires only when a non-null project was stored. Setting null
                        // acts as a plain unload.
                        if (_loadedProject != null)
                        {
                            if (AfterLoad != null)
                                AfterLoad(this, EventArgs.Empty);
                        }
                        DoPropertyChanged(LoadedProjectPropertyName);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the currently selected full path of the IO configuration file
        /// including the name of the object with the extension.
        /// </summary>
        public string SelectedCompletePath
        {
            get
            {
                // Built from the current Folder preference, e.g. folder "D:\Projects", project
                // "Line1" and extension "cfg" give "D:\Projects\Line1.cfg". Null when nothing is
                // selected.
                if (SelectedProject != null)
                    return Folder + @"\" + SelectedProject.Name + "." +
                        FileExtension;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets the loaded component full path of the IO configuration file
        /// including the name of the object with the extension.
        /// </summary>
        public string LoadedProjectCompletePath
        {
            get
            {
                if (LoadedProject != null)
                    return Folder + @"\" + LoadedProject.Name + "." +
                        FileExtension;
                else
                    return null;
            }
        }

        /// <summary>
        /// Tells the clients to update the list of projects
        /// </summary>
        public void UpdateProjectList()
        {
            DoPropertyChanged(ProjectListPropertyName);
        }

        /// <summary>
        /// Checks if the project has been modified
        /// </summary>
        public bool HasBeenModified
        {
            get { return hasBeenModified; }
            set { hasBeenModified = value; }
        }

        /// <summary>
        /// Unloads the last loaded project.
        /// </summary>
        public override void Unload()
        {
            DoBeforeUnLoad();
            // When nothing is loaded, _lastProject becomes null too. A second Unload therefore
            // leaves Load() with nothing to restore.
            _lastProject = _loadedProject;
            _loadedProject = default(TProjectType);
            LastFilename = string.Empty;
            DoAfterUnLoad();
            DoPropertyChanged(LoadedProjectPropertyName);
        }

        /// <summary>
        /// Loads the last unloaded project.
        /// </summary>
        public void Load()
        {
            // Goes through the LoadedProject setter, so BeforeLoad can still veto it. When nothing
            // was unloaded before, the value is null and nothing changes.
            LoadedProject = _lastProject;
        }

        /// <summary>
        /// Does the treatment to be invoked before unloading the project.
        /// </summary>
        /// <param name="e">Arguements of the event EventArgs.</param>
        protected virtual void DoBeforeUnload(EventArgs e)
        {
            if (BeforeUnload != null)
                BeforeUnload(this, e);
        }

        /// <summary>
        /// Does the treatment to be invoked right after unloading of the
        /// project.
        /// </summary>
        /// <param name="e">Arguements of the event EventArgs.</param>
        protected virtual void DoAfterUnload(EventArgs e)
        {
            if (AfterUnload != null)
                AfterUnload(this, e);
        }

        /// <summary>
        /// Create a new object and replace the current manager type by
        /// the new created one
        /// </summary>
        /// Would you like to save the changes?
        /// If yes then save the current manager type and replace it with avnew
        /// one
        /// If no the just replace it
        public bool New(bool updateLastFilename = true)
        {
            bool result = true;
            MessageCollection messages = new MessageCollection();
            // The prompt appears only for a modified project. Yes gives the result of Save, which
            // is false if the Save As dialog is dismissed. No gives true, and Cancel gives false.
            // The loaded project itself is not replaced or unloaded here.
            if (HasBeenModified)
            {
                MessageBoxResult res =
                    ConceptMessage.ShowWarning(
                    Intl.Format(
                    "Concept.Components.Wpf.ProjectManager.SaveModifications",
                        "Do you want to save the modifications of the " +
                        "following files ? {0}", messages.Text),
                    MessageBoxButton.YesNoCancel);
                if (res == MessageBoxResult.Yes)
                    result &= Save();
                result &= (res != MessageBoxResult.Cancel);
            }

            if (result)
            {
                // Clearing LastFilename makes the next Save open the Save As dialog instead of
                // overwriting the old file.
                if (updateLastFilename)
                    LastFilename = string.Empty;
            }

            return result;
        }

        /// <summary>
        /// Do an Open treatment : open a file browser and
        /// open a file
        /// </summary>
        /// <returns>
        /// Bool to indicate if the open file process was a success.
        /// </returns>
        public bool Open()
        {
            OpenFileDialog openDlg = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
            openDlg.Filter = string.Format(
                "{0} (*.{1})|*.{1}",
                Name,
                FileExtension);
            openDlg.InitialDirectory = Folder;
            bool result = (bool)openDlg.ShowDialog();
            if (result)
                Open(openDlg.FileName);
            return result;
        }

        /// <summary>
        /// Opens a file if it has the right extension
        /// </summary>
        /// <param name="filename">the path of the input file</param>
        public void Open(string filename)
        {
            string extension = Path.GetExtension(filename);
            // FileExtension is stored without its dot. The comparison is exact and case-sensitive,
            // so with "cfg", a ".CFG" file throws NotSupportedException.
            if (extension == string.Format(".{0}", FileExtension))
            {
                LastFilename = filename;
                LoadLast();
            }
            else
                throw new NotSupportedException(
                    string.Format(
                    "Cannot open '.{0}' files", extension));
        }

        /// <summary>
        /// Do a Save treatment : if the object is new then do a saveAs
        /// </summary>
        public bool Save()
        {
            // An empty LastFilename means the project has no file yet, so the user is asked for
            // one.
            if (LastFilename == string.Empty)
                return SaveAs();
            else
            {
                SaveToFile(LastFilename);
                return true;
            }
        }

        /// <summary>
        /// Do a SaveAs treatment : open a file browser and save file
        /// </summary>
        public bool SaveAs()
        {
            SaveFileDialog saveDlg = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
            saveDlg.Filter = string.Format(
                "{0} (*.{1})|*.{1}",
                Name,
                FileExtension);
            saveDlg.DefaultExt = FileExtension;
            saveDlg.InitialDirectory = Folder;
            if (LastFilename != string.Empty)
            {
                // The last file's directory is preferred over Folder when it still exists. For a
                // bare file name, GetDirectoryName returns an empty string, Directory.Exists is
                // false and Folder is kept.
                string lastFilepath = Path.GetDirectoryName(LastFilename);
                if (Directory.Exists(lastFilepath))
                    saveDlg.InitialDirectory = lastFilepath;
            }
            // The suggested file name is the manager's Name, not the loaded project's name.
            saveDlg.FileName = Name;
            bool? r = saveDlg.ShowDialog();
            // Only a confirmed dialog saves. Dismissing it returns false, which New uses to abort.
            if (r.HasValue && r.Value)
            {
                SaveToFile(saveDlg.FileName);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets or Sets the visibility of the add button
        /// </summary>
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

        /// <summary>
        /// Gets or Sets the visibility of the remove button
        /// </summary>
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

        /// <summary>
        /// Gets or Sets the visibility of the edit button.
        /// </summary>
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

        /// <summary>
        /// Gets or Sets the visibility of the clone button.
        /// </summary>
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

        /// <summary>
        /// Gets or Sets the visibility of the unload button.
        /// </summary>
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

        /// <summary>
        /// Gets or Sets the visibility of the load button.
        /// </summary>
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

        /// <summary>
        /// Gets the name of the PuO node to use to access the settings of
        /// this component
        /// </summary>
        private string PuoNode
        {
            get
            {
                // E.g. Name "Recipe" gives "Concept.Components.Wpf.ProjectManager.Recipe",
                // followed by ".LastFilename" or the folder property name for each entry. Managers
                // with the same Name share these preferences.
                return string.Format("{0}.{1}", BasePuoNode, Name);
            }
        }

        /// <summary>
        /// Gets the name of the folder path entry.
        /// </summary>
        public string FolderEntry
        {
            get
            {
                return string.Format("{0}.{1}", PuoNode,
                    FolderPropertyName);
            }
        }

        /// <summary>
        /// Gets or sets the path of the folder containing the object
        /// implementing the interface IConfiguration
        /// </summary>
        public override string Folder
        {
            get
            {
                // Every read fetches the value from the user preferences and stores it in _folder.
                // The setter compares against that stored value, so "changed" means different from
                // the last value read, not from the last value written. The default is the current
                // RootFolder; string.Format turns a null RootFolder into an empty string.
                return _folder = UserOptions.ReadString(FolderEntry,
                    string.Format("{0}", RootFolder));
            }
            set
            {
                // The setter writes only to the preferences and leaves _folder alone. The next
                // read refreshes it.
                if (_folder != value)
                {
                    UserOptions.WriteString(FolderEntry, value);
                    DoPropertyChanged(FolderPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the _Last FileName Entry
        /// </summary>
        public string LastFilenameEntry
        {
            get
            {
                return string.Format("{0}.{1}", PuoNode,
                    "LastFilename");
            }
        }

        /// <summary>
        /// Gets or sets the last releatime object path and name
        /// </summary>
        public override string LastFilename
        {
            get
            {
                // Null means "not read yet". The preference is read once and cached after that; an
                // empty string is a real value and means "no last file". Assigning null forces the
                // next read to go back to the preferences.
                if (_lastFilename == null)
                    _lastFilename = UserOptions.ReadString(
                        LastFilenameEntry, string.Empty);
                return _lastFilename;
            }
            set
            {
                // Every change is written through to the user preferences at once, so clearing it
                // here also forgets the file for the next session.
                if (_lastFilename != value)
                {
                    _lastFilename = value;
                    UserOptions.WriteString(LastFilenameEntry, _lastFilename);
                }
            }
        }

        /// <summary>
        /// Load Last configuration. Open the last object file edited
        /// </summary>
        public void LoadLast()
        {
            if (LastFilename != string.Empty)
            {
                string folder = Path.GetDirectoryName(LastFilename);
                // The last file is loaded directly only when its directory string equals Folder
                // exactly. A difference in letter case or a trailing separator sends it to the
                // copy prompt instead.
                if (folder == Folder)
                {
                    MessageCollection messages = new MessageCollection();
                    LoadFromFile(LastFilename, Factories, messages);
                    UpdateProjectList();
                    // When loading produced messages but a project was still created, the messages
                    // are shown and the last file is forgotten. When no project was created,
                    // LoadFromFile has already informed the user and cleared LastFilename.
                    if (messages.Count > 0)
                    {
                        if (LoadedProject != null)
                        {
                            ConceptMessage.ShowError(messages.Text,
                                Intl.Text(
                                "Concept.Components.Wpf.ProjectManager." +
                                    "ErrorLoading", "Error loading " +
                                    "configuration"));
                            LastFilename = string.Empty;
                        }
                    }
                }
                else
                {
                    if (ConceptMessage.Show(
                        Intl.Format(
                        "Concept.Components.Wpf.ProjectManager.CopyFile",
                            "File {0} not found in directory {1} do you want " +
                            "to copy it to the new directory ?",
                            LastFilename, Folder),
                        Intl.Text(
                        "Concept.Components.Wpf.ProjectManager.LastFileNotFound",
                            "Last file not found"), MessageBoxButton.YesNo,
                        MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        // The file is copied into Folder under the same name, replacing any file
                        // already there. LastFilename then points at the copy, so the check on the
                        // next start succeeds.
                        FileInfo name = new FileInfo(LastFilename);
                        if (File.Exists(name.FullName))
                        {
                            CheckFolderExistOrCreate(Folder);
                            name.CopyTo(Folder + "\\" + name.Name, true);
                            LastFilename = Folder + "\\" + name.Name;

                            MessageCollection messages =
                                new MessageCollection();
                            LoadFromFile(LastFilename, Factories, messages);
                        }
                        else
                        {
                            ConceptMessage.Show(
                                Intl.Format(
                                "Concept.Components.Wpf.ProjectManager." +
                                    "UnableToFind", "Unable to find {0}, check " +
                                    "if the path is valid.", LastFilename,
                                    Folder),
                                Intl.Text(
                                "Concept.Components.Wpf.ProjectManager." +
                                    "UnableToFindLastFile", "Last file " +
                                    "not found"), MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                            LastFilename = string.Empty;
                        }
                    }
                    else
                        LastFilename = string.Empty;
                }
            }
        }

        /// <summary>
        /// Save current component to a file
        /// </summary>
        /// <param name="fileName">File name to save configuration</param>
        public void SaveToFile(string fileName)
        {
            // Saves the loaded project, not the selected one. Recording the path and clearing the
            // modified flag follow only a save that did not throw.
            ConceptComponent.SaveObjectToFile(LoadedProject, fileName);
            LastFilename = fileName;
            hasBeenModified = false;
        }

        /// <summary>
        /// LoadedProject to a new Object implementing IConfiguration
        /// </summary>
        /// <param name="fileName">The file name to read</param>
        public void LoadFromFile(
            string fileName,
            ConceptFactories factories,
            IMessageCollector messageCollector)
        {
            // Unlike CreateComponentFromFile, "as" turns a missing file, a failed read or a wrong
            // component type into null. Each of these leads to the "not found" message below.
            TProjectType project = ConceptComponent.CreateObjectFromFile(
                fileName,
                factories,
                messageCollector) as TProjectType;
            LoadedProject = project;
            if (project != null)
            {
                // The project name always comes from the file name, e.g. "Line1.cfg" gives
                // "Line1", whatever name is stored inside the file. This keeps
                // SelectedCompletePath and LoadedProjectCompletePath pointing back at the same
                // file.
                if (LoadedProject == project)
                    LoadedProject.Name = Path.GetFileNameWithoutExtension(fileName);
            }
            else
            {
                ConceptMessage.ShowInformation(
                    Intl.Format(
                        "Concept.Components.Wpf.ProjectManager.FileNotFound",
                        "The file {0} has not been found it will not be loaded.",
                        fileName));
                // Clearing LastFilename stops LoadLast from retrying the same file on the next
                // start.
                LastFilename = string.Empty;
            }
            // The flag is reset whether or not loading succeeded.
            hasBeenModified = false;
        }

        /// <summary>
        /// Gets the Folder Path selection Wpf Command
        /// </summary>
        public WpfCommand CommandSelectFolder
        {
            get
            {
                if (_commandSelectFolder == null)
                {
                    _commandSelectFolder = new WpfCommand();
                    _commandSelectFolder.Executed += (sender, e) =>
                        {
                            // The command parameter must be the Button that was pressed. The
                            // dialog host is found by walking up the visual tree from it. Any
                            // other parameter, or a button outside a NotifiableContentControl,
                            // does nothing.
                            if (e.Value is Button)
                            {
                                NotifiableContentControl dlgParent = null;
                                Button origin = e.Value as Button;
                                dlgParent =
                                    VisualTreeHelpers.
                                        FindFirstAncestor
                                            <NotifiableContentControl>(origin);
                                if (dlgParent != null)
                                {
                                    _lastFolderSelectContent = dlgParent;
                                    // Both callbacks are attached for each dialog shown. Each
                                    // callback removes both of them again, so repeated dialogs do
                                    // not stack handlers.
                                    dlgParent.OkCallBack +=
                                        SelectFolder_OkCallBack;
                                    dlgParent.CancelCallBack +=
                                        SelectFolder_CancelCallBack;

                                    // The folder in use before the dialog is remembered so Cancel
                                    // can restore it. The OK handler also uses it as the source
                                    // folder when it offers to copy files.
                                    _lastFolder = Folder;
                                    dlgParent.Show(
                                        new ProjectManagerFolderSelector());
                                }
                            }
                        };

                    _commandSelectFolder.CanExecuteChecking +=
                        (sender, e) =>
                        {
                            // Folder selection is blocked while a project is loaded or being
                            // edited. Because of this, Folder and the paths built from it cannot
                            // change under an open project.
                            e.Cancel = (LoadedProject != null || IsInEdition);
                        };
                }

                return _commandSelectFolder;
            }
        }

        /// <summary>
        /// Tells the clients that the load command has been executed
        /// </summary>
        public void LoadSelectedItem()
        {
            DoPropertyChanged(LoadSelectedItemPropertyName);
        }

        /// <summary>
        /// Signals a language change for the textual elements.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Arguments of the event.</param>
        private void SelectedLanguageChanged_Event(
            object sender,
            EventArgs e)
        {
            // Re-raising the three text notifications makes bindings read the texts again after a
            // language change.
            DoPropertyChanged(LoadedProjectHeaderTextPropertyName);
            DoPropertyChanged(ProjectsHeaderTextPropertyName);
            DoPropertyChanged(EmptyListInformationPropertyName);
        }

        /// <summary>
        /// Checks if a directory exists, and if not, then creates one
        /// </summary>
        /// <param name="folderPath">path to be formed</param>
        private void CheckFolderExistOrCreate(string folderPath)
        {
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
        }

        /// <summary>
        /// Callback called when the Cancel button is pressed while selecting a
        /// new file foler.
        /// </summary>
        /// <param name="sender">Sender of the callback event.</param>
        /// <param name="e">Argument of the callback event.</param>
        private void SelectFolder_CancelCallBack(object sender, EventArgs e)
        {
            // Handlers are detached from the host recorded when the dialog opened, not from
            // sender.
            _lastFolderSelectContent.OkCallBack -= SelectFolder_OkCallBack;
            _lastFolderSelectContent.CancelCallBack -= SelectFolder_CancelCallBack;
            // Writes the remembered folder back to the preferences, undoing whatever the selector
            // changed.
            Folder = _lastFolder;
        }

        /// <summary>
        /// Callback called when the confirm button is pressed while selecting a
        /// new file folder.
        /// </summary>
        /// <param name="sender">Sender of the callback event.</param>
        /// <param name="e">Argument of the callback event.</param>
        private void SelectFolder_OkCallBack(object sender, EventArgs e)
        {
            _lastFolderSelectContent.OkCallBack -= SelectFolder_OkCallBack;
            _lastFolderSelectContent.CancelCallBack -= SelectFolder_CancelCallBack;

            // The confirmed folder becomes the new RootFolder, so it is also the default when the
            // preference is missing.
            RootFolder = Folder;
            // The copy offer appears only when the folder really changed and a last file is known.
            if (Folder != _lastFolder && LastFilename != string.Empty)
            {
                if (ConceptMessage.Show(
                    Intl.Format(
                        "Concept.Components.Wpf.ProjectManager.CopyDirectory",
                        "File {0} not found in directory {1} do you want to " +
                        "copy the files from directory {2} to the new directory ?",
                        LastFilename, Folder, Path.GetDirectoryName(LastFilename)),
                    Intl.Text(
                        "Concept.Components.Wpf.ProjectManager.CopyDirectoryTitle",
                        "Copy old files"), MessageBoxButton.YesNo,
                   MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    string lastFolder = _lastFolder;
                    string FileName = Path.GetFileName(LastFilename);

                    DirectoryInfo oldNameDir = new DirectoryInfo(lastFolder);

                    // Files are copied from the folder in use before the dialog, which can differ
                    // from the last file's directory named in the prompt. If that folder no longer
                    // exists, GetFiles throws DirectoryNotFoundException. With a three-letter
                    // extension, the Windows pattern "*.abc" also matches longer extensions such
                    // as ".abcd".
                    foreach (FileInfo file in oldNameDir.GetFiles("*." + FileExtension))
                    {
                        //if the old config file already exist at new place, ask if want to overwrite it
                        if (File.Exists(Folder + "\\" + file.Name))
                        {
                            // Existing files are replaced only when the user confirms, one file at
                            // a time. Answering No keeps the file already in the new folder.
                            if (ConceptMessage.Show(
                                Intl.Format(
                                    "Concept.Components.Wpf.ProjectManager.Overwriting",
                                    "Are you sure you want to overwrite existing file " +
                                    "\"{0}\"", file.Name),
                                 Intl.Text(
                                    "Concept.Components.Wpf.ProjectManager.DuplicateFile",
                                    "File already exists"), MessageBoxButton.YesNo,
                                MessageBoxImage.Warning) == MessageBoxResult.Yes)
                                file.CopyTo(Folder + "\\" + file.Name, true);
                        }
                        else
                            file.CopyTo(Folder + "\\" + file.Name, true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the internal factories.
        /// </summary>
        private ConceptFactories InternalFactories
        {
            get
            {
                if (_internalFactories == null)
                {
                    // The set is built on first access and cached. Factories is used when assigned
                    // at that moment, otherwise all plugin factories. A later change to Factories
                    // is not picked up. The result is filtered to factories for TProjectType.
                    _internalFactories =
                        (Factories != null) ?
                            Factories :
                            PluginClassManager.AllFactories;
                    _internalFactories =
                        ConceptModelUtils.FactoriesOf(
                            _internalFactories,
                            typeof(TProjectType));
                }
                return _internalFactories;
            }
        }
        #endregion Methods
    }
}
