/*
 * Presents the project files found in the manager's folder as a selectable list and runs add,
 * clone, remove, edit, load and unload against the ProjectManagerBase taken from DataContext. Each
 * file with the manager's extension becomes a ProjectDisplayItemBase in ExistingProjects. The
 * SelectedItem setter reads the item's component from disk when needed, reports it to the manager
 * and may dispose the component it leaves. The view calls the manager's DoBefore/DoAfter hooks
 * around each command. In turn, the manager drives the view by raising PropertyChanged with action
 * names. Edits run in a modal dialog or inside an enclosing NotifiableContentControl, with
 * _lastName, _projectBeforeEdit, _lastSelected, _lastNotifiableContentControl and
 * _lastWizardControl carrying state from the start of an edit to its OK, cancel or wizard-exit
 * callback.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;

using Concept.Model.Wpf;
using Concept.Utils;
using Concept.Utils.UserPreference;
using Concept.Utils.Wpf;
using Concept.Model;

namespace Concept.Components.Wpf
{
	/// <summary>
	/// The template may supply an ItemsControl named ItemsControlCommands, whose top margin follows
	/// NewCommandMargin, and one named ProjectList, whose Loaded event picks a first selection;
	/// both parts are optional.
	/// </summary>
	[TemplatePart(Name = PartItemsControlCommandsName, Type = typeof(ItemsControl))]
	[TemplatePart(Name = PartProjectListName, Type = typeof(ItemsControl))]
	public class ProjectManagerView : NavigationControlItem
	{
		/// <summary>
		/// Prefix of the user-option key for the column width; the manager's Name and
		/// ProjectsColumnWidthPropertyName are appended, so each manager name keeps its own stored
		/// width.
		/// </summary>
		public const string PuoEntry = "Concept.Components.Wpf.ProjectManagerView ";
		private const string PartItemsControlCommandsName = "ItemsControlCommands";

		private const string PartProjectListName = "ProjectList";

		public const string ProjectsColumnWidthPropertyName = "ProjectsColumnWidth";
		public const string SelectedItemPropertyName = "SelectedItem";
		/// <summary>
		/// Backing field of SelectedItem; assign through the property so component loading,
		/// disposal and manager notification take place.
		/// </summary>
		private ProjectDisplayItemBase _selectedItem;
		private ProjectDisplayItemBase _previousSelectedItem; 

		public const string NewCommandMarginPropertyName = "NewCommandMargin";
		private double _newCommandMargin;

		private ItemsControl _itemsControlCommands;
		private ItemsControl _displayList;

		public const string CommandAddProjectPropertyName = "CommandAddProject";
		private WpfCommand _commandAddProject;

		public const string CommandRemoveProjectPropertyName = "CommandRemoveProject";
		private WpfCommand _commandRemoveProject;

		public const string CommandLoadProjectPropertyName = "CommandLoad";
		private WpfCommand _commandLoadProject;

		public const string CommandUnloadProjectPropertyName = "CommandUnloadProject";
		private WpfCommand _commandUnload;

		public const string CommandEditProjectPropertyName = "CommandEditProject";
		private WpfCommand _commandEditProject;

		public const string CommandCloneProjectPropertyName = "CommandCloneProject";
		private WpfCommand _commandCloneProject;

		// Permet de ne pas perdre le nom lorsque le composant edité est supprimé, puis ajouté (edition) ou non (clone)
		private string _lastName;

		// Permet de ne pas perdre le NCC lorsqu'il a été ajouté au moment du démarrage d'une edition à l'ajout d'un compopsant.
		private NotifiableContentControl _lastNotifiableContentControl;

		// Pour memoriser le dernier view edité par un wizard
		private WizardControl _lastWizardControl;

		// Permet de ne pas perdre l'element selectioné lors des annulation d'ajout
		private ProjectDisplayItemBase _lastSelected;
		/// <summary>
		/// Snapshot of the component taken when an inline edit starts; cancel copies it back, and
		/// the commit and restore paths dispose it and reset it to null.
		/// </summary>
		private ConceptComponent _projectBeforeEdit;
		/// <summary>
		/// Makes the control look up its default style by its own type, so a theme style for
		/// ProjectManagerView supplies the template.
		/// </summary>
		static ProjectManagerView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ProjectManagerView), new FrameworkPropertyMetadata(typeof(ProjectManagerView)));

		}

		/// <summary>
		/// ExistingProjects starts empty and without a manager until DataContextChanged binds one;
		/// the column width is announced again on Loaded.
		/// </summary>
		public ProjectManagerView()
		{
			Loaded += Instance_Loaded;
			DataContextChanged += ProjectManagerView_DataContextChanged;
			ExistingProjects = new Projects();
		}

      

        #region Navigation

        public override IntlText NavigationMenuTitle
        {
            // A new localized text is built on each read, keyed by the type's full name plus
            // .Manager, with Manage as fallback.
            get { return new IntlText(typeof(ProjectManagerView).FullName + ".Manager", "Manage"); }
        }

        public override IntlText NavigationMenuCategory
        {
            get { return NavigationControl.CategoryGeneral; }
        }

        #endregion

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Template parts are fetched with as-casts, so a missing or differently typed part
			// leaves the field null and is tolerated.
			_itemsControlCommands = GetTemplateChild(PartItemsControlCommandsName) as ItemsControl;
			_displayList = GetTemplateChild(PartProjectListName) as ItemsControl;
			if (_displayList != null)
			{
				_displayList.Loaded += ProjectList_Loaded;
			}
		}

		private void ProjectManagerView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Detach from the manager being replaced first so its events no longer reach this
			// view; on the first change ProjectManager is still null.
			if (ProjectManager != null)
			{
				ProjectManager.PropertyChanged -= ProjectManager_PropertyChanged;
				ProjectManager.BeforeUnload -= ProjectManager_BeforeUnload;
				ExistingProjects.CollectionChanged -= ExistingProjects_CollectionChanged;
			}
			// If the new DataContext is not a ProjectManagerBase, nothing is attached and
			// ProjectManager keeps the old instance with its handlers removed.
			if (DataContext is ProjectManagerBase)
			{
				ProjectManager = DataContext as ProjectManagerBase;
				ProjectManager.PropertyChanged += ProjectManager_PropertyChanged;
				ProjectManager.BeforeUnload += ProjectManager_BeforeUnload;
				// The collection needs the manager before the component-creating AddNew is called.
				ExistingProjects.ProjectManager = ProjectManager;
				ExistingProjects.CollectionChanged += ExistingProjects_CollectionChanged;
				// When files exist, the first one is selected and reported to the manager before
				// DoInitialization runs; the handlers attached above receive any notifications it
				// raises.
				FillProjectList();

				if (ExistingProjects.Count > 0)
				{
					SelectedItem = ExistingProjects.First();
				}
			
				ProjectManager.DoInitialization();
			}
		}


		/// <summary>
		/// When the component about to be unloaded belongs to an item other than the selection,
		/// that item's Component is cleared so selecting it later reloads it from its file; the
		/// selected item keeps its instance. Other argument types are ignored, and the handler
		/// always returns true.
		/// </summary>
		private bool ProjectManager_BeforeUnload(object instance, EventArgs args)
		{
				if (args is EventArgs<ConceptComponent>)
				{
					if (SelectedItem == null || ((EventArgs<ConceptComponent>)args).Value != SelectedItem.Component)
					{
						foreach (ProjectDisplayItemBase item in ExistingProjects)
						{
							if (item.Component == ((EventArgs<ConceptComponent>)args).Value)
							{
								item.Component = null;
								break;
							}
						}
					}
				}

		
			return true;
		}

		/// <summary>
		/// Rebuilds the manager's ExistingProjectsNames from scratch on every change, in collection
		/// order, so it follows adds, removes and the Clear done by FillProjectList.
		/// </summary>
		private void ExistingProjects_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ProjectManager.ExistingProjectsNames.Clear();
			foreach (ProjectDisplayItemBase item in ExistingProjects)
			{
				ProjectManager.ExistingProjectsNames.Add(item.Name);
			}
		}

		/// <summary>
		/// Selects the first item whose Name is equal by an ordinal, case-sensitive comparison;
		/// when none matches, the selection stays as it is.
		/// </summary>
		private void SelectProject(string name)
		{
			foreach (ProjectDisplayItemBase item in ExistingProjects)
			{
				if (item.Name == name)
				{
					SelectedItem = item;
					return;
				}
			}
		}

		/// <summary>
		/// The manager uses PropertyChanged as a command channel; each recognised name is tested
		/// separately and triggers its own action here.
		/// </summary>
		private void ProjectManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Folder")
			{
				FillProjectList();
			}
			// SelectedProject only moves the selection when a name is set, whereas
			// SelectedProjectName below also clears it when the name is null or empty.
			if (e.PropertyName == "SelectedProject")
			{
				string result = ProjectManager.SelectedProjectName;
				if (!String.IsNullOrEmpty(result))
				{
					SelectProject(result);
				}
			}
			if (e.PropertyName == "SelectedProjectName")
			{
				string result = ProjectManager.SelectedProjectName;
				if (!String.IsNullOrEmpty(result))
				{
					SelectProject(result);
				}
				else { SelectedItem = null; }
			}

			if (e.PropertyName == "ProjectList")
			{
				FillProjectList();
			}

			if (e.PropertyName == "LoadSelectedItem")
			{
				LoadSelectedItem();

			}
			// Setting null and then the same item makes the setter run twice; see ForceRefreshView
			// for what that does.
			if (e.PropertyName == "ReloadSelectedItem")
			{

				ProjectDisplayItemBase previous = SelectedItem;
				SelectedItem = null;
				SelectedItem = previous;
			}
			// Adds a project without an editor: the new item is saved at once under its generated
			// unique name and appended, but the selection does not move to it.
			if (e.PropertyName == "AddNewProject")
			{
				ProjectDisplayItemBase newItem = AddProject();
				ConceptElement.SaveObjectToFile(newItem.Component, ProjectManager.Folder + "\\" + newItem.Name + "." + ProjectManager.FileExtension);
				ExistingProjects.Add(newItem);
			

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
		/// Built from folder, item name and extension rather than the item's FullPath: folder F,
		/// name Alpha and extension x give F\Alpha.x; null when nothing is selected.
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
		/// Directory.CreateDirectory also creates missing parent folders.
		/// </summary>
		private void CheckFolderExistOrCreate(string folderPath)
		{
			if (!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}
		}

		/// <summary>
		/// Rebuilds ExistingProjects from the files in the manager's folder, creating the folder if
		/// needed; each item is named after its file without extension and has no component yet,
		/// except the one matching the loaded project.
		/// </summary>
		public void FillProjectList()
		{
			ExistingProjects.Clear();

			CheckFolderExistOrCreate(ProjectManager.Folder);

			DirectoryInfo dirInfo = new DirectoryInfo(ProjectManager.Folder);
			FileInfo[] fileInfos = dirInfo.GetFiles("*." + ProjectManager.FileExtension);

			foreach (FileInfo fileinfo in fileInfos)
			{
				ProjectDisplayItemBase item = new ProjectDisplayItemBase();
				item.Name = Path.GetFileNameWithoutExtension(fileinfo.FullName);
                item.FullPath = fileinfo.FullName;
				item.KeepOpenChoice = ProjectManager.KeepOpenChoice;
				if (ProjectManager.Factory != null)
				{
					// Cas ou pour eviter la bagarre des factories durant la deserialization 
					// la ProjectManager fourni une factory
					item.Factory = ProjectManager.Factory;
				}
				else
				{
					item.Factory = GetFactoryFromFile(fileinfo.FullName);
				}
				
				// Reusing the loaded instance keeps the item and the manager on the same object,
				// which the selection setter checks so it never disposes the loaded project.
				if (ProjectManager.GetLoadedProject() != null && ProjectManager.GetLoadedProject().Name == item.Name)
				{
					item.Component = ProjectManager.GetLoadedProject();
				}
				ExistingProjects.Add(item);
			}
		}
		private ConceptFactory GetFactoryFromFile(string filePath)
		{
			// Reads the whole file as text and resolves the key found in it through the manager's
			// RetrievedFactories.
			string fileContent;
			using (StreamReader reader = new StreamReader(filePath))
			{
				fileContent = reader.ReadToEnd();
			}

			// This does no XML parsing: the text between the first "<Factory>" and the first
			// "</Factory>" is the lookup key. Without both tags there is no factory, as for an
			// unknown key.
			int indexStartFactory = fileContent.IndexOf("<Factory>");
			indexStartFactory += "<Factory>".Length;

			int indexEndFactory = fileContent.IndexOf("</Factory>");
			// A missing opening tag makes IndexOf return -1, so the start becomes -1 + 9 = 8,
			// below 9, and null is returned; an end tag before the start also returns null. For
			// <Factory>K</Factory> at the start of the file, the start is 9, the end 10 and the
			// key K.
			if (indexStartFactory < "<Factory>".Length || indexEndFactory < indexStartFactory)
				return null;
			fileContent = fileContent.Substring(indexStartFactory, indexEndFactory - indexStartFactory);

			return ProjectManager.RetrievedFactories.Find(fileContent);
		}

		/// <summary>
		/// Persisted per manager name; the fallback is half of ActualWidth minus 20, at least 400.
		/// At width 1000 the fallback is 490; before layout ActualWidth is 0 and it is 400.
		/// </summary>
		public double ProjectsColumnWidth
		{
			get
			{
				if (DataContext != null)
				{
					return UserOptions.ReadDouble(PuoEntry + ((ProjectManagerBase)DataContext).Name + ProjectsColumnWidthPropertyName, Math.Max((ActualWidth - 20) / 2, 400));
				}
				else
				{
					return Math.Max((ActualWidth - 20) / 2, 400);
				}
			}
			set
			{
				// Values not below ActualWidth - 120 are dropped without storing or notifying: at
				// width 1000, 880 is rejected and 879 stored. The key needs a ProjectManagerBase
				// DataContext, which is cast here.
				if (value < ActualWidth - 120)
				{
					UserOptions.WriteDouble(PuoEntry + ((ProjectManagerBase)DataContext).Name + ProjectsColumnWidthPropertyName, value);
					DoPropertyChanged(ProjectsColumnWidthPropertyName);
				}
			}
		}

		public Projects ExistingProjects
		{
			get;
			set;
		}

		public ProjectManagerBase ProjectManager
		{
			get;
			set;
		}

		public ProjectDisplayItemBase SelectedItem
		{
			get
			{
				return _selectedItem;
			}
			set
			{
				if (_selectedItem != value)
				{
					// Before leaving an item, its component is disposed and its error state reset
					// when the manager asks for disposal and the component is not the loaded
					// project, so the item reloads from its file when selected again.
					if (_selectedItem != null && ProjectManager.KeepOpenChoice == KeepingOpenChoices.Dispose && _selectedItem.Component != null && _selectedItem.Component != ProjectManager.GetLoadedProject())
					{
						_selectedItem.Component.Dispose(true);
						_selectedItem.Component = null;
						_selectedItem.HasError = false;
						_selectedItem.ErrorsMessages = null;
					}
						_selectedItem = value;
						if (_selectedItem != null)
						{
							// A component is read from FullPath only when the item has none or is
							// flagged in error, so a failed item retries on every selection; any
							// message from reading, or the missing-file message, marks the item in
							// error and keeps the messages.
							if (_selectedItem.Component == null || _selectedItem.HasError == true)
							{
								MessageCollection messagesCollect = new MessageCollection();

								if (File.Exists(_selectedItem.FullPath))
								{
									_selectedItem.Component = ProjectManager.CreateComponentFromFile(_selectedItem.FullPath, messagesCollect);
								}
								else
								{
									messagesCollect.Add(Intl.Format(typeof(ProjectManager).FullName + ".SelectedItemFileNotFound", "The file corresponding to the selected item {0} does not exist", _selectedItem.FullPath));
								}

								if (messagesCollect.Count > 0)
								{
									_selectedItem.HasError = true;
									_selectedItem.ErrorsMessages = messagesCollect;
								}
							}
							// The manager receives the item's component as it now stands, which is
							// null when the item had none and its file is missing.
							ProjectManager.SetSelectedComponent(_selectedItem.Component);
						}
						else
						{
							ProjectManager.SetSelectedComponent(null);
						}
					

					// Raised only when the value actually changed, after the manager has been
					// updated.
					DoPropertyChanged(SelectedItemPropertyName);
				}
			}
		}

		public double NewCommandMargin
		{
			get { return _newCommandMargin; }
			set
			{
				if (_newCommandMargin != value)
				{
					_newCommandMargin = value;
					// The margin reaches the commands part only if the template is already applied
					// when the value is set.
					if (_itemsControlCommands != null)
					{
						_itemsControlCommands.Margin = new Thickness(0, value, 0, 0);
					}
					DoPropertyChanged(NewCommandMarginPropertyName);
				}
			}
		}

		

		/// <summary>
		/// Announces ProjectsColumnWidth again at Loaded, when ActualWidth reflects layout, so
		/// bindings recompute the fallback width.
		/// </summary>
		private void Instance_Loaded(object sender, RoutedEventArgs e)
		{
			DoPropertyChanged(ProjectsColumnWidthPropertyName);
		}

		private void SelectCurrentElement()
		{
		}

		/// <summary>
		/// Clones the selected component, names the copy with the next free name derived from the
		/// selected name, saves it and selects it, keeping the old selection in _lastSelected. With
		/// Alpha and Alpha_1 on disk, cloning Alpha_1 strips the suffix and yields Alpha_2.
		/// </summary>
		private void CloneProject()
		{
			ConceptComponent newComponent = ProjectManager.CloneComponent(SelectedItem.Component);
			ProjectDisplayItemBase newComponentDecorator = ExistingProjects.AddNew(ProjectManager.Folder, SelectedItem.Name, ProjectManager.FileExtension, newComponent);

			// The component's Name is set to the file name because the edit callbacks build file
			// paths from Component.Name.
			newComponent.Name = newComponentDecorator.Name;
			ConceptElement.SaveObjectToFile(newComponentDecorator.Component, ProjectManager.Folder + "\\" + newComponentDecorator.Name + "." + ProjectManager.FileExtension);

			ExistingProjects.Add(newComponentDecorator);
			_lastSelected = SelectedItem;
			SelectedItem = newComponentDecorator;
		}

		/// <summary>
		/// Builds an item not yet in the list, with a fresh component from the manager and a unique
		/// name based on the manager's Name; callers decide when to save it and add it to
		/// ExistingProjects.
		/// </summary>
		private ProjectDisplayItemBase AddProject()
		{
			ProjectDisplayItemBase operationItem = ExistingProjects.AddNew(ProjectManager.Folder, ProjectManager.Name, ProjectManager.FileExtension);
			operationItem.KeepOpenChoice = ProjectManager.KeepOpenChoice;
			return operationItem;
		}

		private void RemoveProject()
		{
			// The file is deleted only after the user answers Yes; any other answer leaves
			// everything unchanged.
			if (ConceptMessage.ShowWarning(Intl.Format(typeof(ProjectManager).FullName + ".DeleteValidationMessage", "Do you really want to delete {0} ?", SelectedItem.Name), MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				File.Delete(SelectedCompletePath);
				int index = ExistingProjects.IndexOf(SelectedItem);
				ExistingProjects.Remove(SelectedItem);
				// After removal the item now at the same index is selected, else the one before
				// it, else nothing. With three items, removing index 2 leaves two and selects
				// index 1; removing the only item selects nothing.
				if (index < ExistingProjects.Count && index > -1)
					SelectedItem = ExistingProjects.ElementAt(index);
				else if (index > 0)
				{
					SelectedItem = ExistingProjects.ElementAt(index - 1);
				}
				else
				{
					SelectedItem = null;
				}
			}
		}

		/// <summary>
		/// Callback appelé lors du click sur le bouton d'edition s'il n'est pas dans un NotifiableContentControl ou qu'il s'agit de la commande sanas le passage de la view
		/// </summary>
		/// <param name="itemToEdit"></param>
		private void EditProject(ProjectDisplayItemBase itemToEdit)
		{
			if (itemToEdit != null)
			{
				// The name is captured before the dialog so a rename can be detected; the old file
				// is deleted only when the name changed, and the component is then saved under the
				// current name.
				string lastName = itemToEdit.Name;
				ModalHelper.Show(ConceptModelWpfUtils.GetView(itemToEdit.Component, ""));
				if (lastName != itemToEdit.Name)
				{
					File.Delete(ProjectManager.Folder + "\\" + lastName + "." + ProjectManager.FileExtension);
				}
				ConceptElement.SaveObjectToFile(itemToEdit.Component, ProjectManager.Folder + "\\" + itemToEdit.Name + "." + ProjectManager.FileExtension);
			}
		}
		/// <summary>
		/// Callback appelé lors du click sur le bouton d'edition lorsqu'il est dans un NotifiableContentControl
		/// </summary>
		/// <param name="itemToEdit"></param>
		private void EditProject(NotifiableContentControl notifiableContentControl, ProjectDisplayItemBase itemToEdit)
		{
			if (itemToEdit != null)
			{
				// strocker le nom pour memorisé le nom avant edition et ne pas perdre les infos dans le cas ou l'operation est annulé par le NCC
				if (itemToEdit.Component != null)
				{
					_lastName = itemToEdit.Component.Name;
				}
				else
				{
					_lastName = "";
				}
				// A full copy, carrying the captured name, lets a cancel restore both content and
				// name of the edited component.
				_projectBeforeEdit = ProjectManager.CreateComponent();
					_projectBeforeEdit.CopyFrom(itemToEdit.Component);
					_projectBeforeEdit.Name = _lastName;
				
				ConceptElement ce = itemToEdit.Component as ConceptElement;
				
				// The Editor view is preferred; when it is the generic default editor, the
				// element's default view is used instead.
				FrameworkElement view = ce.GetView("Editor");
				if (view is ConceptElementDefaultEditor)
				{
					view = ce.GetView();
				}
				

			  
				// A wizard reports its end through Exited and the container's own buttons are
				// hidden; any other view relies on the container's OK and Cancel callbacks.
				if (view is WizardControl)
				{
					WizardControl wc = (WizardControl)view;
					wc.Exited += wizardControl_Exited;
					notifiableContentControl.ShowButtons = false;
					_lastWizardControl = wc;
					notifiableContentControl.Show(view, false, true);
		
				}
				else
				{
					notifiableContentControl.OkCallBack += NotifiableContentControl_OkCallBack;
					notifiableContentControl.CancelCallBack += NotifiableContentControl_CancelCallBack;
					notifiableContentControl.Show(view, true, true);
		
				}
				// Remembered so the callbacks can unsubscribe and so EditSelectedItem later reuses
				// this container. The OK and Cancel callbacks reset it to null; the wizard exit
				// handlers do not.
				_lastNotifiableContentControl = notifiableContentControl;
			}
		}

		private void EditAfterAddProject(NotifiableContentControl notifiableContentControl, ProjectDisplayItemBase itemToEdit)
		{
			// No snapshot is taken because cancelling an add only returns to the previous
			// selection; _lastName holds the generated name so the commit can tell whether the
			// user renamed the item.
			if (itemToEdit != null)
			{
				// strocker le nom pour memorisé le nom avant edition et ne pas perdre les infos dans le cas ou l'operation est annulé par le NCC
				_lastName = itemToEdit.Name;

				ConceptElement ce = itemToEdit.Component as ConceptElement;

				FrameworkElement view = ce.GetView("Editor");
				if (view is ConceptElementDefaultEditor)
				{
					view = ce.GetView();
				}


				if (view is WizardControl)
				{
					WizardControl wc = (WizardControl)view;
					wc.Exited += wizardControl_AddExited;

					_lastWizardControl = wc;
					notifiableContentControl.Show(view, false, true);

				}
				else
				{
					notifiableContentControl.OkCallBack += NotifiableContentControl_OkAddCallBack;
					notifiableContentControl.CancelCallBack += NotifiableContentControl_CancelAddCallBack;
					notifiableContentControl.Show(view, true, true);

				}
				_lastNotifiableContentControl = notifiableContentControl;
			}
		}

		private void NotifiableContentControl_CancelCallBack(object sender, EventArgs e)
		{
			// Both handlers are detached before restoring so the container's next edit does not
			// also run this edit's callbacks.
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelCallBack;
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkCallBack;
			_lastNotifiableContentControl = null;

			ManageCancelCallBack();
			
		}

		private void ManageCancelCallBack()
		{
			// Restores the component in place from the snapshot, so other references keep the same
			// object; it assumes SelectedItem is still the item being edited. DoAfterEdit gets
			// true on the cancel paths and false on the commit paths.
			SelectedItem.Component.Clear();
			SelectedItem.Component.CopyFrom(_projectBeforeEdit);
			SelectedItem.Component.Name = _projectBeforeEdit.Name;
			_projectBeforeEdit.Dispose(true);
			_projectBeforeEdit = null;

			ProjectManager.DoAfterEdit(SelectedItem.Component, true);
			ProjectManager.SetComponentInEdition(null);
		}

		private void NotifiableContentControl_CancelAddCallBack(object sender, EventArgs e)
		{
			// Same detach-then-handle order as the edit cancel, for the handlers added by
			// EditAfterAddProject.
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelAddCallBack;
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkAddCallBack;
			_lastNotifiableContentControl = null;

			ManageCancelAddCallBack();
		}

		private void ManageCancelAddCallBack()
		{
			// The new item was never put in ExistingProjects, so cancelling drops it by returning
			// to _lastSelected; passing through null makes the setter run even when the values
			// match, and leaving the new item may dispose its component. The ?. covers an empty
			// list, where _lastSelected is null.
			SelectedItem = null;
			SelectedItem = _lastSelected;

			ProjectManager.DoAfterEdit(SelectedItem?.Component, true);
			ProjectManager.SetComponentInEdition(null);
		}

		private void wizardControl_Exited(object sender, WizardEventArgs e)
		{
			// Closes the container's last shown item, then commits if the wizard finished and
			// restores the snapshot otherwise.
			_lastWizardControl.Exited -= wizardControl_Exited;
			_lastNotifiableContentControl.HideLastItem();
			if (e.Finished)
			{
				ManageOkCallBack();
			}
			else
			{
				ManageCancelCallBack();
			}
		}

		private void NotifiableContentControl_OkCallBack(object sender, EventArgs e)
		{
			// Detaches both handlers and forgets the container before committing.
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkCallBack;
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelCallBack;
			_lastNotifiableContentControl = null;
			ManageOkCallBack();
		}

		/// <summary>
		/// If the new name matches an existing file and differs from _lastName, the list item and
		/// Component.Name go back to the old name. The edits are saved under the old file.
		/// For example, renaming A to B while B exists keeps A; renaming A to C
		/// deletes A and writes C. Windows file names ignore case, so a case-only rename takes the
		/// duplicate branch.
		/// </summary>
		private void ManageOkCallBack()
		{
			if (File.Exists(ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension) && _lastName != SelectedItem.Component.Name)
			{
				ConceptMessage.Show ("Duplicate filename, the file " +  ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension + " already exists, please choose"
											 + " a unique name.", "Duplicate filename", MessageBoxButton.OK, MessageBoxImage.Warning );
				SelectedItem.Component.Name = _lastName;
				SelectedItem.Name = _lastName;
				SelectedItem.FullPath = ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension;
				ConceptElement.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
			}
			else
			{
				// File.Delete does not throw for a missing file, so a rename still saves under the
				// new name when the old file is absent.
				if (_lastName != SelectedItem.Component.Name)
				{
					File.Delete(ProjectManager.Folder + "\\" + _lastName + "." + ProjectManager.FileExtension);
				}
				SelectedItem.Name = SelectedItem.Component.Name;
				SelectedItem.FullPath = ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension;
				ConceptElement.SaveObjectToFile(SelectedItem.Component, SelectedItem.FullPath);
			}
			// The snapshot is no longer needed once the edit is committed.
			_projectBeforeEdit.Dispose(true);
			_projectBeforeEdit = null;
			// Re-selecting resends the item to the manager and, when the manager asks for
			// disposal, disposes the component and reloads it from the file just written; this
			// runs before the error flags are reset below.
			ForceRefreshView();
			///Permet de surppimer les flags d'erreur et les messages sur l'element de la liste, les elements étant créé avec le ctor vide
			/// il ne sont pas marqué comme en erreur car le type n'est pas connu aucune propriete ne peut donc etre verifié au demarage.
			/// Du code peut etre ajouté a la creation d'elements vides sur la recuperation du type pour déclancher le mode erreur par la suite.
			SelectedItem.HasError = false;
			SelectedItem.ErrorsMessages = null;

			ProjectManager.DoAfterEdit(SelectedItem.Component, false);
			ProjectManager.SetComponentInEdition(null);
		}

		private void wizardControl_AddExited(object sender, WizardEventArgs e)
		{
			// Add-flow counterpart of wizardControl_Exited, ending in the add-specific commit or
			// cancel.
			_lastWizardControl.Exited -= wizardControl_AddExited;
			_lastNotifiableContentControl.HideLastItem();
			if (e.Finished)
			{
				ManageOkAddCallback();
			}
			else
			{
				ManageCancelAddCallBack();
			}
		}

		private void NotifiableContentControl_OkAddCallBack(object sender, EventArgs e)
		{
			// Detaches the add handlers and forgets the container before committing.
			_lastNotifiableContentControl.OkCallBack -= NotifiableContentControl_OkAddCallBack;
			_lastNotifiableContentControl.CancelCallBack -= NotifiableContentControl_CancelAddCallBack;
			_lastNotifiableContentControl = null;
			ManageOkAddCallback();
		}

		/// <summary>
		/// Commits a newly added item with the same duplicate-name rule as ManageOkCallBack; no
		/// snapshot exists here, and the item joins ExistingProjects in the branch that accepts the
		/// name.
		/// </summary>
		private void ManageOkAddCallback()
		{
			if (File.Exists(ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension) && _lastName != SelectedItem.Component.Name)
			{
				ConceptMessage.Show("Duplicate filename, the file " + ProjectManager.Folder + "\\" + SelectedItem.Component.Name + "." + ProjectManager.FileExtension + " already exists, please choose"
											 + " a unique name.\nThe old name has been restore but the modifications are saved", "Duplicate filename", MessageBoxButton.OK, MessageBoxImage.Warning);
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
				// Adding raises ExistingProjects_CollectionChanged, which refreshes the manager's
				// name list.
				ExistingProjects.Add(SelectedItem);
				
			}
		
			ForceRefreshView();
			ProjectManager.DoAfterEdit(SelectedItem.Component, false);
			ProjectManager.SetComponentInEdition(null);
		}

		public WpfCommand CommandAddProject
		{
			get
			{
				// Created once and reused; every read also calls InvalidateRequerySuggested, so
				// WPF asks all commands for CanExecute again.
				if (_commandAddProject == null)
				{
					_commandAddProject = new WpfCommand();
					_commandAddProject.Executed += delegate(object sender, EventArgs<object> e)
													   {
														   // DoBeforeAdd can stop the flow before any item
														   // exists, and DoBeforeEdit after the item and its
														   // component are created.
														   if (ProjectManager.DoBeforeAdd())
														   {
															   ProjectDisplayItemBase item = AddProject();
															   if (item.Component != null)
															   {
																   ProjectManager.DoAfterAdd(item.Component);
																   ProjectManager.SetComponentInEdition(item.Component);
																   if (ProjectManager.DoBeforeEdit(item.Component))
																   {
																	   // Inline editing needs the parameter to be a Button
																	   // inside a NotifiableContentControl; saving and
																	   // listing then wait for the OK callback. Otherwise
																	   // the modal edit has saved the item, which is listed
																	   // and closed out at once.
																	   if (e.Value is Button)
																	   {
																		   NotifiableContentControl notifiableContentControl = ((Button)e.Value).FindFirstAncestor<NotifiableContentControl>();
																		   if (notifiableContentControl != null)
																		   {
																			   EditAfterAddProject(notifiableContentControl, item);
																		   }
																		   else
																		   {
																			   EditProject(item);
																			   ExistingProjects.Add(item);
																			   ProjectManager.DoAfterEdit(item.Component, false);
																			   ProjectManager.SetComponentInEdition(null);
																		   }
																	   }
																	   else
																	   {
																		   EditProject(item);
																		   ExistingProjects.Add(item);
																		   ProjectManager.DoAfterEdit(item.Component, false);
																		   ProjectManager.SetComponentInEdition(null);
																	   }
																   }

																   // The new item is selected after the edit has
																   // started, and the previous selection is kept for a
																   // cancel.
																   _lastSelected = SelectedItem;
																   SelectedItem = item;
															   }
														   }
													   };

					_commandAddProject.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
													  {
														  // Setting e.Cancel to true disables the command;
														  // adding needs a manager with CanAdd.
														  e.Cancel = (ProjectManager == null || !ProjectManager.CanAdd);
													  };
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandAddProject;
			}
		}

		public WpfCommand CommandRemoveProject
		{
			get
			{
				if (_commandRemoveProject == null)
				{
					_commandRemoveProject = new WpfCommand();
					_commandRemoveProject.Executed += delegate(object sender, EventArgs<object> e)
													   {
														   // DoBeforeRemove can veto; DoAfterRemove runs even
														   // when the user answers No in the confirmation shown
														   // by RemoveProject.
														   if (ProjectManager.DoBeforeRemove(SelectedItem.Component))
														   {
															   RemoveProject();
															   ProjectManager.DoAfterRemove();
														   }
													   };

					_commandRemoveProject.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
													  {
														  // Removal is refused for the loaded project, which
														  // is recognised by name, not by reference.
														  e.Cancel = (ProjectManager == null) ||
                                                                     !ProjectManager.CanRemove ||
																	 SelectedItem == null || 
                                                                     ProjectManager.GetLoadedProject() != null && SelectedItem.Name == ProjectManager.GetLoadedProject().Name;
													  };
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandRemoveProject;
			}
		}

		public WpfCommand CommandLoadProject
		{
			get
			{
				if (_commandLoadProject == null)
				{
					_commandLoadProject = new WpfCommand();
					_commandLoadProject.Executed += delegate(object sender, EventArgs<object> e)
													   {
														   LoadSelectedItem();
													   };

					_commandLoadProject.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
																  {
																	  // Load is disabled without a selection, for the
																	  // project already loaded (compared by name), or for
																	  // an item whose file failed to read.
																	  e.Cancel = (ProjectManager == null) ||
                                                                                 !ProjectManager.CanLoad ||
                                                                                 SelectedItem == null ||
																				 (ProjectManager.GetLoadedProject() != null && SelectedItem.Name == ProjectManager.GetLoadedProject().Name) ||
																				 SelectedItem.HasError;

																  };
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandLoadProject;
			}
		}

		/// <summary>
		/// Hands the selected component to the manager and, if the manager then reports a loaded
		/// project, records its path from that project's Name. The LoadSelectedItem notification
		/// also reaches here without the command's checks.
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

		public WpfCommand CommandUnloadProject
		{
			get
			{
				if (_commandUnload == null)
				{
					_commandUnload = new WpfCommand();
					_commandUnload.Executed += delegate(object sender, EventArgs<object> e)
													   {
														   ProjectManager.Unload();
													   };

					_commandUnload.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
																  {
																	  // Unload is enabled only when a project is loaded
																	  // and the selection has the same name.
																	  e.Cancel = (ProjectManager == null) || !ProjectManager.CanUnload ||
																				 (ProjectManager.GetLoadedProject() == null || 
																                 SelectedItem == null ||
																				 (ProjectManager.GetLoadedProject() != null && SelectedItem.Name != ProjectManager.GetLoadedProject().Name));
																  };
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandUnload;
			}
		}
		/// <summary>
		/// Reuses the container remembered from the last inline edit if there is one, else edits
		/// modally; unlike the command, it calls neither SetComponentInEdition nor DoBeforeEdit.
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

		public WpfCommand CommandEditProject
		{
			get
			{
				if (_commandEditProject == null)
				{
					_commandEditProject = new WpfCommand();
					_commandEditProject.Executed += delegate(object sender, EventArgs<object> e)
														{
															// Only a Button or ItemsControl parameter can locate
															// an enclosing NotifiableContentControl and passes
															// through the manager's edit hooks; any other
															// parameter edits modally without hooks.
															if (e.Value is Button || e.Value is ItemsControl)
															{
																//Pour que le NCC soit utilisé il faut que le bouton se trouve
																// dans le meme NotifiableContentControl                                                               
																ProjectManager.SetComponentInEdition(SelectedItem.Component);
																if (ProjectManager.DoBeforeEdit(SelectedItem.Component))
																{
																	NotifiableContentControl notifiableContentControl = null;

																	if (e.Value is Button)
																	{
																		notifiableContentControl = (e.Value as Button).FindFirstAncestor<NotifiableContentControl>();
																	}
																	else
																	{
																		notifiableContentControl = (e.Value as ItemsControl).FindFirstAncestor<NotifiableContentControl>();
																	}
																	if (notifiableContentControl != null)
																	{
																		EditProject(notifiableContentControl, SelectedItem);
																	}
																	else
                                                                    {
                                                                        // Without a container the modal edit has already
                                                                        // saved when EditProject returns, so the edit is
                                                                        // closed out immediately.
                                                                        EditProject(SelectedItem);
                                                                        ProjectManager.DoAfterEdit(SelectedItem.Component, false);
                                                                        ProjectManager.SetComponentInEdition(null);
																	}
																}
															}
															else
                                                            {
                                                                EditProject(SelectedItem);
															}

														};

					_commandEditProject.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
																  {
																	  // Editing needs a component on the selected item and
																	  // is refused for the loaded project.
																	  e.Cancel = (ProjectManager == null) || !ProjectManager.CanEdit ||
																				 SelectedItem == null || SelectedItem.Component == null ||
																				 (ProjectManager.GetLoadedProject() != null && SelectedItem.Name == ProjectManager.GetLoadedProject().Name);
																  };
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandEditProject;
			}
		}

		public WpfCommand CommandCloneProject
		{
			get
			{
				if (_commandCloneProject == null)
				{
					_commandCloneProject = new WpfCommand();
					_commandCloneProject.Executed += delegate(object sender, EventArgs<object> e)
													   {
														   if (ProjectManager.DoBeforeClone(SelectedItem.Component))
														   {
															   CloneProject();
															   // SelectedItem is the copy by now, so DoAfterClone
															   // receives the clone's component.
															   ProjectManager.DoAfterClone(SelectedItem.Component);
														   }
													   };

					_commandCloneProject.CanExecuteChecking += delegate(object sender, CancelEventArgs<object> e)
																 {
																	 // Cloning needs only a selection, so the loaded
																	 // project may be cloned.
																	 e.Cancel = (ProjectManager == null) || !ProjectManager.CanClone || SelectedItem == null;
																 };
				}
				CommandManager.InvalidateRequerySuggested();
				return _commandCloneProject;
			}
		}

		/// <summary>
		/// Picks the first project once the list part is loaded, unless a selection already exists.
		/// </summary>
		private void ProjectList_Loaded(object sender, RoutedEventArgs e)
		{
			SelectCurrentElement();
			if (SelectedItem == null && ExistingProjects.Count > 0)
			{
				SelectedItem = ExistingProjects.First();
			}
		}

		/// <summary>
		/// Cycles the selection through null so the setter runs twice: the manager is told of the
		/// selection again and, when it asks for disposal, the component is disposed and reloaded
		/// from its file.
		/// </summary>
		private void ForceRefreshView()
		{

			ProjectDisplayItemBase previousSelection = SelectedItem;
			SelectedItem = null;
			SelectedItem = previousSelection;			

		}

	/// <summary>
	/// Its AddNew methods build items with unique names without inserting them; ProjectManager must
	/// be set before the component-creating AddNew is used.
	/// </summary>
	public class Projects : ObservableCollection<ProjectDisplayItemBase>
	{
		internal ProjectDisplayItemBase AddNew(string folder, string baseName, string extension)
		{
			ProjectDisplayItemBase newName = CreateNew(folder, baseName, extension);
			newName.Component = ProjectManager.CreateComponent();
			newName.Factory = ProjectManager.Factory;

			return newName;
		}

		/// <summary>
		/// Wraps an existing component, as cloning does, and takes the factory from the component
		/// rather than the manager.
		/// </summary>
		internal ProjectDisplayItemBase AddNew(string folder, string baseName, string extension, ConceptComponent existingComponent)
		{
			ProjectDisplayItemBase newName = CreateNew(folder, baseName, extension);
			newName.Component = existingComponent;
			newName.Factory = existingComponent.Factory;
			return newName;
		}

		private ProjectDisplayItemBase CreateNew(string folder, string baseName, string extension)
		{
			ProjectDisplayItemBase newName = new ProjectDisplayItemBase();
			newName.Name = GenerateUniqueName(folder, baseName, extension);
			// Folder, name and extension are joined with a backslash and a dot, so folder F, name
			// Report and extension x give F\Report.x.
			newName.FullPath = folder + "\\" + newName.Name + "." + extension;

			return newName;
		}

		public ProjectManagerBase ProjectManager
			{
				get;
				set;
			}

		private void CheckFolderExistOrCreate(string folderPath)
		{
			if (!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}
		}

		/// <summary>
		/// Strips a trailing underscore-number from the base, then appends _1, _2 and so on until
		/// no such file exists; uniqueness is checked against the folder on disk only, not against
		/// unsaved items in the collection.
		/// </summary>
		private string GenerateUniqueName(string folder, string baseName, string extension)
		{
			const string SEP = "_";
			string uniqueName;
			string baseN;

			CheckFolderExistOrCreate(folder);

			// pour gerer le Clone d'un element nomé xxx_i, le 'i' doit etre supprimer sinon Clone->Clone2 ...
			if (baseName != null)
			{
				// For Report_3 the text after the last underscore parses, so the base is Report;
				// for Report_v2 it does not and the name stays whole; a trailing underscore leaves
				// empty text, which fails to parse.
				int index = baseName.LastIndexOf(SEP);
				if (index != -1)
				{
					if (index < baseName.Length)
					{
						int suffix = 0;
						if (Int32.TryParse(baseName.Substring(index + 1, baseName.Length - index - 1), out suffix))
						{
							baseN = baseName.Substring(0, index);
						}
						else
						{
							baseN = baseName;
						}
					}
					else
					{
						baseN = baseName;
					}
				}
				else
				{
					baseN = baseName;
				}
			}
			else
			{
				// A null base name falls back to a localized New object text.
				baseN = Intl.Text(typeof(PersistentNamedList) + ".NewObject", "New object");
			}
			uniqueName = baseN;
			int i = 0;


			// Starting from the bare base, with Report and Report_1 on disk the loop stops at
			// Report_2.
			while (File.Exists(folder + "\\" + uniqueName + "." + extension))
			{
				i++;
				uniqueName = baseN + SEP + i.ToString(CultureInfo.InvariantCulture);
			}
			return uniqueName;
		}
	}

    }
}
