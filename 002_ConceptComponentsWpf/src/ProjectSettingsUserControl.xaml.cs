/*
 * UserControl form of the project list. It takes a ProjectManagerBase from its DataContext,
 * subscribes to its PropertyChanged and fills ExistingProjects with one ProjectDisplayItemBase per
 * project file in the manager's folder. The list is rebuilt on every Folder change. The logic
 * repeats ProjectSettings, but the visuals come from this control's own XAML through
 * InitializeComponent rather than from a theme style.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Concept.Components.Wpf
{
    public partial class ProjectSettingsUserControl
    {
        public ProjectSettingsUserControl()
        {
            InitializeComponent();
            // ExistingProjects exists before any DataContext arrives, so the handler can set its
            // ProjectManager and fill it at once.
            ExistingProjects = new ProjectManagerView.Projects();
            DataContextChanged += ProjectManagerFolderSelector_DataContextChanged;
        }
        void ProjectManagerFolderSelector_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is ProjectManagerBase)
            {
                ProjectManager = DataContext as ProjectManagerBase;
                ProjectManager.PropertyChanged += ProjectManager_PropertyChanged;
                ExistingProjects.ProjectManager = this.ProjectManager;
                FillProjectList();
            }
        }

        void ProjectManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Folder triggers a rescan, so a change to FileExtension alone leaves the current
            // list in place.
            if (e.PropertyName == "Folder")
            FillProjectList();
        }


        public ProjectManagerView.Projects ExistingProjects { get; set; }
        public ProjectManagerBase ProjectManager { get; set; }

        void CheckFolderExistOrCreate(string folderPath)
        {
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
        }

        public void FillProjectList()
        {
            // Clearing first makes a rescan replace the list instead of appending duplicates to
            // it.
            ExistingProjects.Clear();
            // Creates the folder when it is missing, so GetFiles then returns an empty set instead
            // of failing.
            CheckFolderExistOrCreate(ProjectManager.Folder);
            DirectoryInfo directory = new DirectoryInfo(ProjectManager.Folder);

            foreach (FileInfo f in directory.GetFiles("*." + ProjectManager.FileExtension))
            {
                ProjectDisplayItemBase e = new ProjectDisplayItemBase();
                e.Name = Path.GetFileNameWithoutExtension(f.FullName);
                e.FullPath = f.FullName;
                e.KeepOpenChoice = this.ProjectManager.KeepOpenChoice;
                e.Factory = ProjectManager.Factory;
                // A file is linked to the loaded project only when one is loaded and the names
                // match; for example, Demo.cpt is linked to a loaded project named Demo.
                if(this.ProjectManager.GetLoadedProject() != null && this.ProjectManager.GetLoadedProject().Name == e.Name)
                {
                    e.Component = this.ProjectManager.GetLoadedProject();
                }
                ExistingProjects.Add(e);
            }
        }
    }
}
