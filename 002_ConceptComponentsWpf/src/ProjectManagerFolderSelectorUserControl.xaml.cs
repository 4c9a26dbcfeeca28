/*
 * Lists the project files in the project manager's folder as entries in ExistingProjects. When
 * DataContext becomes a ProjectManagerBase, the control subscribes to that manager's
 * PropertyChanged and fills the list. Each later "Folder" change refills it. Filling creates the
 * folder when it is missing and selects files by the manager's FileExtension. It also attaches the
 * currently loaded project to the entry with the same name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Concept.Components;
using Concept.Model;
using Concept.Components.Wpf;
using System.ComponentModel;
using System.IO;
using Concept.Utils;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Interaction logic for ProjectManagerFolderSelectorUserControl.xaml
    /// </summary>
    public partial class ProjectManagerFolderSelectorUserControl : UserControl
    {
        public ProjectManagerFolderSelectorUserControl()
        {
            InitializeComponent();
            this.ExistingProjects = new ProjectManagerViewUserControl.Projects();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(ProjectManagerFolderSelector_DataContextChanged);
        }

        void ProjectManagerFolderSelector_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // DataContext values of any other type are ignored, and ProjectManager keeps whatever
            // value it had.
            if (this.DataContext is ProjectManagerBase)
            {
                this.ProjectManager = this.DataContext as ProjectManagerBase;
                this.ProjectManager.PropertyChanged += new PropertyChangedEventHandler(ProjectManager_PropertyChanged);
                this.ExistingProjects.ProjectManager = this.ProjectManager;
                this.FillProjectList();
            }
        }

        void ProjectManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only a folder change triggers a refill. A change to FileExtension, for example,
                // leaves the list as it is.
                case "Folder":
                    this.FillProjectList();
                    break;
            }
        }

        public ProjectManagerViewUserControl.Projects ExistingProjects { get; set; }
        public ProjectManagerBase ProjectManager { get; set; }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent directories, so the folder
        /// always exists before it is enumerated.
        /// </summary>
        private void CheckFolderExistOrCreate(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        public void FillProjectList()
        {
            // Clearing first makes each call replace the list rather than append duplicates.
            this.ExistingProjects.Clear();
            CheckFolderExistOrCreate(this.ProjectManager.Folder);
            DirectoryInfo d = new DirectoryInfo(this.ProjectManager.Folder);
            // FileExtension is expected without a leading dot. For example, "proj" gives the
            // pattern "*.proj".
            foreach (FileInfo cf in d.GetFiles("*." + this.ProjectManager.FileExtension))
            {
                ProjectDisplayItemBase pdib = new ProjectDisplayItemBase();
                // For a file at "C:\p\Alpha.proj", Name becomes "Alpha" and FullPath keeps the
                // whole path.
                pdib.Name = System.IO.Path.GetFileNameWithoutExtension(cf.FullName);
                pdib.FullPath = cf.FullName;
                pdib.KeepOpenChoice = this.ProjectManager.KeepOpenChoice;
                pdib.Factory = this.ProjectManager.Factory;

                // A file matches the loaded project only by name, so files with equal names
                // resolve to the same loaded component.
                if (this.ProjectManager.GetLoadedProject() != null &&
                    this.ProjectManager.GetLoadedProject().Name == pdib.Name)
                {
                    // Name is already set, so the Component setter writes back the same name it
                    // was matched on.
                    pdib.Component = this.ProjectManager.GetLoadedProject();
                }
                this.ExistingProjects.Add(pdib);
            }
        }
    }
}
