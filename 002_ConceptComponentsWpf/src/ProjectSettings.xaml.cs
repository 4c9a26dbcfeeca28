/*
 * Lookless control that lists the project files of a ProjectManagerBase supplied as its
 * DataContext. When the DataContext becomes such a manager, the control stores it, subscribes to
 * its PropertyChanged and rebuilds ExistingProjects. It rebuilds again whenever the manager
 * reports a Folder change. Each rebuild scans the manager's folder for files with its extension,
 * creating the folder first if it is missing, and wraps each file in a ProjectDisplayItemBase.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace Concept.Components.Wpf
{
    public class ProjectSettings : ContentControl
    {
        static ProjectSettings()
        {
            // Points the default style key at this type, so the control's template comes from the
            // theme style keyed by ProjectSettings.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ProjectSettings),
                new FrameworkPropertyMetadata(typeof(ProjectSettings)));
        }
        public ProjectSettings()
        {
            ExistingProjects = new ProjectManagerView.Projects();
            DataContextChanged += ProjectManagerFolderSelector_DataContextChanged;
        }
        void ProjectManagerFolderSelector_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of any other type is ignored, and the previous manager and list stay
            // in place.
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
            // Only a Folder change triggers a rescan; every other property change leaves the list
            // as it is.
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
            ExistingProjects.Clear();
            // A missing folder is created first, so the scan below runs against an empty folder
            // instead of a missing one.
            CheckFolderExistOrCreate(ProjectManager.Folder);
            DirectoryInfo directory = new DirectoryInfo(ProjectManager.Folder);

            // Matches by the pattern "*." plus FileExtension, so with an extension of cpt, the
            // file Demo.cpt becomes an item named Demo.
            foreach (FileInfo f in directory.GetFiles("*." + ProjectManager.FileExtension))
            {
                ProjectDisplayItemBase e = new ProjectDisplayItemBase();
                e.Name = Path.GetFileNameWithoutExtension(f.FullName);
                e.FullPath = f.FullName;
                e.KeepOpenChoice = this.ProjectManager.KeepOpenChoice;
                e.Factory = ProjectManager.Factory;
                // Only the item whose name equals the loaded project's Name gets that project as
                // its Component; the other items leave it unset.
                if(this.ProjectManager.GetLoadedProject() != null && this.ProjectManager.GetLoadedProject().Name == e.Name)
                {
                    e.Component = this.ProjectManager.GetLoadedProject();
                }
                ExistingProjects.Add(e);
            }
        }

    }
}
