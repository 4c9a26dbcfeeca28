/*
 * Lists a project manager's project files as display items. When the data context becomes a
 * ProjectManagerBase, the control subscribes to its property changes, hands it to the
 * ExistingProjects collection and fills the list. It refills the list whenever the manager reports
 * a Folder change. Each fill clears the collection, creates the folder if it is absent, and adds
 * one ProjectDisplayItemBase per file with the manager's extension, attaching the loaded component
 * when its name matches.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;


namespace Concept.Components.Wpf
{
    public partial class ProjectManagerFolderSelectorUserControl : System.Windows.Controls.UserControl
    {
        #region Methods

        public ProjectManagerFolderSelectorUserControl()
        {
            InitializeComponent();
            ExistingProjects = new ProjectManagerViewUserControl.Projects();
            DataContextChanged += new DependencyPropertyChangedEventHandler(ProjectManagerFolderSelector_DataContextChanged);
        }

        void ProjectManagerFolderSelector_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A data context of any other type leaves ProjectManager and the list unchanged.
            if (DataContext is ProjectManagerBase)
            {
                ProjectManager = DataContext as ProjectManagerBase;
                // ProjectManager must be assigned before FillProjectList, which reads its Folder,
                // FileExtension and loaded project.
                ProjectManager.PropertyChanged += new PropertyChangedEventHandler(ProjectManager_PropertyChanged);
                ExistingProjects.ProjectManager = ProjectManager;
                FillProjectList();
            }
        }

        void ProjectManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Folder")
                FillProjectList();
        }

        /// <summary>
        /// checking if the project folder exists; if it doenst exist it gets created usually the 
        /// projects folder should exist, but when deleting a folder in the project folder this rises to exception
        /// </summary>
        /// <param name="folderPath"></param>
        private void CheckFolderExistOrCreate(string folderPath)
        {
            // Creating the folder first keeps the later GetFiles call from failing on a missing
            // directory.
            if (!System.IO.Directory.Exists(folderPath))
                System.IO.Directory.CreateDirectory(folderPath);
        }

        #region fields



        ProjectManagerViewUserControl.Projects _existingProjects;

        /// <summary>
        /// the collection holding every project visually
        /// </summary>
        public ProjectManagerViewUserControl.Projects ExistingProjects{get{return _existingProjects;}set{_existingProjects = value;}}

        #endregion

        /// <summary>
        /// the projectmanager which holds the actual connection to the projects
        /// </summary>
        ProjectManagerBase _projectManager;

        public ProjectManagerBase ProjectManager
        {
            get { return _projectManager; }
            set
            {

                _projectManager = value;

            }
        }

        public void FillProjectList()
        {
            // clearing the existing list
            ExistingProjects.Clear();

            CheckFolderExistOrCreate(ProjectManager.Folder);

            DirectoryInfo folder = new DirectoryInfo(ProjectManager.Folder);

            // The pattern is "*." plus the extension, so an extension of xml gives *.xml and a
            // leading dot in the extension would not match.
            foreach (FileInfo file in folder.GetFiles("*." + ProjectManager.FileExtension))
            {
                ProjectDisplayItemBase newItem = new ProjectDisplayItemBase();
                newItem.Name = Path.GetFileNameWithoutExtension(file.FullName);
                newItem.FullPath = file.FullName;
                newItem.KeepOpenChoice = ProjectManager.KeepOpenChoice;
                newItem.Factory = ProjectManager.Factory;
                // A file counts as the loaded project when its name without extension equals the
                // loaded component's Name; setting Component then writes the item's Name back onto
                // that component.
                if (ProjectManager.GetLoadedProject() != null &&
                    ProjectManager.GetLoadedProject().Name == newItem.Name)
                {
                    newItem.Component = ProjectManager.GetLoadedProject();
                }
                ExistingProjects.Add(newItem);
            }
        }

        #endregion
    }
}
