using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;
using Microsoft.Win32;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Represents a static ProjectManager for '.puo' project with a special component.
    /// </summary>
    /// <typeparam name="TProjectType"></typeparam>
    /// <example>
    /// For Example a static ProjectManager is shared with the ConceptControllers.DisplayMenu.DisplayMenuApp
    /// </example>
    public class StaticProjectManager<TProjectType> : ProjectManagerBase where TProjectType : ConceptComponent, new()
    {
        /// <summary>
        /// Creates a new ProjectManager
        /// </summary>
        /// <param name="name">The name of the project</param>
        /// <param name="extension">The attended extension</param>
        /// <param name="loadedProjectHeader">The loaded project header text</param>
        /// <param name="projectsHeader">The projects header text</param>
        /// <param name="emptyListInfos">The informations displayed for empty project list</param>
        /// <param name="rootFolder">Root folder</param>
        /// <example>
        /// <code>
        /// d.RenderOn(window, new StaticProjectManager<PlantHmi>("Hmi", "hmi"));
        /// d.RenderOn(window, new StaticProjectManager<PlantMenu>("Menu", "dal"));
        /// </code>
        /// </example>
        public StaticProjectManager(string name, string extension, IntlText loadedProjectHeader = null, IntlText projectsHeader = null,
                                                  IntlText emptyListInfos = null, string rootFolder = "")
        {
            // Name and FileExtension are assigned before anything reads them, since the folder
            // entry read at the end of the constructor is keyed by Name. The three header texts
            // are re-announced on every language change so bound views re-read them.
            Intl.Dictionnary.SelectedLanguageChanged.Event += SelectedLanguageChanged_Event;
            Name = name;
            FileExtension = extension;
            // The list of existing project names starts empty.
            ExistingProjectsNames = new List<string>();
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
                // The placeholder takes the manager name, so a manager named "Hmi" gets the
                // default text "Please create a new Hmi".
                emptyListInfos = new IntlText("Concept.Components.Wpf.ConceptBaseApp.PleaseCreateAProject", "Please create a new {0}", name);
            }
            EmptyListInformation = emptyListInfos;
            // Only an empty string selects the default; a null rootFolder is stored as null. With
            // a base directory of C:\App\ and name "Hmi", the default is C:\App\Hmi.
            if (rootFolder == "")
                RootFolder = AppDomain.CurrentDomain.BaseDirectory + Name;
            else
                RootFolder = rootFolder;
            // A folder already saved in the user options for this manager replaces the computed
            // root. The computed value is used only when no entry exists yet.
            RootFolder = UserPreference.UserOptions.ReadString(FolderEntry, string.Format("{0}", RootFolder));
        }

        #region Events

        /// <summary>
        /// Occurs before the 'Load' is performed. Return TRUE to let it continue.
        /// </summary>
        public event BooleanHandler BeforeLoad;

        /// <summary>
        /// Occurs after the 'Load' is performed.
        /// </summary>
        public event EventHandler AfterLoad;

        /// <summary>
        /// Occurs before the 'Edit' is performed. Return TRUE to let it continue.
        /// </summary>
        public event BooleanHandler BeforeEdit;

        /// <summary>
        /// Occurs after the 'Edit' is performed.
        /// </summary>
        public event EventHandler AfterEdit;

        /// <summary>
        /// Occurs after the 'Edit' is canceled.
        /// </summary>
        public event EventHandler AfterEditCanceled;

        /// <summary>
        /// Occurs before the 'Add' is performed. Return TRUE to let it continue.
        /// </summary>
        public event BooleanHandler BeforeAdd;

        /// <summary>
        /// Occurs after the 'Add' is performed.
        /// </summary>
        public event EventHandler AfterAdd;

        internal override bool DoBeforeAdd()
        {
            // With no subscriber the add is allowed. With several subscribers, a multicast
            // delegate returns only the last handler's result.
            return BeforeAdd == null || BeforeAdd(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs before the 'Clone' is performed. Return TRUE to let it continue.
        /// </summary>
        public event BooleanHandler BeforeClone;

        /// <summary>
        /// Occurs after the 'Clone' is performed.
        /// </summary>
        public event EventHandler AfterClone;

        /// <summary>
        /// Occurs before the 'Remove' is performed. Return TRUE to let it continue.
        /// </summary>
        public event BooleanHandler BeforeRemove;

        /// <summary>
        /// Occurs after the 'Remove' is performed.
        /// </summary>
        public event EventHandler AfterRemove;

        internal override void DoAfterRemove()
        {
            if (AfterRemove != null)
                AfterRemove(this, EventArgs.Empty);
        }


        /// <summary>
        /// Occurs at manager creation.
        /// </summary>
        public event EventHandler Initialization;

        internal override void DoInitialization()
        {
            if (Initialization != null)
                Initialization(this, EventArgs.Empty);
        }

        #endregion

        #region Properties

        private IEnumerable<ApplicationFunctionItem> _additionalCommands;
        /// <summary>
        /// Collection of commands to display in the Additionnal commands part of the manager.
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
        /// Name of additionnal commands property
        /// </summary>
        public const string AdditionalCommandsPropertyName = "AdditionalCommands";

        /// <summary>
        /// Gets or sets the root folder !!!! Master Feature - HMI01
        /// </summary>
        [Obsolete("Please avoid using this property as it will be removed in next main version of ConceptHmi")]
        public override string RootFolder
        {
            get { return _rootFolder; }
            set
            {
                if (_rootFolder != value)
                {
                    _rootFolder = value;
                    DoPropertyChanged(RootFolderPropertyName);
                }
            }
        }
        private string _rootFolder;
        /// <summary>
        /// Gets the name of the RootFolder property
        /// </summary>
        public const string RootFolderPropertyName = "RootFolder";

        #endregion

        #region Project related methods

        /// <summary>
        /// Creates a new Component inside the manager.
        /// </summary>
        /// <returns></returns>
        public override ConceptComponent CreateComponent()
        {
            TProjectType prj = new TProjectType();
            // Repositories are set up on every component this manager produces: new, cloned or
            // read from file.
            InitRepositoriesOnNewComponent(prj);
            return prj;
        }

        /// <summary>
        /// Clone the component.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public override ConceptComponent CloneComponent(ConceptComponent component)
        {
            ConceptComponent clone = CreateComponent();
            // The clone starts as a fresh component with its own repositories, and only then
            // receives the source's content.
            clone.CopyFrom(component);
            return clone;
        }

        /// <summary>
        /// Loads a Component from the file.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="messages"></param>
        /// <returns></returns>
        public override ConceptComponent CreateComponentFromFile(string fileName, MessageCollection messages)
        {
            // If the file holds a component of another type, this cast throws
            // InvalidCastException.
            TProjectType tmp = (TProjectType)ConceptElement.CreateObjectFromFile(fileName, RetrievedFactories, messages);
            InitRepositoriesOnNewComponent(tmp);
            return tmp;
        }

        /// <summary>
        /// Gets the selected project.
        /// </summary>
        /// <returns></returns>
        public override ConceptComponent GetSelectedProject()
        {
            return SelectedProject;
        }

        /// <summary>
        /// Gets the project currently in edition.
        /// </summary>
        /// <returns></returns>
        public override ConceptComponent GetProjectInEdition()
        {
            return ProjectInEdition;
        }

        /// <summary>
        /// Adds a new project to the manager.
        /// </summary>
        /// <returns></returns>
        public override ConceptComponent AddNewProject()
        {
            // This only raises a notification; the listener of that name does the actual add. The
            // return value is whatever SelectedProject is once the notification call returns.
            DoPropertyChanged(AddNewProjectPropertyName);
            return SelectedProject;
        }

        /// <summary>
        /// Clones the selected project.
        /// </summary>
        /// <returns></returns>
        public override ConceptComponent CloneSelectedProject()
        {
            // Like AddNewProject, the clone itself is left to the listener of this notification.
            DoPropertyChanged(CloneProjectPropertyName);
            return SelectedProject;
        }

        /// <summary>
        /// Removes the selected project.
        /// </summary>
        public override void RemoveSelectedProject()
        {
            DoPropertyChanged(RemoveProjectPropertyName);
        }

        /// <summary>
        /// Gets the factory used to build the project.
        /// </summary>
        public override ConceptFactory Factory
        {
            get
            {
                if (_factory == null)
                {
                    // An id from the type's attribute takes precedence; an empty id falls back to
                    // the id derived from the type.
                    string factoryId = ConceptModelUtils.GetAttributeFactoryId(typeof(TProjectType));
                    if (factoryId == string.Empty)
                        factoryId = ConceptFactory.FactoryId(typeof(TProjectType));
                    // The factory is cached only when found. A failed lookup leaves the cache
                    // null, so the next access searches again and throws again.
                    _factory = PluginClassManager.AllFactories.Find(factoryId);
                    if (_factory == null)
                        throw new NotSupportedException(string.Format("Factory '{0}' not found", typeof(TProjectType).Name));
                }
                return _factory;
            }
        }
        private ConceptFactory _factory;

        /// <summary>
        /// Gets the existing Projects list.
        /// </summary>
        public override List<string> ExistingProjectsNames { get; protected set; }

        /// <summary>
        /// Gets the loaded project.
        /// </summary>
        /// <returns></returns>
        public override ConceptComponent GetLoadedProject()
        {
            return LoadedProject;
        }

        #endregion

        #region Bindable Properties

        #region LoadedProjectHeaderText

        /// <summary>
        /// Gets or sets header of the loaded project
        /// </summary>
        public IntlText LoadedProjectHeaderText
        {
            // Each read builds a new value from the stored text's ToString. The stored text must
            // stay non-null: the constructor always supplies a default, and a null stored value
            // would throw here.
            get { return (IntlText)(_loadedProjectHeaderString).ToString(); }
            set
            {
                if (_loadedProjectHeaderString != value)
                {
                    _loadedProjectHeaderString = value;
                    DoPropertyChanged(LoadedProjectHeaderTextPropertyName);
                }
            }
        }
        private IntlText _loadedProjectHeaderString;
        /// <summary>
        /// Gets the name of the LoadedProjectHeaderText property
        /// </summary>
        public const string LoadedProjectHeaderTextPropertyName = "LoadedProjectHeaderText";

        #endregion LoadedProjectHeaderText

        #region _projectsHeaderText

        /// <summary>
        /// Gets or sets header for the list of projects
        /// </summary>
        public IntlText ProjectsHeaderText
        {
            // Same rule as LoadedProjectHeaderText: a new value on each read, and the stored text
            // must not be null.
            get { return (IntlText)(_projectsHeaderText).ToString(); }
            set
            {
                if (_projectsHeaderText != value)
                {
                    _projectsHeaderText = value;
                    DoPropertyChanged(ProjectsHeaderTextPropertyName);
                }
            }
        }
        private IntlText _projectsHeaderText;
        /// <summary>
        /// Gets the name of the ProjectsHeaderText property
        /// </summary>
        public const string ProjectsHeaderTextPropertyName = "ProjectsHeaderText";

        #endregion _projectsHeaderText

        #region EmptyListInformation

        /// <summary>
        /// Gets or sets text displayed when there is no project
        /// </summary>
        public IntlText EmptyListInformation
        {
            // Same rule as LoadedProjectHeaderText: a new value on each read, and the stored text
            // must not be null.
            get { return (IntlText)(_emptyListInformation).ToString(); }
            set
            {
                if (_emptyListInformation != value)
                {
                    _emptyListInformation = value;
                    DoPropertyChanged(EmptyListInformationPropertyName);
                }
            }
        }
        private IntlText _emptyListInformation;
        /// <summary>
        /// Gets the name of the EmptyListInformation property
        /// </summary>
        public const string EmptyListInformationPropertyName = "EmptyListInformation";

        #endregion EmptyListInformation

        #region SelectedProject

        /// <summary>
        /// Gets or sets selected project
        /// </summary>
        public TProjectType SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                if (_selectedProject != value)
                {
                    _selectedProject = value;
                    DoPropertyChanged(SelectedProjectPropertyName);
                    // SelectedCompletePath is derived from the selection, so its change is
                    // announced as well.
                    DoPropertyChanged(SelectedCompletePathPropertyName);
                }
            }
        }
        private TProjectType _selectedProject;

        #endregion

        /// <summary>
        /// Gets or sets project currently in edition
        /// </summary>
        internal TProjectType ProjectInEdition
        {
            get { return _projectInEdition; }
            set
            {
                if (_projectInEdition != value)
                {
                    _projectInEdition = value;
                    DoPropertyChanged(ProjectInEditionPropertyName);
                }
            }
        }
        private TProjectType _projectInEdition;

        /// <summary>
        /// Selects the specified project.
        /// </summary>
        /// <param name="projectName"></param>
        /// <returns></returns>
        public bool SelectProject(string projectName)
        {
            // This class only stores the name and raises a change. SelectedProject is switched, if
            // at all, by a listener of that notification.
            SelectedProjectName = projectName;
            // True only when the selection now carries exactly the requested name; an unknown name
            // leaves it false.
            return SelectedProject != null && SelectedProject.Name == projectName;
        }

        #region SelectedProjectName

        /// <summary>
        /// Gets or sets SelectedProject Name
        /// </summary>
        public override string SelectedProjectName
        {
            get { return _selectedProjectName; }
            set
            {
                if (_selectedProjectName != value)
                {
                    _selectedProjectName = value;
                    DoPropertyChanged(SelectedProjectNamePropertyName);
                }
            }
        }
        private string _selectedProjectName;

        #endregion SelectedProjectName

        /// <summary>
        /// Reloads the selected project.
        /// </summary>
        public void ReloadSelectedProject()
        {
            DoPropertyChanged(ReloadSelectedItemPropertyName);
        }

        #region LoadedProject

        /// <summary>
        /// Gets loaded project
        /// </summary>
        public TProjectType LoadedProject
        {
            get { return _loadedProject; }
            private set
            {
                // BeforeLoad is asked even when the value is unchanged, and a veto leaves the
                // current project in place.
                if (DoBeforeLoad(value) && _loadedProject != value)
                {
                    bool unload = true;
                    if (_loadedProject != null)
                    {
                        string lastFilename = LastFilename;
                        unload = Unload();
                        if (unload && value != null)
                            LastFilename = lastFilename;
                    }
                    if (unload)
                    {
                        _loadedProject = value;
                        // Setting null unloads without raising AfterLoad, but the change
                        // notifications still fire.
                        if (_loadedProject != null)
                        {
                            DoAfterLoad(value);
                        }
                        DoPropertyChanged(LoadedProjectPropertyName);
                        DoPropertyChanged(LoadedProjectCompletePathPropertyName);
                    }
                }
            }
        }
        private TProjectType _loadedProject;

        #endregion LoadedProject

        #region SelectedCompletePath

        /// <summary>
        /// Gets selected component complete path
        /// </summary>
        public string SelectedCompletePath
        {
            get
            {
                if (SelectedProject != null)
                {
                    // For example, Folder C:\P, project Line1 and extension hmi give
                    // C:\P\Line1.hmi. Folder is re-read from user options on each call.
                    return Folder + "\\" + SelectedProject.Name + "." + FileExtension;
                }
                return null;
            }
        }
        /// <summary>
        /// Gets the name of the SelectedCompletePath property
        /// </summary>
        public const string SelectedCompletePathPropertyName = "SelectedCompletePath";

        #endregion SelectedCompletePath

        #region LoadedProjectCompletePath

        /// <summary>
        /// Gets loaded project complete path
        /// </summary>
        public string LoadedProjectCompletePath
        {
            get
            {
                if (LoadedProject != null)
                {
                    // Built like SelectedCompletePath, from the current Folder rather than from
                    // the path the project was actually read from.
                    return Folder + "\\" + LoadedProject.Name + "." + FileExtension;
                }
                return null;
            }
        }
        /// <summary>
        /// Gets the name of the LoadedProjectCompletePath property
        /// </summary>
        public const string LoadedProjectCompletePathPropertyName = "LoadedProjectCompletePath";

        #endregion LoadedProjectCompletePath

        /// <summary>
        /// Updates projects list.
        /// </summary>
        public void UpdateProjectList()
        {
            DoPropertyChanged(ProjectListPropertyName);
        }

        #region HasBeenModified

        /// <summary>
        /// Gets or sets the has been modified !!!! Master Feature - HMI01
        /// </summary>
        [Obsolete("Please avoid using this property as it will be removed in next main version of ConceptHmi")]
        public bool HasBeenModified { get; set; }

        #endregion

        #endregion Bindable Properties

        #region Project Properties

        /// <summary>
        /// Gets or sets the is add button visible
        /// </summary>
        /// <value>
        /// The is add button visible
        /// </value>
        public bool IsAddButtonVisible
        {
            get { return _isAddButtonVisibible; }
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
        /// Name of add visible property
        /// </summary>
        public const string IsAddButtonVisiblePropertyName = "IsAddButtonVisible";

        /// <summary>
        /// Gets or sets the is remove button visibible.
        /// </summary>
        /// <value>
        /// The is remove button visibible.
        /// </value>
        public bool IsRemoveButtonVisible
        {
            get { return _isRemoveButtonVisibible; }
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
        /// Name of remove visible property
        /// </summary>
        public const string IsRemoveButtonVisiblePropertyName = "IsRemoveButtonVisible";

        /// <summary>
        /// Gets or sets the is edit button visibible.
        /// </summary>
        /// <value>
        /// The is edit button visibible.
        /// </value>
        public bool IsEditButtonVisible
        {
            get { return _isEditButtonVisibible; }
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
        /// Name of edit visible property
        /// </summary>
        public const string IsEditButtonVisiblePropertyName = "IsEditButtonVisible";

        /// <summary>
        /// Gets or sets the is clone button visible.
        /// </summary>
        /// <value>
        /// The is clone button visible.
        /// </value>
        public bool IsCloneButtonVisible
        {
            get { return _isCloneButtonVisibible; }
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
        /// Name of clone visible property
        /// </summary>
        public const string IsCloneButtonVisiblePropertyName = "IsCloneButtonVisible";

        private bool _isAddButtonVisibible = true;
        private bool _isRemoveButtonVisibible = true;
        private bool _isEditButtonVisibible = true;
        private bool _isCloneButtonVisibible = true;

        /// <summary>
        /// Gets or sets the is unload button visible.
        /// </summary>
        /// <value>
        /// The is unload button visible.
        /// </value>
        public bool IsUnloadButtonVisible
        {
            get { return _isUnloadButtonVisibible; }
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
        /// Name of unload visible property
        /// </summary>
        public const string IsUnloadButtonVisiblePropertyName = "IsUnloadButtonVisible";

        private bool _isUnloadButtonVisibible = true;

        /// <summary>
        /// Gets or sets the is load button visible.
        /// </summary>
        /// <value>
        /// The is load button visible.
        /// </value>
        public bool IsLoadButtonVisible
        {
            get { return _isLoadButtonVisibible; }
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
        /// Name of load visible property
        /// </summary>
        public const string IsLoadButtonVisiblePropertyName = "IsLoadButtonVisible";

        private bool _isLoadButtonVisibible = true;

        /// <summary>
        /// BasePuoNode string for the ProjectManager
        /// </summary>
        private const string BasePuoNode = "Concept.Components.Wpf.ProjectManager";

        #endregion Project Properties

        #region Puo file operations

        /// <summary>
        /// Unloads the last loaded puo file of the manager.
        /// </summary>
        public override bool Unload()
        {
            bool result = true;
            // With nothing loaded there is nothing to veto, and the result is true.
            if (_loadedProject != null)
            {
                // A false answer from the before-unload step leaves the project loaded and is
                // returned to the caller.
                result = DoBeforeUnLoad(_loadedProject);
                if (result)
                {
                    // The project that is also SelectedProject is not disposed, since the
                    // selection still refers to it.
                    if (_loadedProject != _selectedProject)
                        _loadedProject.Dispose(true);
                    _loadedProject = default(TProjectType);
                    // Clearing the last filename is also written to user options, so LoadLast has
                    // nothing to reopen afterwards.
                    LastFilename = string.Empty;
                    DoAfterUnLoad();
                    DoPropertyChanged(LoadedProjectPropertyName);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates a new Puo File
        /// </summary>
        /// <param name="updateLastFilename"></param>
        /// <returns>True if the puo file has been created successfully</returns>
        [Obsolete("Please avoid using this method as it will be removed in next main version of ConceptHmi")]
        public bool New(bool updateLastFilename = true)
        {
            bool result = true;
            MessageCollection collector = new MessageCollection();
            // Yes saves first, which can fail if the Save As dialog is cancelled. No discards the
            // changes. Cancel aborts.
            if (HasBeenModified)
            {
                //Modifications not saved error
                MessageBoxResult r = ConceptMessage.ShowWarning(Intl.Format("Concept.Components.Wpf.ProjectManager.SaveModifications", "Do you want to save the modifications of the following files ? {0}", collector.Text), MessageBoxButton.YesNoCancel);
                if (r == MessageBoxResult.Yes)
                {
                    result &= Save();
                }
                result &= r != MessageBoxResult.Cancel;
            }
            if (result)
            {
                // New only clears the last filename so that the next Save asks for a name; it
                // neither unloads nor creates a project.
                if (updateLastFilename)
                    LastFilename = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Opens a Puo File
        /// </summary>
        /// <returns>True if you successfully chose a puo file to open</returns>
        [Obsolete("Please avoid using this method as it will be removed in next main version of ConceptHmi")]
        public bool Open()
        {
            //Dialog box for opening file
            OpenFileDialog openFileDialog = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
            // The filter shows only files with this manager's extension, labelled with its name.
            openFileDialog.Filter = string.Format("{0} (*.{1})|*.{1}", Name, FileExtension);
            openFileDialog.InitialDirectory = Folder;
            bool result = openFileDialog.ShowDialog().Value;
            if (result)
            {
                // The chosen file goes through Open(string), so the extension check and the folder
                // check in LoadLast both apply.
                Open(openFileDialog.FileName);
            }
            return result;
        }

        /// <summary>
        /// Opens the specified puo file.
        /// </summary>
        /// <param name="filename"></param>
        /// <exception cref="T:System.NotSupportedException"></exception>
        public void Open(string filename)
        {
            string ext = System.IO.Path.GetExtension(filename);
            // The comparison is exact and case-sensitive: with extension "hmi", Line1.HMI is
            // rejected.
            if (ext == string.Format(".{0}", FileExtension))
            {
                LastFilename = filename;
                // LoadLast loads directly only when the file sits in Folder. A file anywhere else
                // leads to the offer to copy it there.
                LoadLast();
            }
            else
                throw new NotSupportedException(string.Format("Cannot open '.{0}' files", ext));
        }

        /// <summary>
        ///Saves LoadedProject in LastFilename
        /// </summary>
        /// <returns></returns>
        /// <example>
        /// <code>
        /// if(string.IsNullOrEmpty(PlantMenuManager.LastFilename))
        ///     IsSaved = PlantMenuManager.SaveAs();
        /// else
        ///     IsSaved = PlantMenuManager.Save();
        /// if(IsSaved)
        ///     HasModification = false;
        /// </code></example>
        [Obsolete("Please avoid using this method as it will be removed in next main version of ConceptHmi")]
        public bool Save()
        {
            // Without a last filename, saving falls back to the Save As dialog.
            if (LastFilename == string.Empty)
                return SaveAs();
            SaveToFile(LastFilename);
            return true;
        }

        /// <summary>
        /// Saves LoadedProject in a new file.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Please avoid using this method as it will be removed in next main version of ConceptHmi")]
        public bool SaveAs()
        {
            SaveFileDialog saveFileDialog = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
            saveFileDialog.Filter = string.Format("{0} (*.{1})|*.{1}", Name, FileExtension);
            saveFileDialog.DefaultExt = FileExtension;
            saveFileDialog.InitialDirectory = Folder;
            // The dialog starts in Folder, unless the directory of the last file still exists.
            if (LastFilename != string.Empty)
            {
                string dir = System.IO.Path.GetDirectoryName(LastFilename);
                if (System.IO.Directory.Exists(dir))
                    saveFileDialog.InitialDirectory = dir;
            }
            // The suggested file name is the manager's Name, not the loaded project's name.
            saveFileDialog.FileName = this.Name;
            if (saveFileDialog.ShowDialog() == true)
            {
                // SaveToFile also records the chosen path as the last filename.
                SaveToFile(saveFileDialog.FileName);
                return true;
            }
            return false;
        }

        string PuoNode
        {
            // Managers with the same Name share this prefix and therefore share their stored
            // folder and last file. For a manager named "Hmi" it is
            // Concept.Components.Wpf.ProjectManager.Hmi.
            get { return string.Format("{0}.{1}", BasePuoNode, Name); }
        }

        /// <summary>
        /// Gets the folder entry.
        /// </summary>
        public string FolderEntry
        {
            get { return string.Format("{0}.{1}", PuoNode, FolderPropertyName); }
        }

        string _folder;

        /// <summary>
        /// Gets or sets the folder.
        /// </summary>
        public override string Folder
        {
            // The folder is read from user options on every get. RootFolder is only the default
            // used when no entry is stored.
            get { return _folder = UserPreference.UserOptions.ReadString(FolderEntry, string.Format("{0}", RootFolder)); }
            set
            {
                if (_folder != value)
                {
                    // The new folder is persisted immediately, before any listener reacts to the
                    // change.
                    UserPreference.UserOptions.WriteString(FolderEntry, value);
                    DoPropertyChanged(FolderPropertyName);
                }
            }
        }

        /// <summary>
        /// Gets the last filename entry.
        /// </summary>
        public string LastFilenameEntry
        {
            // For a manager named "Hmi" this is
            // Concept.Components.Wpf.ProjectManager.Hmi.LastFilename.
            get { return string.Format("{0}.{1}", PuoNode, "LastFilename"); }
        }

        string _lastFilename;

        /// <summary>
        /// Gets or sets the last filename.
        /// </summary>
        public override string LastFilename
        {
            get
            {
                // Null means the option has not been read yet; an empty string means there is no
                // last file. The option is read once and cached.
                if (_lastFilename == null)
                    _lastFilename = UserPreference.UserOptions.ReadString(LastFilenameEntry, string.Empty);
                return _lastFilename;
            }
            set
            {
                if (_lastFilename != value)
                {
                    _lastFilename = value;
                    // Every change is written through to user options at once.
                    UserPreference.UserOptions.WriteString(LastFilenameEntry, _lastFilename);
                }
            }
        }

        /// <summary>
        /// Loads the last file.
        /// </summary>
        /// <param name="loadProjectWithError"></param>
        public void LoadLast(bool loadProjectWithError = true)
        {
            if (LastFilename != string.Empty)
            {
                //File exists in the right directory
                if (System.IO.Path.GetDirectoryName(LastFilename) == Folder)
                {
                    MessageCollection collection = new MessageCollection();
                    // With loadProjectWithError false, a file that produces messages is not
                    // loaded, no error is shown, and the last filename is kept.
                    LoadFromFile(LastFilename, RetrievedFactories, collection, loadProjectWithError);
                    UpdateProjectList();
                    // Errors are reported only when a project did load. The last filename is then
                    // cleared so the same file is not reopened automatically.
                    if (collection.Count > 0 && LoadedProject != null)
                    {
                        ConceptMessage.ShowError(collection.Text, Intl.Text("Concept.Components.Wpf.ProjectManager.ErrorLoading", "Error loading project"));
                        LastFilename = string.Empty;
                    }
                }
                //File DO NOT exists in the right directory
                else
                {
                    //ask user if he wants to copy the file to the good directory
                    if (ConceptMessage.Show(Intl.Format("Concept.Components.Wpf.ProjectManager.CopyFile", "File {0} not found in directory {1}. Do you want to copy it to the new directory ?", System.IO.Path.GetFileName(LastFilename), Folder),
                                    Intl.Text("Concept.Components.Wpf.ProjectManager.LastFileNotFound", "Last file not found"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        //file exists
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(LastFilename);
                        if (System.IO.File.Exists(fileInfo.FullName))
                        {
                            ConceptUtilsUtils.CreateDirectory(Folder, false);
                            // An existing file of the same name in Folder is overwritten. The last
                            // filename then points at the copy, not the original.
                            fileInfo.CopyTo(Folder + "\\" + fileInfo.Name, true);
                            LastFilename = Folder + "\\" + fileInfo.Name;
                            MessageCollection collection = new MessageCollection();
                            // The copy is always loaded even if it produces messages; any message
                            // clears the last filename.
                            LoadFromFile(LastFilename, RetrievedFactories, collection, true);
                            if (collection.Count > 0)
                            {
                                ConceptMessage.ShowError(collection.Text, Intl.Text("Concept.Components.Wpf.ProjectManager.ErrorLoading", "Error loading project"));
                                LastFilename = string.Empty;
                            }
                        }
                        //file doesn't exists
                        else
                        {
                            ConceptMessage.Show(Intl.Format("Concept.Components.Wpf.ProjectManager.UnableToFind", "Unable to find {0}, check if the path is valid.", LastFilename, Folder),
                                Intl.Text("Concept.Components.Wpf.ProjectManager.UnableToFindLastFile", "Last file not found"), MessageBoxButton.OK, MessageBoxImage.Warning);
                            LastFilename = string.Empty;
                        }
                    }
                    else
                    {
                        // Declining the copy forgets the last file, so the question is not asked
                        // again.
                        LastFilename = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the loaded project to the specified file path.
        /// </summary>
        /// <param name="fileName"></param>
        /// <example>
        /// <code>
        /// PlantMenuManager.SaveToFile("PlantMenu.dal");
        /// </code>
        /// </example>
        public void SaveToFile(string fileName)
        {
            ConceptElement.SaveObjectToFile(LoadedProject, fileName);
            // The path is recorded only after the write call returns; if it throws, the previous
            // last filename stays.
            LastFilename = fileName;
        }

        /// <summary>
        /// Loads the loaded project from the attended puo file and stores messages of error or information in the specified collector.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="factories"></param>
        /// <param name="messageCollector"></param>
        /// <param name="loadProjectWithError"></param>
        /// <example>
        /// <code>
        /// MessageCollection loadingMessages = new MessageCollection();
        /// PlantMenuManager.LoadFromFile("PlantMenu.dal", ConceptBaseApp.FullFactories, loadingMessages);
        /// </code></example>
        /// <remarks>
        /// This method does not update the last filename of the load and the project is not added to the existing puo file list.
        /// </remarks>
        public void LoadFromFile(string fileName, ConceptFactories factories, MessageCollection messageCollector, bool loadProjectWithError = true)
        {
            // True loads whatever could be read, even with messages. False loads only when reading
            // produced no message at all.
            if (loadProjectWithError)
            {
                TProjectType prj = (TProjectType)ConceptElement.CreateObjectFromFile(fileName, factories, messageCollector);
                if (prj != null)
                {
                    InitRepositoriesOnNewComponent(prj);
                    LoadedProject = prj;
                    if (LoadedProject == prj)
                    {
                        // The project takes its name from the file: C:\P\Line1.hmi gives Line1,
                        // replacing any name stored inside the file.
                        LoadedProject.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                    }
                }
                else
                {
                    // A null result from reading means nothing could be loaded. The user is
                    // informed and the last filename is forgotten.
                    ConceptMessage.ShowInformation(Intl.Format("Concept.Components.Wpf.ProjectManager.FileNotFound", "The file {0} has not been found it will not be loaded.", fileName));
                    LastFilename = string.Empty;
                }
            }
            else
            {
                TProjectType prj = (TProjectType)ConceptElement.CreateObjectFromFile(fileName, factories, messageCollector);
                if (messageCollector.Count == 0)
                {
                    if (prj != null)
                    {
                        InitRepositoriesOnNewComponent(prj);
                        LoadedProject = prj;
                        if (LoadedProject == prj)
                        {
                            LoadedProject.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
                        }
                    }
                    else
                    {
                        ConceptMessage.ShowInformation(Intl.Format("Concept.Components.Wpf.ProjectManager.FileNotFound", "The file {0} has not been found it will not be loaded.", fileName));
                        LastFilename = string.Empty;
                    }
                }
            }
        }

        #endregion Puo file operations

        #region WPF Command

        #region CommandSelectFolder

        /// <summary>
        /// gets command to select a folder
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
                        // The command parameter must be the clicked Button, which is used to find
                        // the hosting NotifiableContentControl. Any other parameter, or no such
                        // ancestor, does nothing.
                        if (e.Value is System.Windows.Controls.Button)
                        {
                            NotifiableContentControl ncc = null;
                            ncc = VisualTreeHelpers.FindFirstAncestor<NotifiableContentControl>(e.Value as System.Windows.Controls.Button);
                            if (ncc != null)
                            {
                                _lastFolderSelectContent = ncc;
                                // Both callbacks unsubscribe both handlers, so each opening of the
                                // selector adds exactly one pair.
                                ncc.OkCallBack += SelectFolder_OkCallBack;
                                ncc.CancelCallBack += SelectFolder_CancelCallBack;
                                // The folder before selection is kept so Cancel can restore it and
                                // Ok can compare against it.
                                _lastFolder = Folder;
                                ncc.Show(new ProjectManagerFolderSelector(), true, true);
                            }
                        }
                    };
                    _commandSelectFolder.CanExecuteChecking += (sender, e) =>
                    {
                        // Moving the folder is disabled while a project is loaded or in edition,
                        // so a loaded project's path cannot change under it.
                        e.Cancel = LoadedProject != null || IsInEdition;
                    };
                }
                return _commandSelectFolder;
            }
        }
        private WpfCommand _commandSelectFolder;

        private string _lastFolder;
        private NotifiableContentControl _lastFolderSelectContent;

        #endregion CommandSelectFolder

        #endregion WPF Command

        #region Additional Methods

        /// <summary>
        /// Loads the selected item.
        /// </summary>
        public void LoadSelectedItem()
        {
            DoPropertyChanged(LoadSelectedItemPropertyName);
        }

        #endregion

        private void SelectedLanguageChanged_Event(object sender, EventArgs e)
        {
            DoPropertyChanged(LoadedProjectHeaderTextPropertyName);
            DoPropertyChanged(ProjectsHeaderTextPropertyName);
            DoPropertyChanged(EmptyListInformationPropertyName);
        }

        private void CheckFolderExistOrCreate(string folderPath)
        {
            if (!System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.CreateDirectory(folderPath);
            }
        }

        private void SelectFolder_CancelCallBack(object sender, EventArgs e)
        {
            _lastFolderSelectContent.OkCallBack -= SelectFolder_OkCallBack;
            _lastFolderSelectContent.CancelCallBack -= SelectFolder_CancelCallBack;
            // Restores the folder as it was when the selector opened.
            Folder = _lastFolder;
        }

        private void SelectFolder_OkCallBack(object sender, EventArgs e)
        {
            _lastFolderSelectContent.OkCallBack -= SelectFolder_OkCallBack;
            _lastFolderSelectContent.CancelCallBack -= SelectFolder_CancelCallBack;
            // The chosen folder also becomes the root folder.
            RootFolder = Folder;
            // Copying is offered only when the folder actually changed and a last file is known.
            if (Folder != _lastFolder && LastFilename != string.Empty)
            {
                if (ConceptMessage.Show(Intl.Format("Concept.Components.Wpf.ProjectManager.CopyDirectory", "File {0} not found in directory {1} do you want to copy the files from directory {2} to the new directory ?", LastFilename, Folder, System.IO.Path.GetDirectoryName(LastFilename)), Intl.Text("Concept.Components.Wpf.ProjectManager.CopyDirectoryTitle", "Copy old files"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(_lastFolder);
                    // Only files with this manager's extension, directly in the previous folder,
                    // are copied; subfolders are not searched.
                    foreach (System.IO.FileInfo fi in di.GetFiles("*." + FileExtension))
                    {
                        // An existing file in the new folder is overwritten only after its own
                        // confirmation; answering No keeps it.
                        if (System.IO.File.Exists(Folder + "\\" + fi.Name))
                        {
                            if (ConceptMessage.Show(Intl.Format("Concept.Components.Wpf.ProjectManager.Overwriting", "Are you sure you want to overwrite existing file \"{0}\"", fi.Name),
                                Intl.Text("Concept.Components.Wpf.ProjectManager.DuplicateFile", "File already exists"),
                                MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                fi.CopyTo(Folder + "\\" + fi.Name, true);
                            }
                        }
                        else
                        {
                            fi.CopyTo(Folder + "\\" + fi.Name, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Obsolete name of the static ProjectManager.
    /// </summary>
    /// <typeparam name="TProjectType"></typeparam>
    [Obsolete("ProjectManager<> is obsolete, please use StaticProjectManager<> instead.")]
    public class ProjectManager<TProjectType> : StaticProjectManager<TProjectType> where TProjectType : ConceptComponent, new()
    {
        /// <summary>
        /// Creates a new ProjectManager
        /// </summary>
        public ProjectManager(string name, string extension, IntlText loadedProjectHeader = null, IntlText projectsHeader = null,
                                                  IntlText emptyListInfos = null, string rootFolder = "")
            : base(name, extension, loadedProjectHeader, projectsHeader, emptyListInfos, rootFolder)
        {
        }
    }
}
