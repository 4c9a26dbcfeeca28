/*
 * A WPF user control that lists the project files found in a manager's folder and drives creating,
 * cloning, editing, removing, loading and unloading them. Once DataContext becomes a
 * ProjectManagerBase, the control fills ExistingProjects from files carrying the manager's
 * extension, selects the first item, and listens to the manager's PropertyChanged, treating
 * property names such as "AddNewProject" or "RemoveProject" as requests. Setting SelectedItem
 * builds the item's component from its file on demand, records load errors, may dispose the
 * previous component, and reports the selection back to the manager. Edits run either modally or
 * inside a NotifiableContentControl whose OK/Cancel callbacks save, rename or restore the project,
 * using the fields _lastName, _lastSelected, _projectBeforeEdit and _lastNotifiableContentControl
 * to carry state from the start of an edit to its callback.
 */
using Concept.Utils;
using Concept.Utils.Wpf;
using Concept.Model;
using Concept.Model.Wpf;
using System.Collections.Specialized;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// Interaction logic for ProjectManagerViewUserControl.xaml
	/// </summary>
	public partial class ProjectManagerViewUserControl : UserControl, INotifyPropertyChanged
	{
		#region Constructors

		public ProjectManagerViewUserControl()
		{
			InitializeComponent();
			DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(ProjectManagerView_DataContextChanged);
			// The collection exists before any DataContext arrives, so the DataContextChanged
			// handler can attach its manager and change handler to it.
			ExistingProjects = new Projects();
		}

		/// <summary>
		/// Only a ProjectManagerBase DataContext is acted on; any other value leaves the current
		/// manager, list and subscriptions as they are.
		/// </summary>
		private void ProjectManagerView_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (DataContext is ProjectManagerBase)
			{
				ProjectManager = DataContext as ProjectManagerBase;
				ProjectManager.PropertyChanged += new PropertyChangedEventHandler(ProjectManager_PropertyChanged);
				// Projects.AddNew reads this ProjectManager, so it has to be set before any
				// project can be added.
				ExistingProjects.ProjectManager = ProjectManager;
				// Subscribing before FillProjectList means the fill's Clear and each Add are
				// mirrored into the manager's ExistingProjectsNames.
				ExistingProjects.CollectionChanged += new NotifyCollectionChangedEventHandler(ExistingProjects_CollectionChanged);

				FillProjectList();
				if (ExistingProjects.Count > 0)
				{
					// Assigning SelectedItem loads the first project's component from its file and
					// passes it to the manager through SetSelectedComponent.
					SelectedItem = ExistingProjects.First();

				}
				// Initialization runs only after the list is filled and a first item, if any, is
				// selected.
				ProjectManager.DoInitialization();
			}
		}

		/// <summary>
		/// Rebuilds the manager's name list from scratch on every change, so filling N files
		/// rebuilds it N+1 times (once for Clear, once per Add).
		/// </summary>
		private void ExistingProjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ProjectManager.ExistingProjectsNames.Clear();
			foreach (ProjectDisplayItemBase project in ExistingProjects)
			{
				ProjectManager.ExistingProjectsNames.Add(project.Name);
			}
		}

		/// <summary>
		/// Selects the first item whose name matches exactly (case-sensitive); when nothing
		/// matches, the current selection stays unchanged.
		/// </summary>
		private void SelectProject(string name)
		{
			foreach (ProjectDisplayItemBase project in ExistingProjects)
			{
				if (project.Name == name)
				{
					SelectedItem = project;
					return;
				}
			}
		}

		/// <summary>
		/// Property names raised by the manager act as commands to this view; any name not listed
		/// here is ignored.
		/// </summary>
		private void ProjectManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Folder":
					FillProjectList();
					break;

				case "SelectedProject":
					if (ProjectManager.GetSelectedProject() != null)
					{
						string ProjectName = ProjectManager.GetSelectedProject().Name;
						SelectProject(ProjectName);
					}
					break;

				case "ProjectList":
					FillProjectList();
					break;

				case "LoadSelectedItem":
					LoadSelectedItem();
					break;

				case "ReloadSelectedItem":
					// Setting null and then the same item again forces the SelectedItem setter to
					// run twice; under KeepingOpenChoices.Dispose the first pass disposes and
					// clears the component, so the second pass recreates it from its file.
					ProjectDisplayItemBase projectReload = SelectedItem;
					SelectedItem = null;
					SelectedItem = projectReload;
					break;

				case "SelectedProjectName":
					string name = ProjectManager.SelectedProjectName;
					SelectProject(name);
					break;

				case "AddNewProject":
					// The new project gets a name not yet taken on disk, is saved before being
					// listed, and is not selected.
					ProjectDisplayItemBase newProject = AddProject();
					ConceptElement.SaveObjectToFile(newProject.Component, ProjectManager.Folder + "\\" + newProject.Name + "." + ProjectManager.FileExtension);
					ExistingProjects.Add(newProject);
					break;

				case "CloneProject":
					CloneProject();
					break;

				case "RemoveProject":
					RemoveProject();
					break;
			}
		}

		/// <summary>
		/// Built from the folder, the item name and the extension with a backslash separator, e.g.
		/// folder D, name A, extension prj gives D\A.prj; null when nothing is selected.
		/// </summary>
		public string SelectedCompletePath
		{
			get
			{
				if (SelectedItem != null)
				{
					return (ProjectManager.Folder + "\\" + this.SelectedItem.Name + "." + ProjectManager.FileExtension);
				}
				else
				{
					return (null);
				}
			}
		}
		#endregion

		#region Method

		private void CheckFolderExistOrCreate(string folderPath)
		{
			if (!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}
		}

		/// <summary>
		/// Discards all items and rebuilds the list from files matching "*." plus the extension,
		/// creating the folder first if it is missing. Each item is named after its file without
		/// the extension. Only the project the manager currently has loaded reuses its live
		/// component; every other item starts with no component and is loaded from its file when
		/// selected. SelectedItem is not reset by the Clear.
		/// </summary>
		public void FillProjectList()
		{
			ExistingProjects.Clear();
			CheckFolderExistOrCreate(ProjectManager.Folder);
			DirectoryInfo directory = new DirectoryInfo(ProjectManager.Folder);

			foreach (FileInfo fileInfo in directory.GetFiles("*." + ProjectManager.FileExtension))
			{
				ProjectDisplayItemBase projectDisplayItem = new ProjectDisplayItemBase();
				projectDisplayItem.Name = System.IO.Path.GetFileNameWithoutExtension(fileInfo.FullName);
				projectDisplayItem.FullPath = fileInfo.FullName;
				projectDisplayItem.KeepOpenChoice = ProjectManager.KeepOpenChoice;
				projectDisplayItem.Factory = ProjectManager.Factory;
				if (ProjectManager.GetLoadedProject() != null)
				{
					if (ProjectManager.GetLoadedProject().Name == projectDisplayItem.Name)
					{
						projectDisplayItem.Component = ProjectManager.GetLoadedProject();
					}
				}
				ExistingProjects.Add(projectDisplayItem);
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Key prefix for stored user options; its trailing space separates it from the manager
		/// name in keys such as prefix + name + "ProjectsColumnWidth".
		/// </summary>
		public const string PuoEntry = "Concept.Components.Wpf.ProjectManagerView ";

		public const string ProjectsColumnWidthPropertyName = "ProjectsColumnWidth";
		/// <summary>
		/// Persisted per manager name. With no stored value the width defaults to max((ActualWidth
		/// - 20) / 2, 400): an ActualWidth of 1000 gives 490, and 600 gives 290, raised to 400.
		/// </summary>
		public double ProjectsColumnWidth
		{
			get
			{
				if (DataContext != null)
				{
					return UserPreference.UserOptions.ReadDouble(PuoEntry + ((ProjectManagerBase)DataContext).Name + ProjectsColumnWidthPropertyName, Math.Max((ActualWidth - 20) / 2, 400), null);
				}
				else
				{
					return Math.Max((ActualWidth - 20) / 2, 400);
				}
			}
			set
			{
				// Only widths under the Instance element's ActualWidth minus 120 are stored and
				// announced; with ActualWidth 1000, values of 880 or more are dropped silently.
				// The setter casts DataContext, so it expects a manager to be present.
				if (value < Instance.ActualWidth - 120)
				{
					UserPreference.UserOptions.WriteDouble(PuoEntry + ((ProjectManagerBase)DataContext).Name + ProjectsColumnWidthPropertyName, value);
					DoPropertyChanged(ProjectsColumnWidthPropertyName);
				}
			}
		}

		public Projects ExistingProjects { get; set; }

		public ProjectManagerBase ProjectManager { get; set; }


		public const string SelectedItemPropertyName = "SelectedItem";
		private ProjectDisplayItemBase _selectedItem;
		/// <summary>
		/// Assigning the same item does nothing. Under KeepingOpenChoices.Dispose the outgoing
		/// component is disposed and cleared, so that project reloads from its file next time. The
		/// incoming item is built from its file only if it is not marked loaded or has an error,
		/// and only if its component is missing or faulty. The manager is always told the new
		/// selection, null included. ProjectManager must be set before any assignment.
		/// </summary>
		public ProjectDisplayItemBase SelectedItem
		{
			get { return _selectedItem; }

			set
			{
				if (_selectedItem != value)
				{
					if (ProjectManager.KeepOpenChoice == KeepingOpenChoices.Dispose)
					{
						if (_selectedItem != null)
						{
							if (_selectedItem.Component != null)
							{
								_selectedItem.Component.Dispose(true);
							}
							_selectedItem.Component = null;
						}
					}

					_selectedItem = value;
					if (_selectedItem != null)
					{
						if (!_selectedItem.IsLoaded || _selectedItem.HasError)
						{
							MessageCollection messages = new MessageCollection();
							// An existing healthy component, such as a fresh one from AddProject,
							// is kept rather than read from a file that may not exist yet.
							if (_selectedItem.Component == null || _selectedItem.HasError)
							{
								_selectedItem.Component = ProjectManager.CreateComponentFromFile(_selectedItem.FullPath, messages);

								// Any message from the load counts as an error; the item keeps
								// both the component and the messages so the error can be shown.
								if (messages.Count > 0)
								{
									_selectedItem.HasError = true;
									_selectedItem.ErrorsMessages = messages;
								}
								else
								{
									_selectedItem.HasError = false;
									_selectedItem.ErrorsMessages = null;
								}
							}

							// IsLoaded is set only under YesButNotClickable, so under that choice
							// later selections skip the load checks entirely.
							if (ProjectManager.KeepOpenChoice == KeepingOpenChoices.YesButNotClickable)
							{
								_selectedItem.IsLoaded = true;
							}
						}
					}

					if (_selectedItem != null)
					{
						ProjectManager.SetSelectedComponent(_selectedItem.Component);
					}
					else
					{
						ProjectManager.SetSelectedComponent(null);
					}

					DoPropertyChanged(SelectedItemPropertyName);
				}
			}
		}


		public const string NewCommandMarginPropertyName = "NewCommandMargin";


		private double _newCommandMargin = 0;
		/// <summary>
		/// Moves the ItemsControlCommands element down by setting its top margin directly, besides
		/// raising the change notification.
		/// </summary>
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
					ItemsControlCommands.Margin = new Thickness(0, value, 0, 0);
					DoPropertyChanged(NewCommandMarginPropertyName);
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// ActualWidth is known only once the control has loaded, so the width binding is prompted
		/// here to reread its computed default.
		/// </summary>
		private void Instance_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			DoPropertyChanged(ProjectsColumnWidthPropertyName);
		}

		private void SelectCurrentElement()
		{
		}

		/// <summary>
		/// SelectCurrentElement has an empty body; the fallback selects the first project when none
		/// is selected yet.
		/// </summary>
		private void ProjectList_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			SelectCurrentElement();
			if (SelectedItem == null && ExistingProjects.Count > 0)
			{
				SelectedItem = ExistingProjects.First();
			}
		}

		/// <summary>
		/// Requires a selected item. The copy gets a fresh unique name from AddProject, receives
		/// the source content through CopyFrom, is saved and listed, and becomes the selection,
		/// with the previous one kept in _lastSelected.
		/// </summary>
		private void CloneProject()
		{
			ConceptComponent originalObject = ProjectManager.CastComponent(SelectedItem.Component);
			ProjectDisplayItemBase newProject = AddProject();
			newProject.Component.CopyFrom(originalObject);
			ConceptElement.SaveObjectToFile(newProject.Component, ProjectManager.Folder + "\\" + newProject.Name + "." + ProjectManager.FileExtension);
			ExistingProjects.Add(newProject);

			_lastSelected = SelectedItem;
			SelectedItem = newProject;
		}

		/// <summary>
		/// The returned item is not added to ExistingProjects; every caller adds it itself. The
		/// name is unique only against files already on disk.
		/// </summary>
		private ProjectDisplayItemBase AddProject()
		{
			ProjectDisplayItemBase newProject = ExistingProjects.AddNew(ProjectManager.Folder, ProjectManager.Name, ProjectManager.FileExtension);
			newProject.KeepOpenChoice = ProjectManager.KeepOpenChoice;

			return newProject;
		}

		/// <summary>
		/// After confirmation, deletes the file and removes the item, then selects the item that
		/// moved into the same index, else the one before it, else nothing. With 3 items, removing
		/// index 2 leaves 2 items, so index 1 is chosen; removing the only item selects null. The
		/// removed item is still the current selection at that point, so under Dispose its
		/// component is disposed.
		/// </summary>
		private void RemoveProject()
		{
			if (ConceptMessage.ShowWarning(Intl.Format("Concept.Components.Wpf.ProjectManager.DeleteValidationMessage", "Do you really want to delete {0} ?", new object[] { SelectedItem.Name }), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				File.Delete(SelectedCompletePath);

				int index = ExistingProjects.IndexOf(SelectedItem);
				ExistingProjects.Remove(SelectedItem);

				if (index < ExistingProjects.Count && index > -1)
				{
					SelectedItem = ExistingProjects.ElementAt(index);
				}
				else
				{
					if (index > 0)
					{
						SelectedItem = ExistingProjects.ElementAt(index - 1);
					}
					else
					{
						SelectedItem = null;
					}
				}
			}
		}

		/// <summary>
		/// Modal edit: after the view closes, a changed item Name deletes the old file, then the
		/// component is saved under the current name.
		/// </summary>
		private void EditProject(ProjectDisplayItemBase itemToEdit)
		{
			if (itemToEdit != null)
			{
				string OldName = itemToEdit.Name;
				ModalHelper.Show(ConceptModelWpfUtils.GetView(itemToEdit.Component));
				if (OldName != itemToEdit.Name)
				{
					File.Delete(ProjectManager.Folder + "\\" + OldName + "." + ProjectManager.FileExtension);
				}
				ConceptElement.SaveObjectToFile(itemToEdit.Component, ProjectManager.Folder + "\\" + itemToEdit.Name + "." + ProjectManager.FileExtension);
			}
		}

		/// <summary>
		/// Inline edit: Show returns at once, and completion is handled by the OK or Cancel
		/// callback subscribed here. _lastName records the component name so the OK handler can
		/// detect a rename.
		/// </summary>
		private void EditProject(NotifiableContentControl notifiableContentControl, ProjectDisplayItemBase itemToEdit)
		{
			if (itemToEdit != null)
			{
				if (itemToEdit.Component != null)
				{
					_lastName = itemToEdit.Component.Name;
				}
				else
				{
					_lastName = "";
				}
				// The "Editor" view is preferred, but when the generic default editor comes back,
				// the ordinary view is used instead.
				FrameworkElement view = ConceptModelWpfUtils.GetView(itemToEdit.Component, "Editor");
				if (view is ConceptElementDefaultEditor)
				{
					view = ConceptModelWpfUtils.GetView(itemToEdit.Component);
				}
				notifiableContentControl.OkCallBack += NotifiableContentControl_OkCallBack;
				notifiableContentControl.CancelCallBack += NotifiableContentControl_CancelCallBack;
				// Snapshot of the content before editing, copied back into the component if the
				// edit is cancelled.
				_projectBeforeEdit = ProjectManager.CreateComponent();
				_projectBeforeEdit.CopyFrom(itemToEdit.Component);
				_lastNotifiableContentControl = notifiableContentControl;
				notifiableContentControl.Show(view, true, true);
			}
		}
		/// <summary>
		/// Inline edit of an item not yet listed; _lastName is its generated name. No snapshot is
		/// taken because cancelling discards the item and reselects _lastSelected.
		/// </summary>
		private void EditAfterAddProject(NotifiableContentControl notifiableContentControl, ProjectDisplayItemBase itemToEdit)
		{
			if (itemToEdit != null)
			{
				_lastName = itemToEdit.Name;
				FrameworkElement view = ConceptModelWpfUtils.GetView(itemToEdit.Component, "Editor");
				if (view is ConceptElementDefaultEditor)
				{
					view = ConceptModelWpfUtils.GetView(itemToEdit.Component);
				}
				notifiableContentControl.OkCallBack += NotifiableContentControl_OkAddCallBack;
				notifiableContentControl.CancelCallBack += NotifiableContentControl_CancelAfterAddCallBack;
				_lastNotifiableContentControl = notifiableContentControl;
				notifiableContentControl.Show(view, true, true);
			}
		}

		/// <summary>
		/// Assumes SelectedItem is still the edited item. Unsubscribing both callbacks stops a
		/// later edit in the same control from firing these handlers again.
		/// </summary>
		void NotifiableContentControl_CancelCallBack(object sender, EventArgs e)
		{
			SelectedItem.Component.CopyFrom(_projectBeforeEdit);
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelCallBack;
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkCallBack;

			ProjectManager.DoAfterEdit(SelectedItem.Component, true);
			ProjectManager.SetComponentInEdition(null);
		}

		/// <summary>
		/// The added item was never written to disk or listed, so reselecting the previous item is
		/// enough to discard it; null then _lastSelected forces the setter to run even when they
		/// are equal. _lastSelected may be null, hence the null-conditional.
		/// </summary>
		void NotifiableContentControl_CancelAfterAddCallBack(object sender, EventArgs e)
		{
			SelectedItem = null;
			SelectedItem = _lastSelected;
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelAfterAddCallBack;
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkAddCallBack;

			ProjectManager.DoAfterEdit(SelectedItem?.Component, true);
			ProjectManager.SetComponentInEdition(null);
		}

		/// <summary>
		/// Rename handling: if the name changed and a file already has the new name, the old name
		/// is restored and the content saved under it. Otherwise the old file is deleted on a
		/// rename and the content saved under the new name. With _lastName A and new name B: if B
		/// exists, A is kept; if not, A's file is deleted and B's file written.
		/// </summary>
		void NotifiableContentControl_OkCallBack(object sender, EventArgs e)
		{
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkCallBack;
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelCallBack;

			if (File.Exists(ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension) && _lastName != SelectedItem.Component.Name)
			{
				ConceptMessage.Show("Duplicate filename, the file " + ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension + " already exists, please choose a unique name.", "Duplicate filename", MessageBoxButton.OK, MessageBoxImage.Warning);
				SelectedItem.Component.Name = _lastName;
				SelectedItem.Name = _lastName;
				SelectedItem.FullPath = ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension;
				ConceptElement.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
			}
			else
			{
				if (_lastName != SelectedItem.Component.Name)
				{
					File.Delete(ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension);
				}
				SelectedItem.Name = SelectedItem.Component.Name;
				SelectedItem.FullPath = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
				ConceptElement.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
			}
			// The component was just saved from memory, so any earlier load error no longer
			// applies.
			SelectedItem.HasError = false;
			SelectedItem.ErrorsMessages = null;

			ProjectManager.DoAfterEdit(SelectedItem.Component, false);
			ProjectManager.SetComponentInEdition(null);
		}

		/// <summary>
		/// This is the OK handler for a project that is not yet in ExistingProjects. The new item
		/// is listed either way, under its old name when another file already has the new one.
		/// </summary>
		void NotifiableContentControl_OkAddCallBack(object sender, EventArgs e)
		{
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkAddCallBack;
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelAfterAddCallBack;

			if (File.Exists(ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension) && _lastName != SelectedItem.Component.Name)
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
				// For a new item the old-named file was never written; File.Delete does not throw
				// when the file is absent.
				if (_lastName != SelectedItem.Component.Name)
				{
					File.Delete(ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension);
				}
				SelectedItem.Name = SelectedItem.Component.Name;
				SelectedItem.FullPath = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
				ConceptElement.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
				ExistingProjects.Add(SelectedItem);
				// Reselecting refreshes the selection; under Dispose it disposes the component and
				// reloads it from the file just saved.
				ProjectDisplayItemBase item = SelectedItem;
				SelectedItem = null;
				SelectedItem = item;
			}
			ProjectManager.DoAfterEdit(SelectedItem.Component, false);
			ProjectManager.SetComponentInEdition(null);
		}
		#endregion

		#region Commands

		public const string CommandAddProjectPropertyName = "CommandAddProject";
		private WpfCommand _commandAddProject;
		/// <summary>
		/// Built on first access. Every getter call asks WPF to re-query CanExecute, so the enable
		/// state follows the latest selection and manager state.
		/// </summary>
		public WpfCommand CommandAddProject
		{
			get
			{
				if (_commandAddProject == null)
				{
					_commandAddProject = new WpfCommand();

					_commandAddProject.Executed += delegate (object sender, EventArgs<object> e)
					{
						// The previous selection is kept so a cancelled inline add can return to
						// it. Selecting the new item keeps its fresh component because its
						// component exists and has no error.
						_lastSelected = SelectedItem;
						SelectedItem = AddProject();
						ProjectDisplayItemBase item = SelectedItem;
						if (e.Value is Button)
						{
							// A Button inside a NotifiableContentControl edits inline, and the
							// item is listed on OK. In every other case the edit is modal and the
							// item is listed afterwards whatever the outcome.
							NotifiableContentControl ncc = VisualTreeHelpers.FindFirstAncestor<NotifiableContentControl>(e.Value as Button);
							if (ncc != null)
							{
								EditAfterAddProject(ncc, item);
							}
							else
							{
								EditProject(item);
								ExistingProjects.Add(item);
							}
						}
						else
						{
							EditProject(item);
							ExistingProjects.Add(item);
						}

					};

					_commandAddProject.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
					{
						e.Cancel = ProjectManager == null || !ProjectManager.CanAdd;
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandAddProject;
			}
		}

		public const string CommandRemoveProjectPropertyName = "CommandRemoveProject";
		private WpfCommand _commandRemoveProject;
		public WpfCommand CommandRemoveProject
		{
			get
			{
				if (_commandRemoveProject == null)
				{
					_commandRemoveProject = new WpfCommand();

					_commandRemoveProject.Executed += delegate (object sender, EventArgs<object> e)
					{
						RemoveProject();
					};

					_commandRemoveProject.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
					{
						// Removal is blocked for the project the manager has loaded, matched by
						// name.
						e.Cancel = ProjectManager == null
							|| !ProjectManager.CanRemove
							|| SelectedItem == null
							|| (ProjectManager.GetLoadedProject() != null
								&& SelectedItem.Name == ProjectManager.GetLoadedProject().Name);
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandRemoveProject;
			}
		}

		public const string CommandLoadProjectPropertyName = "CommandLoad";
		private WpfCommand _commandLoadProject;
		public WpfCommand CommandLoadProject
		{
			get
			{
				if (_commandLoadProject == null)
				{
					_commandLoadProject = new WpfCommand();

					_commandLoadProject.Executed += delegate (object sender, EventArgs<object> e)
					{
						LoadSelectedItem();
					};

					_commandLoadProject.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
					{
						// Loading is also blocked when the selected item failed to load from its
						// file.
						e.Cancel = ProjectManager == null
							|| !ProjectManager.CanLoad
							|| SelectedItem == null
							|| (ProjectManager.GetLoadedProject() != null
								&& SelectedItem.Name == ProjectManager.GetLoadedProject().Name)
							|| SelectedItem.HasError;
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandLoadProject;
			}
		}

		/// <summary>
		/// After handing the component to the manager, records the loaded project's path as
		/// LastFilename, built in the same way as SelectedCompletePath.
		/// </summary>
		public void LoadSelectedItem()
		{
			if (SelectedItem != null)
			{
				ProjectManager.SetLoadedComponent(SelectedItem.Component);
				if (ProjectManager.GetLoadedProject() != null)
				{
					ProjectManager.LastFilename = ProjectManager.Folder + "\\" + ProjectManager.GetLoadedProject().Name + "." + ProjectManager.FileExtension;
				}
			}

		}

		public const string CommandUnloadProjectPropertyName = "CommandUnloadProject";
		private WpfCommand _commandUnload;
		public WpfCommand CommandUnloadProject
		{
			get
			{
				if (_commandUnload == null)
				{
					_commandUnload = new WpfCommand();

					_commandUnload.Executed += delegate (object sender, EventArgs<object> e)
					{
						ProjectManager.Unload();
					};

					_commandUnload.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
					{
						// Unloading is enabled only when a project is loaded and the selected item
						// carries the same name.
						e.Cancel = ProjectManager == null
							|| !ProjectManager.CanUnload
							|| (ProjectManager.GetLoadedProject() == null)
							|| (SelectedItem == null)
							|| (ProjectManager.GetLoadedProject() != null
								&& SelectedItem.Name != ProjectManager.GetLoadedProject().Name);
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandUnload;
			}
		}
		/// <summary>
		/// Uses the last NotifiableContentControl an edit ran in, if any; otherwise edits modally.
		/// </summary>
		public void EditSelectedItem()
		{
			if (_lastNotifiableContentControl != null)
			{
				EditProject(_lastNotifiableContentControl, SelectedItem);
			}
			else
			{
				EditProject(SelectedItem);
			}
		}
		public const string CommandEditProjectPropertyName = "CommandEditProject";
		private WpfCommand _commandEditProject;
		public WpfCommand CommandEditProject
		{
			get
			{
				if (_commandEditProject == null)
				{
					_commandEditProject = new WpfCommand();
					_commandEditProject.Executed += delegate (object sender, EventArgs<object> e)
					{
						// For Button or ItemsControl parameters, the manager is told before the
						// edit starts. On the inline path the OK/Cancel callbacks call DoAfterEdit
						// and clear the component in edition; on the modal path these run right
						// after the modal closes. Other parameters edit modally without either
						// hook.
						if (e.Value is Button || e.Value is ItemsControl)
						{
							ProjectManager.SetComponentInEdition(SelectedItem.Component);
							ProjectManager.DoBeforeEdit(SelectedItem.Component);
							NotifiableContentControl ncc = null;
							if (e.Value is Button)
							{
								ncc = VisualTreeHelpers.FindFirstAncestor<NotifiableContentControl>(e.Value as Button);
							}
							else
							{
								ncc = VisualTreeHelpers.FindFirstAncestor<NotifiableContentControl>(e.Value as ItemsControl);
							}
							if (ncc != null)
							{
								EditProject(ncc, SelectedItem);
							}
							else
							{
								EditProject(SelectedItem);
								ProjectManager.DoAfterEdit(SelectedItem.Component, false);
								ProjectManager.SetComponentInEdition(null);
							}
						}
						else
						{
							EditProject(SelectedItem);
						}
					};

					_commandEditProject.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
					{
						// Editing needs a loaded component and is blocked for the project the
						// manager currently has loaded.
						e.Cancel = ProjectManager == null
							|| !ProjectManager.CanEdit
							|| SelectedItem == null ||
							SelectedItem.Component == null ||
							(ProjectManager.GetLoadedProject() != null
								&& SelectedItem.Name == ProjectManager.GetLoadedProject().Name);
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandEditProject;
			}
		}

		public const string CommandCloneProjectPropertyName = "CommandCloneProject";
		private WpfCommand _commandCloneProject;
		public WpfCommand CommandCloneProject
		{
			get
			{
				if (_commandCloneProject == null)
				{
					_commandCloneProject = new WpfCommand();
					_commandCloneProject.Executed += delegate (object sender, EventArgs<object> e)
					{
						CloneProject();
					};

					_commandCloneProject.CanExecuteChecking += delegate (object sender, CancelEventArgs<object> e)
					{
						// Cloning needs only a selection; unlike edit or remove, the loaded
						// project may be cloned.
						e.Cancel = ProjectManager == null
							|| !ProjectManager.CanClone
							|| SelectedItem == null;
					};
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandCloneProject;
			}
		}

		#endregion

		#region events

		/// <summary>
		/// Name before the edit, used by the OK handlers to detect a rename and pick the file to
		/// delete or restore.
		/// </summary>
		private string _lastName;
		/// <summary>
		/// Control of the latest inline edit; the callbacks unsubscribe through it, and
		/// EditSelectedItem reuses it.
		/// </summary>
		private NotifiableContentControl _lastNotifiableContentControl;
		/// <summary>
		/// Selection before an add or clone, restored when an inline add is cancelled.
		/// </summary>
		ProjectDisplayItemBase _lastSelected;

		/// <summary>
		/// Copy of the component taken when an inline edit starts, used only by the cancel handler.
		/// </summary>
		private ConceptComponent _projectBeforeEdit;
		#endregion

		#region INotifyPropertyChanged Members 

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged only when there are subscribers.
		/// </summary>
		private void DoPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		/// <summary>
		/// Observable so the UI and ExistingProjects_CollectionChanged see every add and remove.
		/// Its ProjectManager must be assigned before AddNew, which creates components through it.
		/// </summary>
		public class Projects : ObservableCollection<ProjectDisplayItemBase>
		{
			internal ProjectDisplayItemBase AddNew(string folder, string baseName, string extension)
			{
				ProjectDisplayItemBase newProject = new ProjectDisplayItemBase();
				newProject.Name = GenerateUniqueName(folder, baseName, extension);

				newProject.FullPath = folder + "\\" + newProject.Name + "." + extension;
				newProject.Component = ProjectManager.CreateComponent();
				newProject.Factory = ProjectManager.Factory;

				return newProject;
			}

			public ProjectManagerBase ProjectManager { get; set; }


			private void CheckFolderExistOrCreate(string folderPath)
			{
				if (!Directory.Exists(folderPath))
				{
					Directory.CreateDirectory(folderPath);
				}
			}

			/// <summary>
			/// Ensures the folder exists, then tries the base name and then base_1, base_2 and so
			/// on until no file has that name. With Proj.ext and Proj_1.ext present, it returns
			/// Proj_2.
			/// </summary>
			private string GenerateUniqueName(string folder, string baseName, string extension)
			{
				CheckFolderExistOrCreate(folder);

				string completePath = folder + "\\" + baseName + "." + extension;
				string testName = baseName;
				int num = 1;

				while (File.Exists(completePath))
				{
					testName = baseName + "_" + (num++);
					completePath = folder + "\\" + testName + "." + extension;
				}
				return testName;
			}

		}

	}
}
