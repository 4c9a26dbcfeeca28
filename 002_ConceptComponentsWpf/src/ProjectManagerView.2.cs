/* --- Using Directives --- */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Model;
using Concept.Model.Wpf;
using static Concept.Utils.UserPreference;
using System.IO;
using System.Collections.Specialized;
using Concept.Components;
using System.Collections.ObjectModel;
#endregion

namespace Concept.Components.Wpf
{
    #region ProjectManager
    /// <summary>
    /// Class which provides a wpf user control for a ProjectManager
    /// </summary>
    [TemplatePart(Name = PartItemsControlCommandsName, Type = typeof(ItemsControl))]
    [TemplatePart(Name = PartProjectListName, Type = typeof(ItemsControl))]
    public class ProjectManagerView : NavigationControlItem, INotifyPropertyChanged
    {
        /// <summary>
        /// These names are passed to DoPropertyChanged so that bindings re-read the matching
        /// property. ProjectsColumnWidthPropertyName is also the last piece of the user-option key
        /// for the column width.
        /// </summary>
        public const string ProjectsColumnWidthPropertyName = "ProjectsColumnWidth";
        public const string SelectedItemPropertyName = "SelectedItem";
        public const string NewCommandMarginPropertyName = "NewCommandMargin";
        public const string CommandAddProjectPropertyName = "CommandAddProject";
        public const string CommandRemoveProjectPropertyName = "CommandRemoveProject";
        public const string CommandLoadProjectPropertyName = "CommandLoad";
        public const string CommandUnloadProjectPropertyName = "CommandUnloadProject";
        public const string CommandEditProjectPropertyName = "CommandEditProject";
        public const string CommandCloneProjectPropertyName = "CommandCloneProject";

        /// <summary>
        /// These template part names are resolved in OnApplyTemplate. PartProjectListName is also
        /// compared against the manager's PropertyChanged names, and a change with that name
        /// refills the list.
        /// </summary>
        const string PartItemsControlCommandsName = "ItemsControlCommands";
        const string PartProjectListName = "ProjectList";

        #region Fields and properties
        static ProjectManagerView()
        {
            // Makes WPF look up the default style and template keyed on ProjectManagerView rather
            // than on the base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProjectManagerView), new FrameworkPropertyMetadata(typeof(ProjectManagerView)));
        }
        public ProjectManagerView()
        {
            // Loaded re-raises the column width once layout has produced ActualWidth.
            // DataContextChanged is the only place where ProjectManager gets attached.
            Loaded += Instance_Loaded;
            DataContextChanged += ProjectManagerView_DataContextChanged;
            // The collection starts empty and without a manager. It is filled and linked only
            // after a ProjectManagerBase DataContext arrives, and AddNew needs that link.
            ExistingProjects = new Projects();
        }
        /// <summary>
        /// Holds one display item per project file found in the manager's folder. FillProjectList
        /// rebuilds it, and every change is mirrored into ProjectManager.ExistingProjectsNames.
        /// </summary>
        public Projects ExistingProjects { get; set; }
        /// <summary>
        /// Set from DataContext. Apart from the CanExecuteChecking handlers, members use it
        /// directly, so they require that a ProjectManagerBase DataContext has already been set.
        /// </summary>
        public ProjectManagerBase ProjectManager { get; set; }
        #endregion Fields and properties

        #region NavigationControlItem members
        public override IntlText NavigationMenuTitle { get { return new IntlText("Concept.Component.Wpf.ProjectManagerView.Manager", "Manage"); } }
        public override IntlText NavigationMenuCategory { get { return new IntlText("Concept.Utils.Wpf.NavigationControl.Category.General,", "General"); } }
        #endregion NavigationControlItem members

        #region Template methods
        /// <summary>
        /// Both fields are null when the template lacks the named part, because of the as-casts
        /// below. The commands part receives NewCommandMargin, and the list part's Loaded event
        /// sets a default selection.
        /// </summary>
        ItemsControl _itemsControlCommands;
        ItemsControl _displayList;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _itemsControlCommands = GetTemplateChild(PartItemsControlCommandsName) as ItemsControl;
            _displayList = GetTemplateChild(PartProjectListName) as ItemsControl;
            if (_displayList != null)
                _displayList.Loaded += ProjectList_Loaded;
        }
        #endregion Template methods

        #region Event Handlers
        /// <summary>
        /// Initialize the listview
        /// </summary>
        private void ProjectManagerView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The order matters. The collection is linked to the manager and its CollectionChanged
            // is hooked before FillProjectList, so ExistingProjectsNames follows the fill. The
            // first item is selected, which loads its component and reports it to the manager,
            // before DoInitialization runs.
            if (DataContext is ProjectManagerBase)
            {
                ProjectManager = DataContext as ProjectManagerBase;
                ProjectManager.PropertyChanged += ProjectManager_PropertyChanged;
                ExistingProjects.ProjectManager = ProjectManager;
                ExistingProjects.CollectionChanged += ExistingProjects_CollectionChanged;
                FillProjectList();
                if (ExistingProjects.Count > 0)  SelectedItem = ExistingProjects.First();
                ProjectManager.DoInitialization();
            }
        }

        /// <summary>
        /// Rebuilds the whole name list on every change, whatever the action. For a folder of 3
        /// files, FillProjectList's Clear plus 3 Adds trigger 4 rebuilds, and the last one leaves 3
        /// names in the folder's enumeration order.
        /// </summary>
        private void ExistingProjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ProjectManager.ExistingProjectsNames.Clear();
            foreach (ProjectDisplayItemBase item in ExistingProjects)
                ProjectManager.ExistingProjectsNames.Add(item.Name);
        }

        /// <summary>
        /// Linear, case-sensitive search in which the first item with the name wins. When no item
        /// matches, the current selection is left unchanged.
        /// </summary>
        private void SelectProject(string name)
        {
            foreach (ProjectDisplayItemBase item in ExistingProjects)
            {
                if (item.Name == name)
                {
                    SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// The manager drives the view by raising PropertyChanged with these names. Several are
        /// requests such as "AddNewProject" or "RemoveProject" rather than real properties. The
        /// checks are independent ifs, so each name triggers only its own block.
        /// </summary>
        private void ProjectManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Folder")
                FillProjectList();
            if(e.PropertyName =="SelectedProject")
            {
                // A null selected project is ignored, so the view keeps its current selection
                // instead of clearing it.
                if(ProjectManager.GetSelectedProject()!=null)
                {
                    string name = ProjectManager.GetSelectedProject().Name;
                    SelectProject(name);
                }
            }
            if (e.PropertyName == PartProjectListName)
                FillProjectList();
            if (e.PropertyName == "LoadSelectedItem")
            {
                LoadSelectedItem();
            }
            if (e.PropertyName == "ReloadSelectedItem")
            {
                // The setter does nothing when the value is unchanged. Going through null makes
                // both assignments run in full, which re-runs the component load and
                // SetSelectedComponent for the same item.
                ProjectDisplayItemBase reload = SelectedItem;
                SelectedItem = null;
                SelectedItem = reload;
            }
            if (e.PropertyName == "SelectedProjectName")
            {
                string name = ProjectManager.SelectedProjectName;
                SelectProject(name);
            }
            if (e.PropertyName == "AddNewProject")
            {
                // The new item gets a unique name and a fresh component. It is written to disk
                // before being added, so the refreshed name list and the folder agree.
                ProjectDisplayItemBase newItem = AddProject();
                ConceptElement.SaveObjectToFile(newItem.Component, ProjectManager.Folder + "\\" + newItem.Name + "." + ProjectManager.FileExtension);
                ExistingProjects.Add(newItem);
            }
            if (e.PropertyName == "CloneProject")
                CloneProject();
            if (e.PropertyName == "RemoveProject")
                RemoveProject();
        }

        /// <summary>
        /// Built from folder, item name and extension rather than from FullPath. With Folder
        /// "C:\P", Name "A" and FileExtension "prj" it yields "C:\P\A.prj". It is null when nothing
        /// is selected.
        /// </summary>
        public string SelectedCompletePath
        {
            get
            {
                if (SelectedItem != null)
                    return ProjectManager.Folder + "\\" + SelectedItem.Name + "." + ProjectManager.FileExtension;
                else
                    return null;
            }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders, so a configured
        /// folder that does not exist yet is simply created empty.
        /// </summary>
        private void CheckFolderExistOrCreate(string folderPath)
        {
            if (Directory.Exists(folderPath) == false)
                Directory.CreateDirectory(folderPath);
        }
        public void FillProjectList()
        {
            // Clearing first makes the list reflect only the files now on disk. The Reset
            // notification also empties ExistingProjectsNames through
            // ExistingProjects_CollectionChanged.
            ExistingProjects.Clear();
            //check if folder is valid
            CheckFolderExistOrCreate(ProjectManager.Folder);
            DirectoryInfo di = new DirectoryInfo(ProjectManager.Folder);
            foreach (FileInfo f in di.GetFiles("*." + ProjectManager.FileExtension))
            {
                ProjectDisplayItemBase item = new ProjectDisplayItemBase();
                item.Name = Path.GetFileNameWithoutExtension(f.FullName);
                item.FullPath = f.FullName;
                item.KeepOpenChoice = ProjectManager.KeepOpenChoice;
                // The manager's own Factory takes precedence. Only when it is null is the factory
                // read from the start of each file.
                if (ProjectManager.Factory != null)
                    item.Factory = ProjectManager.Factory;
                else
                {
                    item.Factory = GetFactoryFromFile(f.FullName);
                }

                // The item for the currently loaded project shares the loaded in-memory component
                // instead of being reread. Other items get their Component lazily when they are
                // selected.
                if (ProjectManager.GetLoadedProject() != null && ProjectManager.GetLoadedProject().Name == item.Name)
                {
                    item.Component = ProjectManager.GetLoadedProject();
                }
                ExistingProjects.Add(item);
            }
        }

        /// <summary>
        /// Only the first 100 characters are read, so the Factory element must open and close
        /// within them; otherwise there is no factory, as for an unknown name. Example:
        /// "&lt;Root&gt;&lt;Factory&gt;Abc&lt;/Factory&gt;" gives start 6 + 9 = 15, end 18 and the
        /// name "Abc".
        /// </summary>
        private ConceptFactory GetFactoryFromFile(string filePath)
        {
            // The using block disposes the reader, which closes the file before the factory lookup
            // result is returned.
            using (StreamReader sr = new StreamReader(filePath))
            {
                char[] buffer = new char[100];
                int num = sr.Read(buffer, 0, 100);
                // Unread slots stay '\0', so a file shorter than 100 characters still gives a
                // 100-character string to search.
                string xml = new string(buffer);
                int start = xml.IndexOf("<Factory>");
                start += "<Factory>".Length;
                int end = xml.IndexOf("</Factory>");
                // IndexOf returns -1 for a missing open tag, so start becomes 8, which is below 9
                // and rejects the file. The end < start test catches a missing close tag (-1) or a
                // close tag placed before the open tag.
                if (start < "<Factory>".Length || end < start)
                    return null;
                xml = xml.Substring(start, end - start);

                // The lookup uses the manager's own factory set when it has one, and otherwise
                // every factory known to PluginClassManager.
                ConceptFactory result = ProjectManager.Factories != null ? ProjectManager.Factories.Find(xml) : PluginClassManager.AllFactories.Find(xml);

                return result;
            }
        }
        #endregion Event Handlers

        #region User preference properties

        /// <summary>
        /// The default width is half of ActualWidth minus 20, with a floor of 400. ActualWidth 1000
        /// gives 490, and ActualWidth 500 gives 240, which is raised to 400. Before layout
        /// ActualWidth is 0, so the default is 400 until Loaded re-raises the property. The stored
        /// value is kept per manager Name.
        /// </summary>
        public double ProjectsColumnWidth
        {
            get
            {
                if (DataContext != null)
                    return UserOptions.ReadDouble(PuoEntry + ((ProjectManagerBase)DataContext).Name + ProjectsColumnWidthPropertyName, Math.Max((this.ActualWidth - 20d) / 2d , 400d));
                else
                    return Math.Max((this.ActualWidth - 20d) / 2d, 400d);
            }
            set
            {
                // Rejects widths that would leave 120 or less beside the column. With ActualWidth
                // 1000 only values below 880 are stored, and a rejected value raises no change.
                // The cast means the setter needs a ProjectManagerBase DataContext.
                if (value < ActualWidth - 120d)
                {
                    UserOptions.WriteDouble(PuoEntry + ((ProjectManagerBase)DataContext).Name + ProjectsColumnWidthPropertyName, value);
                    DoPropertyChanged(ProjectsColumnWidthPropertyName);
                }
            }
        }
        #endregion User preference properties
        /// <summary>
        /// Prefix for the user-option keys. The key becomes the prefix, then the manager Name, then
        /// "ProjectsColumnWidth", with no separator after the name.
        /// </summary>
        public const string PuoEntry = "Concept.Component.Wpf.ProjectManagerView ";

        #region Display Properties
        ProjectDisplayItemBase _selectedItem;
        public ProjectDisplayItemBase SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Reference comparison, so assigning the same item again skips loading and
                // notification. This is why refreshes go through null.
                if (_selectedItem != value)
                {
                    // In Dispose mode the previously selected item's component is dropped unless
                    // it is the loaded project. At most the selected and loaded projects then stay
                    // in memory, and a dropped item is reread from its file on its next selection.
                    if(ProjectManager.KeepOpenChoice == KeepingOpenChoices.Dispose)
                    {
                        if (_selectedItem != null && _selectedItem.Component != ProjectManager.GetLoadedProject())
                        {
                            _selectedItem.Component = null;
                        }
                    }
                    _selectedItem = value;
                    // Items already marked loaded and without errors are reused as they are.
                    // Others may need their component (re)created.
                    if( _selectedItem!=null && (_selectedItem.IsLoaded==false || _selectedItem.HasError))
                    {
                        MessageCollection messageCollection = new MessageCollection();
                        // An existing component is kept, such as one from AddNew or the loaded
                        // project. It is recreated only when missing or when the last attempt
                        // reported messages. Any message at all marks the item as erroneous.
                        if (_selectedItem.Component == null || _selectedItem.HasError)
                        {
                            _selectedItem.Component = ProjectManager.CreateComponentFromFile(_selectedItem.FullPath, messageCollection);
                            if(messageCollection.Count>0)
                            {
                                _selectedItem.HasError = true;
                                _selectedItem.ErrorsMessages = messageCollection;
                            }
                            else {
                                _selectedItem.HasError = false;
                                _selectedItem.ErrorsMessages = null;
                            }
                        }
                        // IsLoaded is set only in KeepOpen mode, so in other modes this block runs
                        // on every selection. It still reuses a non-null component when the item
                        // has no error.
                        if(ProjectManager.KeepOpenChoice == KeepingOpenChoices.KeepOpen)
                            _selectedItem.IsLoaded = true;
                    }
                    // The manager is informed on every real change, including a null selection, so
                    // its selected component always mirrors this view.
                    if (_selectedItem != null)
                        ProjectManager.SetSelectedComponent(_selectedItem.Component);
                    else
                        ProjectManager.SetSelectedComponent(null);

                    DoPropertyChanged(SelectedItemPropertyName);
                }
            }
        }
        double _newCommandMargin = 0;
        public double NewCommandMargin
        {
            get
            {
                return _newCommandMargin;
            }
            set
            {
                if (_newCommandMargin != value)
                {
                    _newCommandMargin = value;
                    // The margin is pushed to the part only when the template has already been
                    // applied. It sets the top edge to the value, e.g. 12 gives Thickness(0, 12,
                    // 0, 0).
                    if (_itemsControlCommands != null)
                        _itemsControlCommands.Margin = new Thickness(0, value, 0, 0);
                    DoPropertyChanged(NewCommandMarginPropertyName);
                }
            }
        }
        #endregion Display Properties

        #region Event handler
        private void Instance_Loaded(object sender, RoutedEventArgs e)
        {
            // Forces bindings to re-read ProjectsColumnWidth now that ActualWidth is known, so the
            // width default is computed from the real size.
            DoPropertyChanged(ProjectsColumnWidthPropertyName);
        }
        
        private void SelectCurrentElement()
        {
        }

        private void CloneProject()
        {
            // Requires a selected item with a component. The clone gets a new unique name based on
            // the manager Name, not on the source item's name. Its contents are copied, saved, and
            // added to the list. The previous selection is remembered before the new item is
            // selected.
            ConceptComponent copyFrom = (ConceptComponent)ProjectManager.CastComponent(SelectedItem.Component);
            ProjectDisplayItemBase newitem = AddProject();
            newitem.Component.CopyFrom(copyFrom);
            ConceptElement.SaveObjectToFile(newitem.Component, ProjectManager.Folder + "\\" + newitem.Name + "." + ProjectManager.FileExtension);
            ExistingProjects.Add(newitem);
            _lastSelected = SelectedItem;
            SelectedItem = newitem;

        }

        private ProjectDisplayItemBase AddProject()
        {
            // AddNew only builds the item and does not insert it. Each caller adds it to
            // ExistingProjects at its own point, after saving or editing.
            ProjectDisplayItemBase addedItem = ExistingProjects.AddNew(ProjectManager.Folder, ProjectManager.Name, ProjectManager.FileExtension);
            addedItem.KeepOpenChoice = ProjectManager.KeepOpenChoice;
            return addedItem;
        }

        private void RemoveProject()
        {
           
            // Nothing happens unless the user answers Yes. The file is deleted before the item
            // leaves the list.
            if (ConceptMessage.ShowWarning(Intl.Format("Concept.Components.Wpf.ProjectManager.DeleteValidationMessage", "Do you really want to delete {0} ?", SelectedItem.Name), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                File.Delete(SelectedCompletePath);
                // The index is taken before removal so the neighbour that slides into it can be
                // selected. Removing index 2 of 4 selects the new index 2. Removing index 3 of 4
                // fails the first test (3 < 3) and selects index 2. Removing the only item selects
                // null.
                int index = ExistingProjects.IndexOf(SelectedItem);
                ExistingProjects.Remove(SelectedItem);
                if (index < ExistingProjects.Count && index > -1)
                    SelectedItem = ExistingProjects.ElementAt(index);
                else if (index > 0)
                    SelectedItem = ExistingProjects.ElementAt(index - 1);
                else
                    SelectedItem = null;
            }
        }
       
        /// <summary>
        /// Modal editing. The name is captured before Show and compared afterwards. If the item was
        /// renamed, the old file is deleted, and the component is then saved under the current
        /// name.
        /// </summary>
        private void EditProject(ProjectDisplayItemBase itemToEdit)
        {
            if (itemToEdit != null)
            {
                string name = itemToEdit.Name;
                FrameworkElement component = ConceptModelWpfUtils.GetView(itemToEdit.Component, "");
                ModalHelper.Show(component);
                if (name != itemToEdit.Name)
                    File.Delete(ProjectManager.Folder + "\\" + name + "." + ProjectManager.FileExtension);
                ConceptElement.SaveObjectToFile(itemToEdit.Component, ProjectManager.Folder + "\\" + itemToEdit.Name + "." + ProjectManager.FileExtension);
            }
        }


        /// <summary>
        /// Non-modal editing inside a hosting NotifiableContentControl. _lastName and a full copy
        /// of the component are captured for the OK and Cancel handlers, which act on SelectedItem.
        /// The selection must therefore stay on itemToEdit until the edit is confirmed or
        /// cancelled.
        /// </summary>
        private void EditProject(NotifiableContentControl notifiableContentControl, ProjectDisplayItemBase itemToEdit)
        {
            if (itemToEdit != null)
            {

                if (itemToEdit.Component != null)
                    _lastName = itemToEdit.Component.Name;
                else
                    _lastName = "";

                FrameworkElement component = ConceptModelWpfUtils.GetView(itemToEdit.Component, "Editor");
                // Falls back to the default view when the "Editor" lookup only yields the generic
                // default editor.
                if (component is ConceptElementDefaultEditor)
                    component = ConceptModelWpfUtils.GetView(itemToEdit.Component, "");
                // Both handlers are added on each edit. Every OK and Cancel handler removes both
                // again, so they fire once per edit.
                notifiableContentControl.OkCallBack += NotifiableContentControl_OkCallBack;
                notifiableContentControl.CancelCallBack += NotifiableContentControl_CancelCallBack;
                _projectBeforeEdit = ProjectManager.CreateComponent();
                _projectBeforeEdit.CopyFrom(itemToEdit.Component);
                _lastNotifiableContentControl = notifiableContentControl;
                notifiableContentControl.Show(component);
            }
        }


        /// <summary>
        /// Same flow as the non-modal edit, but for a freshly added item with no file yet and not
        /// yet in ExistingProjects. No snapshot is taken, because cancelling simply returns to
        /// _lastSelected and the new item is dropped.
        /// </summary>
        private void EditAfterAddProject(NotifiableContentControl notifiableContentControl, ProjectDisplayItemBase itemToEdit)
        {
            if (itemToEdit != null)
            {
                _lastName = itemToEdit.Name;

                FrameworkElement component = ConceptModelWpfUtils.GetView(itemToEdit.Component, "Editor");
                if (component is ConceptElementDefaultEditor)
                    component = ConceptModelWpfUtils.GetView(itemToEdit.Component, "");
                notifiableContentControl.OkCallBack += NotifiableContentControl_OkAddCallBack;
                notifiableContentControl.CancelCallBack += NotifiableContentControl_CancelAfterAddCallBack;
                _lastNotifiableContentControl = notifiableContentControl;
                notifiableContentControl.Show(component);
            }
        }

        void NotifiableContentControl_CancelCallBack(object sender, EventArgs e)
        {
            // Restores the component's contents from the snapshot taken when editing began.
            // DoAfterEdit receives true on both cancel paths and false on the OK paths.
            SelectedItem.Component.CopyFrom(_projectBeforeEdit);
            _lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelCallBack;
            _lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkCallBack;
            ProjectManager.DoAfterEdit(true);
            
        }
        void NotifiableContentControl_CancelAfterAddCallBack(object sender, EventArgs e)
        {
            SelectedItem = null; // bypass selection management
            // The new item was never added to ExistingProjects or saved, so reselecting the
            // previous item is all that is needed to discard it.
            SelectedItem = _lastSelected;
            _lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelAfterAddCallBack;
            _lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkAddCallBack;
            ProjectManager.DoAfterEdit(true);
        }
        /// <summary>
        /// After edit a item, save the value
        /// </summary>
        void NotifiableContentControl_OkCallBack(object sender, EventArgs e)
        {
            _lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkCallBack;
            _lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelCallBack;
            // Target path for the edited name. With _lastName "A" renamed to "B": if B's file
            // exists, the names revert to A and the edits are saved into A's file; otherwise A's
            // file is deleted and the component is saved as B's file.
            string name = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
            if (File.Exists(name) && _lastName != SelectedItem.Component.Name)
            {
                ConceptMessage.Show("Duplicate filename, the file " + ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension + " already exists, please choose a unique name.", "Duplicate filename", MessageBoxButton.OK, MessageBoxImage.Warning);
                SelectedItem.Component.Name = _lastName;
                SelectedItem.Name = _lastName;
                SelectedItem.FullPath = ProjectManager.Folder + "\\" + _lastName+ "." + ProjectManager.FileExtension;
                ConceptElement.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
            }
            else
            {
                if (_lastName != SelectedItem.Component.Name)
                    File.Delete(ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension);
                SelectedItem.Name = SelectedItem.Component.Name;
                SelectedItem.FullPath = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
                ConceptElement.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
            }
            // The save happens before the refresh, so a Dispose-mode reload during
            // ForceRefreshView reads the edited content back from disk.
            ForceRefreshView();
            SelectedItem.HasError = false;
            SelectedItem.ErrorsMessages = null;
            ProjectManager.DoAfterEdit(false);
        }

        void NotifiableContentControl_OkAddCallBack(object sender, EventArgs e)
        {
            _lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkAddCallBack;
            _lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelAfterAddCallBack;
            // Same rename logic as the edit OK handler. Here the item is added to ExistingProjects
            // in both branches because the add path had not added it yet. Deleting the old-name
            // file is harmless if it was never written, because File.Delete does not throw for a
            // missing file.
            string name = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
            if (File.Exists(name) && _lastName != SelectedItem.Component.Name)
            {
                ConceptMessage.Show("Duplicate filename, the file " + ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension + " already exists, please choose a unique name.\nThe old name has been restore but the modifications are saved", "Duplicate filename", MessageBoxButton.OK, MessageBoxImage.Warning);
                SelectedItem.Component.Name = _lastName;
                SelectedItem.Name = _lastName;
                SelectedItem.FullPath = ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension;
                ConceptElement.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
                ExistingProjects.Add(SelectedItem);
            }
            else
            {
                if (_lastName != SelectedItem.Component.Name)
                    File.Delete(ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension);
                SelectedItem.Name = SelectedItem.Component.Name;
                SelectedItem.FullPath = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
                ConceptElement.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
                ExistingProjects.Add(SelectedItem);
                ProjectDisplayItemBase reload = SelectedItem;
                SelectedItem = null;
                SelectedItem = reload;
            }
            ForceRefreshView();
            ProjectManager.DoAfterEdit(false);
        }
        #endregion Event handler

        #region Commands
        #region Adding Capability
        /// <summary>
        /// Gets a command that when executed creates and adds a new project.
        /// </summary>
        WpfCommand _commandAddProject;
        /// <summary>
        /// Created lazily, once. Each get calls InvalidateRequerySuggested so WPF re-queries the
        /// CanExecute state of every command.
        /// </summary>
        public WpfCommand CommandAddProject
        {
            get
            {
                if (_commandAddProject == null)
                {
                    _commandAddProject = new WpfCommand();
                    // e.Value carries the command source. A Button inside a
                    // NotifiableContentControl leads to the non-modal edit, whose OK handler adds
                    // the item. Any other source gets a modal edit followed by an immediate add
                    // and DoAfterEdit(false).
                    _commandAddProject.Executed += (sender, e) =>
                    {
                        if (ProjectManager.DoBeforeAdd())
                        {
                            _lastSelected = SelectedItem;
                            // Selecting the new item runs the setter. Its component already exists
                            // and has no error, so nothing is read from file. A null component
                            // means creation failed, and the previous selection is restored.
                            SelectedItem = AddProject();
                            if (SelectedItem.Component != null)
                            {
                                ProjectManager.DoAfterAdd();
                                ProjectManager.DoBeforeEdit();
                                ProjectDisplayItemBase itemToEdit = SelectedItem;
                                if (e.Value is Button)
                                {
                                    Button button = e.Value as Button;
                                    NotifiableContentControl notifiableContentControl = VisualTreeHelpers.FindFirstAncestor<NotifiableContentControl>(button);
                                    if (notifiableContentControl != null)
                                        EditAfterAddProject(notifiableContentControl, itemToEdit);
                                    else
                                    {
                                        EditProject(itemToEdit);
                                        ExistingProjects.Add(itemToEdit);
                                        ProjectManager.DoAfterEdit(false);
                                    }
                                }
                                else
                                {
                                    EditProject(itemToEdit);
                                    ExistingProjects.Add(itemToEdit);
                                    ProjectManager.DoAfterEdit(false);
                                }
                            }
                            else
                            {
                                SelectedItem = _lastSelected;
                            }
                        }
                    };
                    _commandAddProject.CanExecuteChecking += (sender, e) =>
                    {
                        // Setting Cancel to true disables the command. Add depends only on the
                        // manager being present and allowing it.
                        e.Cancel = ProjectManager == null || ProjectManager.CanAdd == false;
                    };
                }
                CommandManager.InvalidateRequerySuggested();
                return _commandAddProject;
            }
        }

        /// <summary>
        /// Gets the CommandRemove property which is used to make the Remove command available to an Element.
        /// </summary>
        WpfCommand _commandRemoveProject;
        public WpfCommand CommandRemoveProject
        {
            get
            {
                if (_commandRemoveProject == null)
                {
                    _commandRemoveProject = new WpfCommand();
                    _commandRemoveProject.Executed += (sender, e) =>
                    {
                        if (ProjectManager.DoBeforeRemove())
                        {
                            RemoveProject();
                            ProjectManager.DoAfterRemove();
                        }
                    };
                    _commandRemoveProject.CanExecuteChecking += (sender, e) =>
                    {
                        // Removal is disabled without a selection and for the item whose name
                        // matches the loaded project. The loaded project's file can therefore
                        // never be deleted from here.
                        e.Cancel = ProjectManager == null
                            || ProjectManager.CanRemove == false
                            || SelectedItem == null
                            || (ProjectManager.GetLoadedProject() != null && SelectedItem.Name == ProjectManager.GetLoadedProject().Name);
                    };
                }
                CommandManager.InvalidateRequerySuggested();
                return _commandRemoveProject;
            }
        }
        /// <summary>
        /// Gets the CommandLoad property which is used to make the Load command available to an Element.
        /// </summary>
        WpfCommand _commandLoadProject;
        public WpfCommand CommandLoadProject
        {
            get
            {
                if (_commandLoadProject == null)
                {
                    _commandLoadProject = new WpfCommand();
                    _commandLoadProject.Executed += (sender, e) =>
                    {
                        LoadSelectedItem();
                    };
                    _commandLoadProject.CanExecuteChecking += (sender, e) =>
                    {
                        // Enabled only for a selected item that is not already the loaded project
                        // and has no error. The HasError term is reached only when the earlier
                        // terms are false, which means SelectedItem is non-null there.
                        e.Cancel = ProjectManager == null
                            || ProjectManager.CanLoad == false
                            || (SelectedItem != null && (ProjectManager.GetLoadedProject() == null || SelectedItem.Name != ProjectManager.GetLoadedProject().Name)) == false
                            || SelectedItem.HasError == true;
                    };
                }
                CommandManager.InvalidateRequerySuggested();
                return _commandLoadProject;
            }
        }
        public void LoadSelectedItem()
        {
            // LastFilename is built from the loaded project's name as the manager reports it after
            // SetLoadedComponent, not from the item's FullPath.
            if (SelectedItem != null)
            {
                ProjectManager.SetLoadedComponent(SelectedItem.Component);
                if (ProjectManager.GetLoadedProject() != null)
                    ProjectManager.LastFilename = ProjectManager.Folder + "\\" + ProjectManager.GetLoadedProject().Name + "." + ProjectManager.FileExtension;
            }
        }

        /// <summary>
        /// Gets the CommandUnload property which is used to make the Unload command available to an Element.
        /// </summary>
        WpfCommand _commandUnload;
        public WpfCommand CommandUnloadProject
        {
            get
            {
                if (_commandUnload == null)
                {
                    _commandUnload = new WpfCommand();
                    _commandUnload.Executed += (sender, e) =>
                    {
                        ProjectManager.Unload();
                    };
                    _commandUnload.CanExecuteChecking += (sender, e) =>
                    {
                        // Unload is enabled only while a project is loaded and the selected item
                        // is that loaded project, matched by name.
                        e.Cancel = ProjectManager == null
                            || ProjectManager.CanUnload == false
                            || ProjectManager.GetLoadedProject() == null || SelectedItem == null
                            || (ProjectManager.GetLoadedProject() != null && SelectedItem.Name != ProjectManager.GetLoadedProject().Name);
                    };
                }
                CommandManager.InvalidateRequerySuggested();
                return _commandUnload;
            }
        }

        /// <summary>
        /// Set by the non-modal edit paths. Once set, EditSelectedItem keeps reusing that host
        /// instead of the modal editor.
        /// </summary>
        NotifiableContentControl _lastNotifiableContentControl;
        public void EditSelectedItem()
        {
            if (_lastNotifiableContentControl != null)
            {
                EditProject(_lastNotifiableContentControl, SelectedItem);
            }
            else
                EditProject(SelectedItem);
        }
        /// <summary>
        /// Gets the CommandEdit property which is used to make the Edit command available to an Element.
        /// </summary>
        WpfCommand _commandEditProject;
        /// <summary>
        /// Component or item name captured when an edit starts. The OK handlers compare it with the
        /// edited name to detect renames and to find the old file.
        /// </summary>
        string _lastName;
        public WpfCommand CommandEditProject
        {
            get
            {
                if (_commandEditProject == null)
                {
                    _commandEditProject = new WpfCommand();
                    _commandEditProject.Executed += (sender, e) =>
                    {
                        // A Button or ItemsControl source is bracketed by DoBeforeEdit. With a
                        // hosting NotifiableContentControl, DoAfterEdit waits for the OK or Cancel
                        // handler. Other sources get a modal edit with neither DoBeforeEdit nor
                        // DoAfterEdit.
                        if ((e.Value is Button) || (e.Value is ItemsControl))
                        {
                            ProjectManager.DoBeforeEdit();

                            NotifiableContentControl notifiableContentControl = null;
                            if (e.Value is Button)
                            {
                                Button button = e.Value as Button;
                                notifiableContentControl = VisualTreeHelpers.FindFirstAncestor<NotifiableContentControl>(button);
                            }
                            else
                            {
                                ItemsControl item = e.Value as ItemsControl;
                                notifiableContentControl = VisualTreeHelpers.FindFirstAncestor<NotifiableContentControl>(item);
                            }
                            if (notifiableContentControl != null)
                                EditProject(notifiableContentControl, SelectedItem);
                            else
                            {
                                EditProject(SelectedItem);
                                ProjectManager.DoAfterEdit(false);
                            }
                        }
                        else
                            EditProject(SelectedItem);
                    };
                    _commandEditProject.CanExecuteChecking += (sender, e) =>
                    {
                        // Requires a selected item with a component that is not the loaded
                        // project. The last term dereferences SelectedItem only after the earlier
                        // term has shown it is non-null.
                        e.Cancel = ProjectManager == null
                            || ProjectManager.CanEdit == false
                            || (SelectedItem != null && SelectedItem.Component != null) == false
                            || (ProjectManager.GetLoadedProject() != null && SelectedItem.Name == ProjectManager.GetLoadedProject().Name);
                    };
                }
                CommandManager.InvalidateRequerySuggested();
                return _commandEditProject;
            }
        }
        /// <summary>
        /// Gets the CommandClone property which is used to make the Clone command available to an Element.
        /// </summary>
        WpfCommand _commandCloneProject;
        /// <summary>
        /// _projectBeforeEdit is the copy used by Cancel to undo a non-modal edit. _lastSelected is
        /// the selection to return to when a new item is discarded, and clone also records it.
        /// </summary>
        private ConceptComponent _projectBeforeEdit;
        private ProjectDisplayItemBase _lastSelected;
        public WpfCommand CommandCloneProject
        {
            get
            {
                if (_commandCloneProject == null)
                {
                    _commandCloneProject = new WpfCommand();
                    _commandCloneProject.Executed += (sender, e) =>
                    {
                        if (ProjectManager.DoBeforeClone())
                        {
                            CloneProject();
                            ProjectManager.DoAfterClone();
                        }
                    };
                    _commandCloneProject.CanExecuteChecking += (sender, e) =>
                    {
                        // Cloning is allowed for any selection, including the loaded project.
                        e.Cancel = ProjectManager == null
                            || ProjectManager.CanClone == false
                            || SelectedItem == null;
                    };
                }
                CommandManager.InvalidateRequerySuggested();
                return _commandCloneProject;
            }
        }
        #endregion Adding Capability

        #endregion Commands
        /// <summary>
        /// Observable list of display items. It keeps its own reference to the manager so AddNew
        /// can create components and take the factory.
        /// </summary>
        public class Projects : ObservableCollection<ProjectDisplayItemBase>
        {
            private ProjectManagerBase projectManager;

            internal ProjectDisplayItemBase AddNew(string folder, string baseName, string extension)
            {
                ProjectDisplayItemBase item = new ProjectDisplayItemBase();
                item.Name = GenerateUniqueName(folder, baseName, extension);
                item.FullPath = folder + "\\" + item.Name + "." + extension;
                item.Component = ProjectManager.CreateComponent();
                item.Factory = ProjectManager.Factory;
                return item;
            }
            public ProjectManagerBase ProjectManager
            {
                get { return projectManager; }
                set { projectManager = value; }
            }

            private void CheckFolderExistOrCreate(string folderPath)
            {
                if (Directory.Exists(folderPath) == false)
                    Directory.CreateDirectory(folderPath);
            }

            /// <summary>
            /// Appends _1, _2 and so on until no file exists. If "Proj.prj" and "Proj_1.prj" exist,
            /// the result is "Proj_2". Only files on disk are checked, and the folder is created
            /// first if missing.
            /// </summary>
            private string GenerateUniqueName(string folder, string baseName, string extension)
            {
                CheckFolderExistOrCreate(folder);
                string name = folder + "\\" + baseName + "." + extension;
                string result = baseName;
                int i = 1;
                while (File.Exists(name))
                {
                    result = baseName + "_" + i++;
                    name = folder + "\\" + result + "." + extension;
                }
                return result;
            }
        }

        /// <summary>
        /// Gives the list a default first selection when its template part loads, if the
        /// DataContext handler has not already chosen one.
        /// </summary>
        private void ProjectList_Loaded(object sender, RoutedEventArgs e)
        {
            SelectCurrentElement();
            if (SelectedItem == null && ExistingProjects.Count > 0) 
                SelectedItem = ExistingProjects.First();
        }
        /// <summary>
        /// Create a fake change on a unchange object to refreh his bindings
        /// </summary>
        private void ForceRefreshView()
        {
            // Each assignment passes the setter's change check, so the item is deselected and
            // reselected. The manager sees null and then the item again, and SelectedItem
            // notifications re-read its bindings. In Dispose mode the component is dropped and
            // reloaded from file.
            ProjectDisplayItemBase reload = SelectedItem;
            SelectedItem = null;
            SelectedItem = reload;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read directly from the event field. Nothing is raised while no listener
        /// is attached.
        /// </summary>
        private void DoPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion INotifyPropertyChanged
    }
    #endregion ProjectManager
}
