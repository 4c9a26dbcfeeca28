using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using Concept.Utils;
using static Concept.Utils.UserPreference;
using Concept.Utils.Wpf;
using Microsoft.Win32;

namespace Concept.Components.Wpf
{
  #region Delegates

  /// <summary>
  ///   Evenement before load before add before remove
  /// </summary>
  /// <param name="sender">envoyeur</param>
  /// <param name="e">argument de retour</param>
  /// <returns></returns>
  public delegate bool BooleanHandler(object sender, EventArgs e);

  #endregion

  /// <summary>
  /// Manages a list of configurations
  /// </summary>
  /// <typeparam name="TProjectType">The type of the project configurations</typeparam>
  /// <remarks>
  /// A lot of events can be catch in the project manager together with a control in order to deal with the new, 
  /// load, add, remove, clone... operations
  /// The events sequence is below (comment those that you want to forbid) :
  /// <CodeHierarchy>
  /// <Node entry="this">
  /// <Node entry="this.IsInEdition">
  /// <Node entry="this.LoadSelectedItem()">
  /// <Node entry="this.DoBeforeEdit()">
  /// <Node entry="PropertyChanged(IsInEdition)" />
  /// </Node>
  /// <Node entry="events in the concrete project manager before edition" />
  /// <Node entry="this.Load()">
  /// <Node entry="this.DoBeforeLoad()" />
  /// <Node entry="events in the concrete project manager before load" />
  /// <Node entry="this.Unload()">
  /// <Node entry="this.DoBeforeUnLoad()" />
  /// <Node entry="events in the concrete project manager before unload" />
  /// <Node entry="this.DoAfterUnLoad()" />
  /// <Node entry="events in the concrete project manager after unload" />
  /// </Node>
  /// <Node entry="this.DoAfterLoad()" />
  /// <Node entry="events in the concrete project manager after load" />
  /// <Node entry="PropertyChanged(LoadedItem)" />
  /// </Node>
  /// <Node entry="events in the concrete project manager load selected item end" />
  /// <Node entry="PropertyChanged(IsInEdition)" />
  /// <Node entry="this.DoAfterEdit()">
  /// <Node entry="events in the concrete project manager after edition (created or canceled)">
  /// <Node entry="this.AddNewProject()">
  /// <Node entry="this.DoBeforeAdd()">
  /// <Node entry="events in the concrete project manager before add" />
  /// </Node>
  /// <Node entry="PropertyChanged(SelectedProject)" />
  /// <Node entry="this.DoAfterAdd()">
  /// <Node entry="events in the concrete project manager after add" />
  /// </Node>
  /// <Node entry="PropertyChanged(AddNewProject)">
  /// <Node entry="events in the concrete project manager add new project end" />
  /// </Node>
  /// </Node>
  /// <Node entry="this.CloneSelectedProject()">
  /// <Node entry="this.DoBeforeClone()">
  /// <Node entry="events in the concrete project manager before clone" />
  /// </Node>
  /// <Node entry="PropertyChanged(SelectedProject)" />
  /// <Node entry="this.DoAfterClone()">
  /// <Node entry="events in the concrete project manager after clone" />
  /// </Node>
  /// <Node entry="PropertyChanged(CloneProject)">
  /// <Node entry="events in the concrete project manager clone project end" />
  /// </Node>
  /// </Node>
  /// <Node entry="this.RemoveSelectedProject()">
  /// <Node entry="this.DoBeforeRemove()">
  /// <Node entry="events in the concrete project manager before remove" />
  /// </Node>
  /// <Node entry="PropertyChanged(SelectedProject)" />
  /// <Node entry="this.DoAfterRemove()">
  /// <Node entry="events in the concrete project manager after remove" />
  /// </Node>
  /// <Node entry="PropertyChanged(SelectedProject)" />
  /// <Node entry="events in the concrete project manager remove project end (temporary)" />
  /// </Node>
  /// <Node entry="events in the concrete project manager not canceled" />
  /// <Node entry="events in the concrete project manager NOT canceled" />
  /// </Node>
  /// <Node entry="this.DoAfterEditCanceled" />
  /// <Node entry="events in the concrete project manager after edition canceled" />
  /// <Node entry="PropertyChanged(UnLoadCurrentProject)" />
  /// </Node>
  /// <Node entry="events in the concrete project manager unload project end">
  /// </Node>
  /// </CodeHierarchy>
  /// </remarks>
  public class StaticProjectManager<TProjectType> : ProjectManagerBase
    where TProjectType : ConceptComponent, new()
  {
    #region Constants

    public const string AdditionalCommandsPropertyName = "AdditionalCommands";
    public const string RootFolderPropertyName = "RootFolder";
    public const string LoadedProjectHeaderTextPropertyName = "LoadedProjectHeaderText";
    public const string ProjectsHeaderTextPropertyName = "ProjectsHeaderText";
    public const string EmptyListInformationPropertyName = "EmptyListInformation";
    public const string LoadedProjectPropertyName = "LoadedProject";
    public const string IsAddButtonVisiblePropertyName = "IsAddButtonVisible";
    public const string IsRemoveButtonVisiblePropertyName = "IsRemoveButtonVisible";
    public const string IsEditButtonVisiblePropertyName = "IsEditButtonVisible";
    public const string IsCloneButtonVisiblePropertyName = "IsCloneButtonVisible";
    public const string IsUnloadButtonVisiblePropertyName = "IsUnloadButtonVisible";
    public const string IsLoadButtonVisiblePropertyName = "IsLoadButtonVisible";
    private const string BasePuoNode = "Concept.Components.Wpf.ProjectManager";
    #endregion

    #region Constructor

    /// <summary>
    /// The three IntlText parameters fall back to built-in texts when null; the empty list text is
    /// formatted with the manager name, so a name "Recipe" shows "Please create a new Recipe".
    /// </summary>
    public StaticProjectManager(string name, string extension, IntlText LoadedProjectHeader = null,
                                IntlText projectsHeader = null, IntlText emptyListInfos = null, string rootFolder = "")
    {
      // The handler re-raises the three header notifications so bound text is re-read in the new
      // language; the subscription is on a shared dictionary event and is never removed here, so
      // it keeps this manager reachable.
      Intl.Dictionnary.SelectedLanguageChanged.Event += SelectedLanguageChanged_Event;
      Name = name;
      FileExtension = extension;
      ExistingProjectsNames = new List<string>();
      Factories = PluginClassManager.AllFactories;
      // Runs before RootFolder is assigned, with updateLastFilename false, so the stored last
      // filename is kept and no save prompt appears because HasBeenModified is still false.
      New(false);
      // Chosen after New so the keep-open choice is set only once the initial state exists.
      KeepOpenChoice = KeepingOpenChoices.Dispose;
      if (LoadedProjectHeader == null)
        LoadedProjectHeader = new IntlText("Concept.Component.WPF.ConceptBaseApp.LoadedProjectHeader", "LoadedProject Project");
      LoadedProjectHeaderText = LoadedProjectHeader;
      if (projectsHeader == null)
        projectsHeader = new IntlText("Concept.Component.WPF.ConceptBaseApp.Projects", "Projects");
      ProjectsHeaderText = projectsHeader;
      if (emptyListInfos == null)
        emptyListInfos = new IntlText("Concept.Component.WPF.ConceptBaseApp.PleaseCreateAProject", "Please create a new {0}", new object[] { name });
      EmptyListInformation = emptyListInfos;
      // Only the exact empty string selects the default; a null rootFolder is kept as null and
      // then becomes the default passed to the preference read.
      if (rootFolder == "")
        RootFolder = AppDomain.CurrentDomain.BaseDirectory + Name;
      else
        RootFolder = rootFolder;
      // The value from user preferences wins over both the constructor argument and the default
      // under the application base directory; those only serve as the fallback when no folder
      // entry was saved yet.
      RootFolder = UserOptions.ReadString(FolderEntry, string.Format("{0}", RootFolder));
    }

    #endregion

    #region Events

    /// <summary>
    /// Triggered before the load action to stop it on request
    /// </summary>
    public event BooleanHandler BeforeLoad;
    /// <summary>
    /// Triggered after the load action
    /// </summary>
    public event EventHandler AfterLoad;
    /// <summary>
    /// Triggered before the unload
    /// </summary>
    public event EventHandler BeforeUnload;
    /// <summary>
    /// Triggered after the unload
    /// </summary>
    public event EventHandler AfterUnload;
    /// <summary>
    /// Triggered after the edition
    /// </summary>
    public event EventHandler AfterEdit;
    /// <summary>
    /// Triggered before the edition
    /// </summary>
    public event EventHandler BeforeEdit;
    /// <summary>
    /// Triggered after the add
    /// </summary>
    public event EventHandler AfterAdd;
    /// <summary>
    /// Triggered befor then add
    /// </summary>
    public event BooleanHandler BeforeAdd;
    /// <summary>
    /// Triggered after the clone
    /// </summary>
    public event EventHandler AfterClone;
    /// <summary>
    /// Triggered before the clone
    /// </summary>
    public event BooleanHandler BeforeClone;
    /// <summary>
    /// Triggered after the remove
    /// </summary>
    public event EventHandler AfterRemove;
    /// <summary>
    /// Triggered before the remove
    /// </summary>
    public event BooleanHandler BeforeRemove;
    /// <summary>
    /// Triggered after the edition has be canceled
    /// </summary>
    public event EventHandler AfterEditCanceled;

    public event EventHandler Initialization;

    internal override void DoBeforeEdit()
    {
      base.DoBeforeEdit();
      if (BeforeEdit != null)
        BeforeEdit(this, EventArgs.Empty);
    }

    internal override void DoAfterEdit(bool isCanceled = false)
    {
      base.DoAfterEdit(isCanceled);
      // Only one of AfterEdit and AfterEditCanceled is raised, chosen by isCanceled.
      if ((AfterEdit != null) && !isCanceled)
        AfterEdit(this, EventArgs.Empty);
      else if ((AfterEditCanceled != null) && isCanceled)
        AfterEditCanceled(this, EventArgs.Empty);
    }

    internal override void DoBeforeLoad()
    {
      if (BeforeLoad != null)
        BeforeLoad(this, EventArgs.Empty);
    }

    internal override void DoAfterLoad()
    {
      if (AfterLoad != null)
        AfterLoad(this, EventArgs.Empty);
    }

    /// <summary>
    /// Routed through the virtual DoBeforeUnload so derived managers can hook both paths.
    /// </summary>
    internal override void DoBeforeUnLoad()
    {
      DoBeforeUnload(EventArgs.Empty);
    }

    internal override void DoAfterUnLoad()
    {
      if (AfterUnload != null)
        AfterUnload(this, EventArgs.Empty);
    }

    internal override bool DoBeforeAdd()
    {
      // With several handlers only the last handler's return value decides; without any handler
      // the add goes ahead.
      if (BeforeAdd != null)
        return BeforeAdd(this, EventArgs.Empty);
      return true;
    }

    internal override void DoAfterAdd()
    {
      if (AfterAdd != null)
        AfterAdd(this, EventArgs.Empty);
    }

    internal override bool DoBeforeClone()
    {
      if (BeforeClone != null)
        return BeforeClone(this, EventArgs.Empty);
      return true;
    }

    internal override void DoAfterClone()
    {
      if (AfterClone != null)
        AfterClone(this, EventArgs.Empty);
    }

    internal override bool DoBeforeRemove()
    {
      if (BeforeRemove != null)
        return BeforeRemove(this, EventArgs.Empty);
      return true;
    }

    internal override void DoAfterRemove()
    {
      if (AfterRemove != null)
        AfterRemove(this, EventArgs.Empty);
    }

    internal override void DoInitialization()
    {
      if (Initialization != null)
        Initialization(this, EventArgs.Empty);
    }
    #endregion

    #region Properties

    private IEnumerable<ApplicationFunctionItem> _additionalCommands;

    public IEnumerable<ApplicationFunctionItem> AdditionalCommands
    {
      get { return _additionalCommands; }
      set
      {
        if (_additionalCommands != value)
        {
          _additionalCommands = value;
          DoPropertyChanged(AdditionalCommandsPropertyName);
        }
      }
    }

    private string _rootFolder;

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

    public override ConceptComponent CreateComponent()
    {
      return new TProjectType();
    }

    public override ConceptComponent CreateComponentFromFile(string fileName, MessageCollection messages)
    {
      // A file holding another component type makes the cast throw InvalidCastException.
      return (TProjectType) ConceptElement.CreateObjectFromFile(fileName, Factories, messages, null);
    }

    public override ConceptComponent GetSelectedProject()
    {
      return SelectedProject;
    }

    public override ConceptComponent AddNewProject()
    {
      DoPropertyChanged(AddNewProjectPropertyName);
      return SelectedProject;
    }

    public override ConceptComponent CloneSelectedProject()
    {
      DoPropertyChanged(CloneProjectPropertyName);
      return SelectedProject;
    }

    public override void RemoveSelectedProject()
    {
      DoPropertyChanged(RemoveProjectPropertyName);
    }

    private ConceptFactory _factory;

    public override ConceptFactory Factory
    {
      get
      {
        if (_factory == null)
        {
          // The factory is looked up once and cached; a missing one throws on every access until
          // it is registered.
          _factory =
            PluginClassManager.AllFactories.Find(ConceptFactory.FactoryId(typeof (TProjectType)));
          if (_factory == null)
            throw new NotSupportedException(string.Format("Factory '{0}' not found", typeof (TProjectType).Name));
        }
        return _factory;
      }
    }

    private List<string> _existingProjectsNames;

    public override List<string> ExistingProjectsNames
    {
      get { return _existingProjectsNames; }
      protected set { _existingProjectsNames = value; }
    }

    public override ConceptComponent GetLoadedProject()
    {
      return LoadedProject;
    }

    public override ConceptComponent CastComponent(ConceptComponent component)
    {
      return (TProjectType) component;
    }

    public override void SetLoadedComponent(ConceptComponent component)
    {
      LoadedProject = (TProjectType) component;
    }

    public override void SetSelectedComponent(ConceptComponent component)
    {
      SelectedProject = (TProjectType) component;
    }

    private IntlText _LoadedProjectHeaderString;

    /// <summary>
    /// Header text for the loaded project window
    /// </summary>
    public IntlText LoadedProjectHeaderText
    {
      // The stored text is converted through its string form on every read, so the current
      // language is applied each time the binding refreshes.
      get { return (IntlText) _LoadedProjectHeaderString.ToString(); }
      set
      {
        if (_LoadedProjectHeaderString != value)
        {
          _LoadedProjectHeaderString = value;
          DoPropertyChanged(LoadedProjectHeaderTextPropertyName);
        }
      }
    }

    private IntlText _projectsHeaderText;

    /// <summary>
    /// Header text for projects selector
    /// </summary>
    public IntlText ProjectsHeaderText
    {
      get { return (IntlText) _projectsHeaderText.ToString(); }
      set
      {
        if (_projectsHeaderText != value)
        {
          _projectsHeaderText = value;
          DoPropertyChanged(ProjectsHeaderTextPropertyName);
        }
      }
    }

    private IntlText _emptyListInformation;

    /// <summary>
    /// Information to display in project selector when there are no projects
    /// </summary>
    public IntlText EmptyListInformation
    {
      get { return (IntlText) _emptyListInformation.ToString(); }
      set
      {
        if (_emptyListInformation != value)
        {
          _emptyListInformation = value;
          DoPropertyChanged(EmptyListInformationPropertyName);
        }
      }
    }

    private TProjectType _selectedProject;

    /// <summary>
    /// Selected item, not necesseraly the selected one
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
        }
      }
    }

    /// <summary>
    /// Select an existing project by name
    /// </summary>
    /// <param name="projectName">The project to select</param>
    /// <returns>True if the project exist in the list</returns>
    public bool SelectProject(string projectName)
    {
      SelectedProjectName = projectName;
      // True only when selecting by name has set SelectedProject synchronously to a project with
      // that exact name; an unknown name returns false.
      return (SelectedProject != null) && (SelectedProject.Name == projectName);
    }

    private string _selectedProjectName;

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

    /// <summary>
    /// Reload the selected project item (running the Selected project change event)
    /// </summary>
    public void ReloadSelectedProject()
    {
      DoPropertyChanged(ReloadSelectedItemPropertyName);
    }


    /// <summary>
    /// Folder where the configurations are stored
    /// It is also stored in the user preferences
    /// </summary>
    private string _folder;

    private TProjectType _loadedProject;

    /// <summary>
    /// The can be only one loaded project, even if there are several projects stored in the directory
    /// This project is the only one avilable for the other elements of the software
    /// </summary>
    public TProjectType LoadedProject
    {
      get { return _loadedProject; }
      private set
      {
        // When the value is changing then we call the beforeload event
        // If evebt return false then we stop here
        if ((BeforeLoad == null) || BeforeLoad(this, new EventArgs<TProjectType>(value)))
        {
          // Checking difference between current and new loadedproject to be sure there is no reference problem
          if (_loadedProject != value)
          {
            // Unloading project before anything else if still not (normaly there should not have any project before loading a new one
            if (_loadedProject != null)
            {
              string lastFilename = LastFilename;
              Unload();
              if (value != null)
                LastFilename = lastFilename;
            }
            _loadedProject = value;
            // AfterLoad is raised only for a non-null value, with the new project carried in the
            // event arguments; clearing to null only notifies LoadedProject.
            if (_loadedProject != null)
            {
              // Triggered after the load
              if (AfterLoad != null)
                AfterLoad(this, new EventArgs<TProjectType>(value));
            }
            // Triggered after the load
            DoPropertyChanged(LoadedProjectPropertyName);
          }
        }
      }
    }

    private TProjectType _lastProject;

    public string SelectedCompletePath
    {
      get
      {
        if (SelectedProject != null)
          return Folder + "\\" + SelectedProject.Name + "." + FileExtension;
        return null;
      }
    }


    public string LoadedProjectCompletePath
    {
      get
      {
        if (LoadedProject != null)
          return Folder + "\\" + LoadedProject.Name + "." + FileExtension;
        return null;
      }
    }

    public void UpdateProjectList()
    {
      DoPropertyChanged(ProjectListPropertyName);
    }

    public bool HasBeenModified { get; set; }

    #endregion

    #region New, Open, Save, LoadLast, Open, SaveAs

    /// <summary>
    /// Unload the LoadedConfiguration
    /// </summary>
    public override void Unload()
    {
      // Calling Unload with no loaded project reaches Dispose on null unless the selected project
      // is also null, so callers check LoadedProject first.
      DoBeforeUnLoad();
      // dispose old loadedproject only if it's not were it comes from
      if (_loadedProject != _selectedProject)
        _loadedProject.Dispose(true);
      _loadedProject = null;
      // Clearing the last filename also writes the empty value to user preferences, so the next
      // start will not reload this project.
      LastFilename = string.Empty;
      DoAfterUnLoad();
      // Triggered after the load
      DoPropertyChanged(LoadedProjectPropertyName);
    }

    protected virtual void DoBeforeUnload(EventArgs e)
    {
      if (BeforeUnload != null)
        BeforeUnload(this, e);
    }

    protected virtual void DoAfterUnload(EventArgs e)
    {
      if (AfterUnload != null)
        AfterUnload(this, e);
    }

    /// <summary>
    /// Unload the basket content
    /// </summary>
    /// <returns>True if the new is confirm</returns>
    public bool New(bool updateLastFilename = true)
    {
      bool result = true;
      var messages = new MessageCollection();
      // The save prompt appears only when HasBeenModified is set; answering Yes saves and fails
      // the result if the save dialog is cancelled, Cancel always fails it, No keeps it true.
      if (HasBeenModified)
      {
        // The message collection is newly created and empty, so the file list in the prompt is
        // always blank.
        MessageBoxResult answer = ConceptMessage.ShowWarning(Intl.Format("Concept.Components.Wpf.ProjectManager.SaveModifications", "Do you want to save the modifications of the following files ? {0}", messages.Text), MessageBoxButton.YesNoCancel);
        if (answer == MessageBoxResult.Yes)
          result &= Save();
        result &= (MessageBoxResult.Cancel != answer);
      }
      if (result)
      {
        // When the result is false the last filename is kept, so the current project stays
        // associated with its file.
        if (updateLastFilename)
          LastFilename = string.Empty;
      }
      return result;
    }

    /// <summary>
    /// Open an existing file
    /// </summary>
    /// <returns>True is the file exists and the ok button is clicked</returns>
    public bool Open()
    {
      OpenFileDialog dlg = ConceptUtilsWpfUtils.GetNewOpenFileDialog();
      dlg.Filter = Name + " (*." + FileExtension + ")|*." + FileExtension;
      dlg.InitialDirectory = Folder;
      // ShowDialog returns a nullable bool; comparing with true treats both false and null as a
      // cancelled dialog.
      bool result = dlg.ShowDialog() == true;
      if (result)
        Open(dlg.FileName);
      return result;
    }

    /// <summary>
    /// Open the specified file
    /// </summary>
    /// <param name="filename">the filename to open</param>
    public void Open(string filename)
    {
      string ext = System.IO.Path.GetExtension(filename);
      // The comparison is case-sensitive and needs the leading dot, so extension "cfg" accepts
      // "a.cfg" but rejects "a.CFG" with NotSupportedException.
      if (ext == "." + FileExtension)
      {
        // Setting LastFilename first is what LoadLast reads; it is also persisted to user
        // preferences before loading succeeds.
        LastFilename = filename;
        LoadLast(true);
      }
      else
        throw new NotSupportedException(string.Format("Cannot open '.{0}' files", ext));
    }

    /// <summary>
    /// Save the current file
    /// </summary>
    public bool Save()
    {
      // An empty last filename means the project was never saved or was unloaded, so the user is
      // asked for a name instead.
      if (LastFilename == string.Empty)
        return SaveAs();
      SaveToFile(LastFilename);
      return true;
    }

    /// <summary>
    /// Save the current file with another name
    /// </summary>
    public bool SaveAs()
    {
      SaveFileDialog dlg = ConceptUtilsWpfUtils.GetNewSaveFileDialog();
      dlg.Filter = Name + " (*." + FileExtension + ")|*." + FileExtension;
      dlg.DefaultExt = FileExtension;
      dlg.InitialDirectory = Folder;
      // A directory taken from the last file overrides the project folder only if it still exists
      // on disk.
      if (LastFilename != string.Empty)
      {
        string dir = System.IO.Path.GetDirectoryName(LastFilename);
        if (System.IO.Directory.Exists(dir))
          dlg.InitialDirectory = dir;
      }

      // The proposed file name is the manager name, not the project name.
      dlg.FileName = Name;
      if (dlg.ShowDialog() == true)
      {
        SaveToFile(dlg.FileName);
        return true;
      }
      return false;
    }

    #endregion

    #region UIVisibility

    private bool _isAddButtonVisibible = true;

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

    private bool _isRemoveButtonVisibible = true;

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

    private bool _isEditButtonVisibible = true;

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

    private bool _isCloneButtonVisibible = true;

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

    private bool _isUnloadButtonVisibible = true;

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

    private bool _isLoadButtonVisibible = true;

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

    #endregion

    #region User Preferences

    private string PuoNode
    {
      get { return string.Format("{0}.{1}", BasePuoNode, Name); }
    }

    /// <summary>
    /// The path to the user preference entry for the folder
    /// </summary>
    public string FolderEntry
    {
      get { return string.Format("{0}.{1}", PuoNode, FolderPropertyName); }
    }

    public override string Folder
    {
      get
      {
        // Every read goes back to user preferences and refreshes the cached value, so the folder
        // reflects what another manager with the same name wrote.
        _folder = UserOptions.ReadString(FolderEntry, string.Format("{0}", RootFolder));
        return _folder;
      }
      set
      {
        // The comparison uses the value cached by the last read; writing the same folder twice
        // without a read in between writes and notifies twice.
        if (_folder != value)
        {
          UserOptions.WriteString(FolderEntry, value);
          DoPropertyChanged(FolderPropertyName);
        }
      }
    }

    private string _lastFilename;

    public string LastFilenameEntry
    {
      get { return string.Format("{0}.{1}", PuoNode, "LastFilename"); }
    }

    /// <summary>
    /// The fullpath filename of the last file created,loaded or saved
    /// </summary>
    public override string LastFilename
    {
      get
      {
        // Preferences are read only once, on first access; null marks "not read yet" and differs
        // from the empty string meaning "no file".
        if (_lastFilename == null)
          _lastFilename = UserOptions.ReadString(LastFilenameEntry, string.Empty);
        return _lastFilename;
      }
      set
      {
        if (_lastFilename != value)
        {
          _lastFilename = value;
          // Each change is written straight to user preferences so the last file survives a
          // restart.
          UserOptions.WriteString(LastFilenameEntry, _lastFilename);
        }
      }
    }

    public void LoadLast(bool loadProjectWithError = true)
    {
      if (LastFilename != string.Empty)
      {
        string dir = System.IO.Path.GetDirectoryName(LastFilename);
        // A last file outside the current folder is not loaded directly; the user is offered to
        // copy it in. The comparison is an exact string match, so a trailing backslash or case
        // difference counts as another folder.
        if (dir == Folder)
        {
          var messages = new MessageCollection();
          LoadFromFile(LastFilename, Factories, messages, loadProjectWithError);
          UpdateProjectList();
          // Errors are shown only when a project was still produced; if loading returned null
          // LoadFromFile has already informed the user and cleared the last filename.
          if (messages.Count > 0 && LoadedProject != null)
          {
            ConceptMessage.ShowError((string)messages.Text, Intl.Text("Concept.Components.Wpf.ProjectManager.ErrorLoading", "Error loading configuration"));
            // Clearing the last filename after errors keeps a faulty file from being loaded
            // automatically on next start.
            LastFilename = string.Empty;
          }
        }
        else
        {
          if (ConceptMessage.Show(Intl.Format("Concept.Components.Wpf.ProjectManager.CopyFile", "File {0} not found in directory {1}. Do you want to copy it to the new directory ?", System.IO.Path.GetFileName(LastFilename), Folder),
                                  Intl.Text("Concept.Components.Wpf.ProjectManager.LastFileNotFound", "Last file not found"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
          {
            var lastFileInfo = new System.IO.FileInfo(LastFilename);
            if (System.IO.File.Exists(lastFileInfo.FullName))
            {
              ConceptUtilsUtils.CreateDirectory(Folder, false);
              // An existing file of the same name in the folder is overwritten without asking.
              lastFileInfo.CopyTo(Folder + "\\" + lastFileInfo.Name, true);
              LastFilename = Folder + "\\" + lastFileInfo.Name;
              var messages = new MessageCollection();
              // The copied file is always loaded even with errors, regardless of
              // loadProjectWithError, and messages are not shown.
              LoadFromFile(LastFilename, Factories, messages, true);
            }
            else
            {
              ConceptMessage.Show(Intl.Format("Concept.Components.Wpf.ProjectManager.UnableToFind", "Unable to find {0}, check if the path is valid.", LastFilename, Folder), Intl.Text("Concept.Components.Wpf.ProjectManager.UnableToFindLastFile", "Last file not found"),
                                  MessageBoxButton.OK, MessageBoxImage.Exclamation);
              LastFilename = string.Empty;
            }
          }
          else
            LastFilename = string.Empty;
        }
      }
    }

    public void SaveToFile(string fileName)
    {
      // Saves LoadedProject, not SelectedProject; the name in the path passed here does not rename
      // the project object.
      ConceptElement.SaveObjectToFile(LoadedProject, fileName);
      LastFilename = fileName;
      // Only a completed save clears the modified flag and records the file as last file.
      HasBeenModified = false;
    }

    public void LoadFromFile(string fileName, ConceptFactories factories, MessageCollection messageCollector,
                             bool loadProjectWithError = true)
    {
      // With loadProjectWithError true a project loaded with messages is still used; with false
      // any message leaves the current loaded project unchanged.
      if (loadProjectWithError)
      {
        var loadedObj = (TProjectType) ConceptElement.CreateObjectFromFile(fileName, factories, messageCollector);
        LoadedProject = loadedObj;
        if (loadedObj != null)
        {
          if (LoadedProject == loadedObj)
            LoadedProject.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
        }
        else
        {
          ConceptMessage.ShowInformation(Intl.Format("Concept.Components.Wpf.ProjectManager.FileNotFound", "The file {0} has not been found it will not be loaded.", fileName));
          LastFilename = string.Empty;
        }
      }
      else
      {
        var newobj = (TProjectType) ConceptElement.CreateObjectFromFile(fileName, factories, messageCollector);
        if (messageCollector.Count == 0)
        {
          LoadedProject = newobj;
          if (newobj != null)
          {
            if (LoadedProject == newobj)
              LoadedProject.Name = System.IO.Path.GetFileNameWithoutExtension(fileName);
          }
          else
          {
            ConceptMessage.ShowInformation(Intl.Format("Concept.Components.Wpf.ProjectManager.FileNotFound", "The file {0} has not been found it will not be loaded.", fileName));
            LastFilename = string.Empty;
          }
        }
      }
      // Cleared even when nothing was loaded, so a failed load also drops the unsaved-changes
      // state.
      HasBeenModified = false;
    }

    #endregion

    #region Folder Selector

    private string _lastFolder;

    private NotifiableContentControl _lastFolderSelectContent;

    private WpfCommand _commandSelectFolder;

    public WpfCommand CommandSelectFolder
    {
      get
      {
        if (_commandSelectFolder == null)
        {
          _commandSelectFolder = new WpfCommand();
          _commandSelectFolder.Executed += (sender, e) =>
                                                {
                                                  // The command parameter must be the clicking Button;
                                                  // the selector is shown in the nearest
                                                  // NotifiableContentControl above it, and nothing
                                                  // happens without one.
                                                  if (e.Value is Button)
                                                  {
                                                    NotifiableContentControl notifiableContentControl = null;
                                                    var currentButton = e.Value as Button;
                                                    notifiableContentControl =
                                                      currentButton.FindFirstAncestor<NotifiableContentControl>();
                                                    if (notifiableContentControl != null)
                                                    {
                                                      _lastFolderSelectContent = notifiableContentControl;
                                                      notifiableContentControl.OkCallBack += SelectFolder_OkCallBack;
                                                      notifiableContentControl.CancelCallBack +=
                                                        SelectFolder_CancelCallBack;
                                                      // The folder before the change is kept so Cancel can
                                                      // restore it and OK can offer to copy files from it.
                                                      _lastFolder = Folder;

                                                      notifiableContentControl.Show(new ProjectManagerFolderSelector());
                                                    }
                                                  }
                                                };
          // Changing folder is blocked while a project is loaded or being edited, since paths of
          // the loaded project depend on the folder.
          _commandSelectFolder.CanExecuteChecking += (sender, e) => { e.Cancel = LoadedProject != null || IsInEdition; };
        }
        return _commandSelectFolder;
      }
    }

    #endregion

    #region Custom events

    public void LoadSelectedItem()
    {
      DoPropertyChanged(LoadSelectedItemPropertyName);
    }

    #endregion

    #region Functions

    private void SelectedLanguageChanged_Event(object sender, EventArgs e)
    {
      DoPropertyChanged(LoadedProjectHeaderTextPropertyName);
      DoPropertyChanged(ProjectsHeaderTextPropertyName);
      DoPropertyChanged(EmptyListInformationPropertyName);
    }

    /// <summary>
    /// If the directory does not exist, it is created
    /// </summary>
    /// <param name="folderPath">The path of the directory to verify</param>
    private void CheckFolderExistOrCreate(string folderPath)
    {
      // Creating an existing directory would be harmless; the check only avoids the call.
      if (!System.IO.Directory.Exists(folderPath))
        System.IO.Directory.CreateDirectory(folderPath);
    }

    private void SelectFolder_CancelCallBack(object sender, EventArgs e)
    {
      // Both callbacks are detached on either outcome so a later show of the same control does not
      // call this manager again.
      _lastFolderSelectContent.OkCallBack -= SelectFolder_OkCallBack;
      _lastFolderSelectContent.CancelCallBack -= SelectFolder_CancelCallBack;
      // The selector may have written the preference already; restoring the previous folder writes
      // it back.
      Folder = _lastFolder;
    }

    private void SelectFolder_OkCallBack(object sender, EventArgs e)
    {
      _lastFolderSelectContent.OkCallBack -= SelectFolder_OkCallBack;
      _lastFolderSelectContent.CancelCallBack -= SelectFolder_CancelCallBack;
      // The chosen folder also becomes the root, which is the fallback default for the folder
      // preference.
      RootFolder = Folder;
      // Copying is offered only when the folder really changed and a last file is known.
      if (Folder != _lastFolder && LastFilename != string.Empty)
      {
        if (
          ConceptMessage.Show(
                              Intl.Format("Concept.Components.Wpf.ProjectManager.CopyDirectory", "File {0} not found in directory {1} do you want to copy the files from directory {2} to the new directory ?", LastFilename, Folder, System.IO.Path.GetDirectoryName(LastFilename)),
                              Intl.Text("Concept.Components.Wpf.ProjectManager.CopyDirectoryTitle", "Copy old files"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
        {
          // Files come from the previous folder, not from the directory of the last file, though
          // the prompt names that directory.
          string sourceDir = _lastFolder;
          string destinationFile = System.IO.Path.GetFileName(LastFilename);
          var sDir = new System.IO.DirectoryInfo(sourceDir);
          // Only files with this manager's extension are copied; subfolders are ignored.
          foreach (System.IO.FileInfo fi in sDir.GetFiles("*." + FileExtension))
          {
            // An existing target file is replaced only after the user confirms for that file;
            // declining skips just that file.
            if (System.IO.File.Exists(Folder + "\\" + fi.Name))
            {
              if (
                ConceptMessage.Show(
                                    Intl.Format("Concept.Components.Wpf.ProjectManager.Overwriting", "Are you sure you want to overwrite existing file \"{0}\"", fi.Name),
                                    Intl.Text("Concept.Components.Wpf.ProjectManager.DuplicateFile", "File already exists"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation)
                ==
                MessageBoxResult.Yes)
                fi.CopyTo(Folder + "\\" + fi.Name, true);
            }
            else
              fi.CopyTo(Folder + "\\" + fi.Name, true);
          }
        }
      }
    }

    #endregion
  }
}
