/*
 * Lists the project files of a folder that have a given extension and keeps the list's selection
 * in step with a ProjectManagerBase taken from the DataContext. A DataContext change wires the
 * handlers and fills the list. After that, the manager drives the view by raising PropertyChanged
 * with names such as "AddNewProject" or "RemoveProject", which are routed to the matching actions
 * here. Selecting an item loads its component from file on demand and may dispose the one left
 * behind. The lazily built commands, and the OK and Cancel callbacks of the edit popup, save,
 * rename, delete or restore project files. The edit methods fill _lastName, _projectBeforeEdit,
 * _lastSelected and _lastNotifiableContentControl, which the callbacks then read, so an edit must
 * start before its callback fires.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Concept.Model;
using Concept.Model.Wpf;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// Base class for Project manager view
	/// </summary>
	public partial class ProjectManagerViewUserControl : UserControl, INotifyPropertyChanged
	{
		#region Fields

		//Selected item
		private ProjectDisplayItemBase _selectedItem;

		//Margin of button new
		private double _newCommandMargin;

		//All WpfCommand
		private WpfCommand _commandAddProject;
		private WpfCommand _commandRemoveProject;
		private WpfCommand _commandLoadProject;
		private WpfCommand _commandUnload;
		private WpfCommand _commandEditProject;
		private WpfCommand _commandCloneProject;

		//When edit a project, save the last one in case of cancel
		private string _lastName;
		/// <summary>
		/// Popup whose OK/Cancel callbacks were attached most recently; the callbacks detach
		/// themselves from it, and once it is set EditSelectedItem keeps reusing it.
		/// </summary>
		private NotifiableContentControl _lastNotifiableContentControl;

		//Save selected project in case of cancel of choices
		private ProjectDisplayItemBase _lastSelected;

		//Save project before edit in case of cancel edition
		private ConceptComponent _projectBeforeEdit;

		/// <summary>
		/// Prefix of the user-preference key; ProjectsColumnWidth appends the manager's Name and
		/// the property name, so the width is stored per manager. The trailing space is part of the
		/// key.
		/// </summary>
		public const string PuoEntry = "Concept.Component.Wpf.ProjectManagerView ";

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		public ProjectManagerViewUserControl()
		{
			InitializeComponent();
			DataContextChanged += ProjectManagerView_DataContextChanged;
			// Created before any DataContext exists so the collection is never null, while
			// ProjectManager stays null until a ProjectManagerBase arrives.
			ExistingProjects = new Projects();
		}

		private void ProjectManagerView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Any other kind of DataContext is ignored and leaves the current manager in place.
			if (DataContext is ProjectManagerBase)
			{
				ProjectManager = DataContext as ProjectManagerBase;

				ProjectManager.PropertyChanged += ProjectManager_PropertyChanged;
				// Must come before FillProjectList and any AddNew call, because Projects.AddNew
				// reads its own ProjectManager.
				ExistingProjects.ProjectManager = ProjectManager;
				ExistingProjects.CollectionChanged += ExistingProjects_CollectionChanged;
				FillProjectList();
				// The first file is selected before DoInitialization, so the manager already has a
				// selected component when it initializes.
				if (ExistingProjects.Count > 0) SelectedItem = ExistingProjects.First();
				ProjectManager.DoInitialization();
			}
		}

		private void ExistingProjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Rebuilds the manager's name list from scratch on every change, so it mirrors the
			// collection order; during FillProjectList it first empties on Clear and then grows by
			// one name per Add.
			ProjectManager.ExistingProjectsNames.Clear();
			foreach (var existingProject in ExistingProjects)
				ProjectManager.ExistingProjectsNames.Add(existingProject.Name);
		}

		/// <summary>
		/// Make selection on project matching with name
		/// </summary>
		/// <param name="name">Name of project to select</param>
		private void SelectProject(string name)
		{
			// The first item with an equal name wins; if nothing matches, the current selection is
			// left unchanged.
			foreach (var item in ExistingProjects)
			{
				if (item.Name == name)
				{
					SelectedItem = item;
					break;
				}
			}
		}

		/// <summary>
		/// The manager uses property names as messages to this view; each name is tested on its own
		/// and maps to one action.
		/// </summary>
		private void ProjectManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Folder")
			{
				FillProjectList();
			}

			if (e.PropertyName == "SelectedProject")
			{
				if (ProjectManager.GetSelectedProject() != null)
				{
					var name = ProjectManager.GetSelectedProject().Name;
					SelectProject(name);
				}
			}

			if (e.PropertyName == "ProjectList")
			{
				FillProjectList();
			}
			if (e.PropertyName == "LoadSelectedItem")
			{
				LoadSelectedItem();
			}
			if (e.PropertyName == "ReloadSelectedItem")
			{
				// Passing through null forces the setter to run twice, because it ignores an
				// unchanged value; this re-triggers dispose/reload and notifies the manager again.
				var item = SelectedItem;
				SelectedItem = null;
				SelectedItem = item;
			}
			if (e.PropertyName == "SelectedProjectName")
			{
				var name = ProjectManager.SelectedProjectName;
				SelectProject(name);
			}

			if (e.PropertyName == "AddNewProject")
			{
				var newProject = AddProject();
				// AddProject neither saves nor adds, so the new project is written to disk under
				// its generated unique name and then added to the list here.
				ConceptComponent.SaveObjectToFile(newProject.Component, ProjectManager.Folder + "\\" + newProject.Name + "."+ProjectManager.FileExtension);
				ExistingProjects.Add(newProject);
			}

			if (e.PropertyName == "CloneProject")
			{
				CloneProject();
			}

			if (e.PropertyName == "RemoveProject")
			{
				RemoveProject();
			}
		}

		/// <summary>
		/// Return the complete path of selected item, null if none is selected
		/// </summary>
		public string SelectedCompletePath
		{
			get
			{
				if (SelectedItem != null)
					return ProjectManager.Folder + "\\" + SelectedItem.Name + "." + ProjectManager.FileExtension;
				return null;
			}
		}

		/// <summary>
		/// Check if the folder exist, otherwise create it
		/// </summary>
		/// <param name="folderPath">Folder path to create if doesn't exist</param>
		private void CheckFolderExistOrCreate(string folderPath)
		{
			if (!Directory.Exists(folderPath))
				Directory.CreateDirectory(folderPath);
		}

		//Fill the project list with file matching with the extension
		public void FillProjectList()
		{
			// Clearing first empties the manager's name list through CollectionChanged, and the
			// folder is created if missing so that GetFiles has a directory to read.
			ExistingProjects.Clear();
			CheckFolderExistOrCreate(ProjectManager.Folder);
			var di = new DirectoryInfo(ProjectManager.Folder);
			foreach (var fi in di.GetFiles("*."+ProjectManager.FileExtension))
			{
				var newPlanPath = new ProjectDisplayItemBase();
				newPlanPath.Name = Path.GetFileNameWithoutExtension(fi.FullName);
				newPlanPath.FullPath = fi.FullName;
				newPlanPath.KeepOpenChoice = ProjectManager.KeepOpenChoice;
				newPlanPath.Factory = ProjectManager.Factory;
				// The loaded project keeps its in-memory component instead of being reread; every
				// other item gets its component only when it is selected.
				if (ProjectManager.GetLoadedProject() != null && ProjectManager.GetLoadedProject().Name == newPlanPath.Name)
				{
					newPlanPath.Component = ProjectManager.GetLoadedProject();
				}
				ExistingProjects.Add(newPlanPath);
			}
		}

		/// <summary>
		/// Width of the user control project
		/// </summary>
		public double ProjectsColumnWidth
		{
			get
			{
				// The default is half the width minus the 20-pixel splitter, but at least 400:
				// ActualWidth 1000 gives 490, and ActualWidth 600 gives 290, which is raised to
				// 400.
				if (DataContext != null)
					return Concept.Utils.UserPreference.UserOptions.ReadDouble(PuoEntry + (DataContext as ProjectManagerBase).Name + ProjectsColumnWidthPropertyName,
						//minimum width of projects column
						Math.Max((ActualWidth - 20 /*removing splitter width*/) / 2, 400), null);
				// Same default, without a stored preference, when there is no DataContext.
				return Math.Max((ActualWidth - 20 /*removing splitter width*/) / 2, 400);
			}
			set
			{
				//Maximum width of project column is width of control - width of splitter
				if (value < Instance.ActualWidth - 120)
				{
					// Reached only when value is below Instance.ActualWidth minus 120; with a
					// width of 1000, 900 is ignored with no notification, while 800 is stored and
					// raised.
					Concept.Utils.UserPreference.UserOptions.WriteDouble(PuoEntry + (DataContext as ProjectManagerBase).Name + ProjectsColumnWidthPropertyName, value);
					DoPropertyChanged(ProjectsColumnWidthPropertyName);
				}
			}
		}

		//Don't send property changed or can be in stack overflow
		public ProjectManagerViewUserControl.Projects ExistingProjects { get; set; }

		/// <summary>
		/// Set only from DataContextChanged; the command guards test it for null, but the other
		/// methods here use it directly.
		/// </summary>
		public ProjectManagerBase ProjectManager { get; set; }

		/// <summary>
		/// Selected item in the project list
		/// </summary>
		public ProjectDisplayItemBase SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				// Assigning the current item again does nothing, which is why callers go through
				// null to force a reload.
				if (_selectedItem != value)
				{
					// In Dispose mode the item being left loses its component, so the next time it
					// is selected its component is rebuilt from the file.
					if (ProjectManager.KeepOpenChoice==KeepingOpenChoices.Dispose)
					{
						if (_selectedItem!=null)
						{
							if (_selectedItem.Component!=null)
								_selectedItem.Component.Dispose(true);
							_selectedItem.Component = null;
						}
					}
					_selectedItem = value;
					// Only items that are not yet loaded, or that failed before, go through
					// loading; loaded, error-free items keep their component.
					if (_selectedItem != null && (!_selectedItem.IsLoaded || _selectedItem.HasError))
					{
						var errors = new MessageCollection();
						//Create component from file
						if (_selectedItem.Component == null || _selectedItem.HasError)
						{
							// Errors are collected rather than thrown; any message marks the item
							// HasError, which disables loading, and a later selection retries
							// creating the component.
							_selectedItem.Component = ProjectManager.CreateComponentFromFile(_selectedItem.FullPath, errors);
							//Display error
							if (errors.Count > 0)
							{
								_selectedItem.HasError = true;
								_selectedItem.ErrorsMessages = errors;
							}
							else
							{
								_selectedItem.HasError = false;
								_selectedItem.ErrorsMessages = null;
							}
						}
						//If keep open choice, the project stays loaded
						if (ProjectManager.KeepOpenChoice == KeepingOpenChoices.KeepOpen) _selectedItem.IsLoaded = true;
					}
					// The manager is told about every change of selection, including a change to
					// none.
					if (_selectedItem != null) ProjectManager.SetSelectedComponent(_selectedItem.Component);
					else
						ProjectManager.SetSelectedComponent(null);
					DoPropertyChanged(SelectedItemPropertyName);
				}
			}
		}

		//Margin between the content control and the button new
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
					// The value is applied directly as the top margin of ItemsControlCommands.
					ItemsControlCommands.Margin = new Thickness(0, value, 0, 0);
					DoPropertyChanged(NewCommandMarginPropertyName);
				}
			}
		}

		#endregion

		#region Events
		
		//Send property change for project column width when control is loaded
		private void Instance_Loaded(object sender, RoutedEventArgs e)
		{
			// Raised after loading because the getter's default depends on ActualWidth, which is
			// only known once the control is laid out.
			DoPropertyChanged(ProjectsColumnWidthPropertyName);
		}

		#endregion

		#region Commands

		private void SelectCurrentElement()
		{
		}

		/// <summary>
		/// Reads SelectedItem.Component, so a selected item is needed; CommandCloneProject only
		/// enables with one. The copy gets a fresh unique name, is saved, added and then selected.
		/// </summary>
		private void CloneProject()
		{
			var toClone = ProjectManager.CastComponent(SelectedItem.Component);
			var newItem = AddProject();
			newItem.Component.CopyFrom(toClone);
			ConceptComponent.SaveObjectToFile(newItem.Component, ProjectManager.Folder + "\\" + newItem.Name + "." + ProjectManager.FileExtension);
			ExistingProjects.Add(newItem);
			// Kept for the cancel-after-add callback, which restores this selection.
			_lastSelected = SelectedItem;
			SelectedItem = newItem;
		}

		/// <summary>
		/// Only builds the item; callers decide when to save it and add it to ExistingProjects.
		/// With manager Name Plan and Plan.prj on disk, the item becomes Plan_1.
		/// </summary>
		private ProjectDisplayItemBase AddProject()
		{
			//Use the collection component for generic creation and add
			var added = ExistingProjects.AddNew(ProjectManager.Folder, ProjectManager.Name, ProjectManager.FileExtension);
			added.KeepOpenChoice = ProjectManager.KeepOpenChoice;
			return added;
		}

		private void RemoveProject()
		{
			if (ConceptMessage.ShowWarning(Intl.Format("Concept.Components.Wpf.ProjectManager.DeleteValidationMessage", "Do you really want to delete {0} ?", new object[] { SelectedItem.Name }), 
				MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				// The file is deleted only after the user answers Yes to the warning.
				File.Delete(SelectedCompletePath);
				// The index is taken before removal, and the selection then moves to the item now
				// at that index (the next one), else to the previous one, else to none. Removing C
				// from A,B,C selects B; removing A from A alone selects nothing.
				var currentIndex = ExistingProjects.IndexOf(SelectedItem);
				ExistingProjects.Remove(SelectedItem);
				if (currentIndex < ExistingProjects.Count && currentIndex > -1)
					SelectedItem = ExistingProjects.ElementAt(currentIndex);
				else
					if (currentIndex > 0)
						SelectedItem = ExistingProjects.ElementAt(currentIndex - 1);
					else
						SelectedItem = null;
			}
		}

		/// <summary>
		/// Edition of a project
		/// </summary>
		/// <param name="itemToEdit">Item to edit</param>
		private void EditProject(ProjectDisplayItemBase itemToEdit)
		{
			if (itemToEdit != null)
			{
				// Modal path: the name is compared before and after showing the view; a rename
				// deletes the old file, and the component is always saved under the item's current
				// Name.
				var oldName = itemToEdit.Name;
				var view = itemToEdit.Component.GetView();
				ModalHelper.Show(view);
				if (oldName != itemToEdit.Name)
				{
					//rename
					//delete previous file
					File.Delete(ProjectManager.Folder + "\\" + oldName + "." + ProjectManager.FileExtension);
				}
				//save
				ConceptComponent.SaveObjectToFile(itemToEdit.Component, ProjectManager.Folder + "\\" + itemToEdit.Name + "." + ProjectManager.FileExtension);
			}
		}

		/// <summary>
		/// Edition of a project
		/// </summary>
		/// <param name="notifiableContentControl"></param>
		/// <param name="itemToEdit">Item to edit</param>
		private void EditProject(NotifiableContentControl notifiableContentControl, ProjectDisplayItemBase itemToEdit)
		{
			if (itemToEdit != null)
			{
				//Save for cancel option
				if (itemToEdit.Component != null)
					_lastName = itemToEdit.Component.Name;
				else
					_lastName="";
				//Try to find a view named edit, otherwise take the default one
				var view = itemToEdit.Component.GetView("Editor");
				// The default editor returned for "Editor" means no dedicated editor exists, so
				// the component's main view is used instead.
				if (view is ConceptElementDefaultEditor) view = itemToEdit.Component.GetView();

				notifiableContentControl.OkCallBack += NotifiableContentControl_OkCallBack;
				notifiableContentControl.CancelCallBack += NotifiableContentControl_CancelCallBack;
				// A snapshot is taken for Cancel, which copies it back into the edited component.
				_projectBeforeEdit = ProjectManager.CreateComponent();
				_projectBeforeEdit.CopyFrom(itemToEdit.Component);
				_lastNotifiableContentControl = notifiableContentControl;
				notifiableContentControl.Show(view);
			}
		}

		/// <summary>
		/// Used for a project just created by CommandAddProject: there is no snapshot, because
		/// Cancel restores the previous selection instead. _lastName is the generated unique name,
		/// whose file has not been written yet.
		/// </summary>
		private void EditAfterAddProject(NotifiableContentControl notifiableContentControl, ProjectDisplayItemBase itemToEdit)
		{
			if (itemToEdit != null)
			{
				//Save for cancel option
				_lastName = itemToEdit.Name;

				//Try to find a view named edit, otherwise take the default one
				var view = itemToEdit.Component.GetView("Editor");
				if (view is ConceptElementDefaultEditor) view = itemToEdit.Component.GetView();

				notifiableContentControl.OkCallBack += NotifiableContentControl_OkAddCallBack;
				notifiableContentControl.CancelCallBack += NotifiableContentControl_CancelAfterAddCallBack;
				_lastNotifiableContentControl = notifiableContentControl;
				notifiableContentControl.Show(view);
			}
		}

		private void NotifiableContentControl_CancelCallBack(object sender, EventArgs e)
		{
			// Restores the edited component in place from the snapshot, then detaches both
			// callbacks so later OK/Cancel clicks on the same popup do not run this edit's
			// handlers.
			SelectedItem.Component.CopyFrom(_projectBeforeEdit);
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelCallBack;
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkCallBack;
			ProjectManager.DoAfterEdit(true);
		}

		private void NotifiableContentControl_CancelAfterAddCallBack(object sender, EventArgs e)
		{
			// The new item was never saved or added on this path; going through null makes the
			// setter run and, in Dispose mode, release the new item's component.
			SelectedItem = null;
			SelectedItem = _lastSelected;
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelAfterAddCallBack;
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkAddCallBack;
			ProjectManager.DoAfterEdit(true);
		}

		private void NotifiableContentControl_OkCallBack(object sender, EventArgs e)
		{
			// Both callbacks are detached first, so only one of OK or Cancel is handled per edit.
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkCallBack;
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelCallBack;
			string fileTobeSaved = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
			// A conflict exists only when a different file already has the new name; keeping the
			// same name simply overwrites the project's own file. Rename A to B while B.prj
			// exists: a message appears, A is restored and A.prj is saved.
			if (File.Exists(fileTobeSaved) && _lastName != SelectedItem.Component.Name)
			{
				ConceptMessage.Show("Duplicate filename, the file " + ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension + " already exists, please choose a unique name.", 
					"Duplicate filename", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				// restore prev. ...name
				SelectedItem.Component.Name = _lastName;
				SelectedItem.Name = _lastName;
				SelectedItem.FullPath = ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension;
				ConceptComponent.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
			}
			else
			{
				// remove the previous file if the name has changed
				if (_lastName != SelectedItem.Component.Name)
				{
					// Renaming A to B with no B.prj present deletes A.prj, then saves B.prj.
					File.Delete(ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension);
				}
				//save new file
				SelectedItem.Name = SelectedItem.Component.Name;
				SelectedItem.FullPath = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
				ConceptComponent.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
			}
			// A successful save clears earlier load errors, so loading is enabled again.
			SelectedItem.HasError = false;
			SelectedItem.ErrorsMessages = null;
			ProjectManager.DoAfterEdit();
		}

		private void NotifiableContentControl_OkAddCallBack(object sender, EventArgs e)
		{
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkAddCallBack;
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelAfterAddCallBack;
			string fileTobeSaved = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
			// For a new project, an unchanged name has no file yet, so the else branch runs with
			// no delete and creates the file.
			if(File.Exists(fileTobeSaved) && _lastName!=SelectedItem.Component.Name)
			{
				ConceptMessage.Show("Duplicate filename, the file " + ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension + " already exists, please choose a unique name.\nThe old name has been restore but the modifications are saved",
                    "Duplicate filename", MessageBoxButton.OK, MessageBoxImage.Exclamation);		
				// restore prev. ...name
				SelectedItem.Component.Name = _lastName;
				SelectedItem.Name = _lastName;
				SelectedItem.FullPath = ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension;
				ConceptComponent.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
				// The edits are kept under the old generated name, and the item is added to the
				// list in both branches.
				ExistingProjects.Add(SelectedItem);
			}
			else
			{
				// remove the previous file if the name has changed
				if(_lastName!=SelectedItem.Component.Name)
				{
					File.Delete(ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension);
				}
				//save new file
				SelectedItem.Name = SelectedItem.Component.Name;
				SelectedItem.FullPath = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
				ConceptComponent.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
				ExistingProjects.Add(SelectedItem);

				//Reselect the item to reload it
				var toBeClear = SelectedItem;
				// Reselecting through null runs the setter again so the manager receives the saved
				// component.
				SelectedItem = null;
				SelectedItem = toBeClear;
			}
			ProjectManager.DoAfterEdit();
		}

		#region CommandAddProject

		/// <summary>
		/// WpfCommand used to call the AddProject
		/// </summary>
		public WpfCommand CommandAddProject
		{
			get
			{
				// Each command is built once and kept; InvalidateRequerySuggested is called on
				// every get so WPF re-evaluates CanExecute.
				if (_commandAddProject == null)
				{
					_commandAddProject = new WpfCommand();
					_commandAddProject.Executed += delegate (object sender, EventArgs<object> e)
					{
						_lastSelected = SelectedItem;
						// The new item is selected before it belongs to ExistingProjects; it is
						// added only after editing, or on OK in the popup path.
						SelectedItem = AddProject();
						var created = SelectedItem;
						//If we want a popup, the button should be use inside a content control or will be the edition will not be displayed
						if (e.Value is Button)
						{
							var button = e.Value as Button;
							var popup = button.FindFirstAncestor<NotifiableContentControl>();
							if (popup != null)
								EditAfterAddProject(popup, created);
							else
							{
								EditProject(created);
								ExistingProjects.Add(created);
							}
						}
						else
						{
							EditProject(created);
							ExistingProjects.Add(created);
						}
					};
					_commandAddProject.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
					{
						// Setting Cancel to true disables the command.
						e.Cancel =  ProjectManager==null || !ProjectManager.CanAdd;
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandAddProject;
			}
		}

		#endregion

		#region CommandRemoveProject

		/// <summary>
		/// WpfCommand used to call the RemoveProj
		/// </summary>
		public WpfCommand CommandRemoveProject
		{
			get
			{
				if (_commandRemoveProject == null)
				{
					_commandRemoveProject = new WpfCommand();
					_commandRemoveProject.Executed += delegate
					{
						RemoveProject();
					};
					_commandRemoveProject.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
					{
						// Removal needs a selection and is blocked for the project that is
						// currently loaded.
						e.Cancel = ProjectManager == null || !ProjectManager.CanRemove || SelectedItem == null || 
							(ProjectManager.GetLoadedProject()!=null &&  SelectedItem.Name == ProjectManager.GetLoadedProject().Name);
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandRemoveProject;
			}
		}

		#endregion
		#region CommandLoadProject
		/// <summary>
		/// WpfCommand used to call the Load+ProjectWhatever
		/// </summary>
		public WpfCommand CommandLoadProject
		{
			get
			{
				if (_commandLoadProject == null)
				{
					_commandLoadProject = new WpfCommand();
					_commandLoadProject.Executed += delegate
					{
						LoadSelectedItem();
					};
					_commandLoadProject.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
					{
						//guard
						e.Cancel = ProjectManager == null || !ProjectManager.CanLoad
							//no loading if non selected or already have the selected project
							|| SelectedItem == null || (ProjectManager.GetLoadedProject() != null && SelectedItem.Name == ProjectManager.GetLoadedProject().Name) || SelectedItem.HasError;
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandLoadProject;
			}
		}

		/// <summary>
		/// Do the loading
		/// </summary>
		public void LoadSelectedItem()
		{
			if (SelectedItem != null)
			{
				// Once a component is loaded, its path is kept as LastFilename, rebuilt from the
				// loaded project's name.
				ProjectManager.SetLoadedComponent(SelectedItem.Component);
				//Saving last loaded project
				if (ProjectManager.GetLoadedProject() != null)
					ProjectManager.LastFilename = ProjectManager.Folder + "\\" +
																	ProjectManager.GetLoadedProject().Name + "." +
																	ProjectManager.FileExtension;

			}
		}
		#endregion

		#region CommandUnloadProject
		/// <summary>
		/// WpfCommand used to call the Unload+ProjectWhatever
		/// </summary>
		public WpfCommand CommandUnloadProject
		{
			get
			{
				if (_commandUnload == null)
				{
					_commandUnload = new WpfCommand();
					_commandUnload.Executed += delegate
					{
						ProjectManager.Unload();
					};
					_commandUnload.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
					{
						//guard
						e.Cancel = ProjectManager == null || !ProjectManager.CanUnload
							//no unloading if no selection or not loaded project
							|| (ProjectManager.GetLoadedProject() == null || SelectedItem == null)
							//you can only unload selected project
							|| (ProjectManager.GetLoadedProject() != null && SelectedItem.Name != ProjectManager.GetLoadedProject().Name);
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandUnload;
			}
		}
		#endregion

		public void EditSelectedItem()
		{
			// After any popup edit has stored _lastNotifiableContentControl, later edits reuse
			// that popup; before that, the modal path is used.
			if (_lastNotifiableContentControl != null)
			{
				EditProject(_lastNotifiableContentControl, SelectedItem);
			}
			else
				EditProject(SelectedItem);
		}

		#region CommandEditProject
		/// <summary>
		/// WpfCommand used to call the Edit+ProjectWhatever
		/// </summary>
		public WpfCommand CommandEditProject
		{
			get
			{
				if (_commandEditProject == null)
				{
					_commandEditProject = new WpfCommand();
					_commandEditProject.Executed += delegate(object sender, EventArgs<object> e)
					{
						//If we want a popup, the button or ItemsControl should be use inside a content control or will be the edition will not be displayed
						if (e.Value is Button || e.Value is ItemsControl)
						{
							// DoBeforeEdit runs only on the Button/ItemsControl path; there,
							// DoAfterEdit comes right after a modal edit, or from the callbacks in
							// a popup edit.
							ProjectManager.DoBeforeEdit();
							//Button or list item
							NotifiableContentControl popup = null;
							if (e.Value is Button)
							{
								var button = e.Value as Button;
								popup = button.FindFirstAncestor<NotifiableContentControl>();
							}
							else
							{
								var itemsControl = e.Value as ItemsControl;
								popup = itemsControl.FindFirstAncestor<NotifiableContentControl>();
							}
							if (popup != null)
								EditProject(popup, SelectedItem);
							else
							{
								EditProject(SelectedItem);
								ProjectManager.DoAfterEdit();
							}
						}
						else
							EditProject(SelectedItem);
					};
					_commandEditProject.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
					{
						//guard
						e.Cancel = ProjectManager == null || !ProjectManager.CanEdit
							//only if item selected
							|| SelectedItem == null || SelectedItem.Component == null 
							|| (ProjectManager.GetLoadedProject() != null && SelectedItem.Name == ProjectManager.GetLoadedProject().Name);
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandEditProject;
			}
		}
		#endregion

		#region CommandCloneProject
		/// <summary>
		/// WpfCommand used to call the Clone+ProjectWhatever
		/// </summary>
		public WpfCommand CommandCloneProject
		{
			get
			{
				if (_commandCloneProject == null)
				{
					_commandCloneProject = new WpfCommand();
					_commandCloneProject.Executed += delegate(object sender, EventArgs<object> e)
					{
						CloneProject();
					};
					_commandCloneProject.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
					{
						//guard
						e.Cancel = ProjectManager == null || !ProjectManager.CanClone
							//only if item selected
							|| SelectedItem == null;
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandCloneProject;
			}
		}
		#endregion
		#endregion

		#region Helpers
		private void ProjectList_Loaded(object sender, RoutedEventArgs e)
		{
			SelectCurrentElement();
			// If nothing was selected when the list appears, the first project is selected.
			if (SelectedItem==null && ExistingProjects.Count>0)
				SelectedItem = ExistingProjects.First();
		}
		#endregion
		#region Inner Classes
		/// <summary>
		/// Observabscollection used to create new project
		/// </summary>
		public class Projects : ObservableCollection<ProjectDisplayItemBase>
		{
			/// <summary>
			/// Builds an item with a unique name, its full path and a fresh component, but does not
			/// add it to this collection; ProjectManager must be set before this is called.
			/// </summary>
			internal ProjectDisplayItemBase AddNew(string folder,string baseName, string extension)
			{
				var added = new ProjectDisplayItemBase();
				added.Name = GenerateUniqueName(folder, baseName, extension);
				added.FullPath = folder + "\\" + added.Name + "." + extension;
				added.Component = ProjectManager.CreateComponent();
				added.Factory = ProjectManager.Factory;
				return added;
			}

			public ProjectManagerBase ProjectManager { get;set; }

			private void CheckFolderExistOrCreate(string folderPath)
			{
				if (!Directory.Exists(folderPath))
					Directory.CreateDirectory(folderPath);
			}

			//Create name that doesn't exist already 
			private string GenerateUniqueName(string folder, string baseName, string extension)
			{
				// Tries baseName first, then baseName_1, baseName_2 and so on; with Plan.prj and
				// Plan_1.prj present it returns Plan_2. Only files on disk are checked, not items
				// in the collection.
				CheckFolderExistOrCreate(folder);
				var potentialPath = folder+"\\"+baseName+"."+extension;
				var resName = baseName;
				var i = 1;
				while (File.Exists(potentialPath))
				{
					resName = baseName + "_" + i++;
					potentialPath = folder + "\\" + resName + "." + extension;
				}
				return resName;
			}
		}
		#endregion

		#region PropertyChanged
		//Every properties name should be placed in this section to ease renaming and reusing in xaml for binding
		#region Names
		public const string ProjectsColumnWidthPropertyName = "ProjectsColumnWidth";
		public const string SelectedItemPropertyName = "SelectedItem";
		public const string NewCommandMarginPropertyName = "NewCommandMargin";
		public const string CommandAddProjectPropertyName = "CommandAddProject";
		public const string CommandRemoveProjectPropertyName = "CommandRemoveProject";
		public const string CommandLoadProjectPropertyName = "CommandLoad";
		public const string CommandUnloadProjectPropertyName = "CommandUnloadProject";
		public const string CommandEditProjectPropertyName = "CommandEditProject";
		public const string CommandCloneProjectPropertyName = "CommandCloneProject";
		#endregion
		/// <summary>
		/// Event use to raise PropertyChanges notications
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Raises the event only when there are subscribers.
		/// </summary>
		private void DoPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
