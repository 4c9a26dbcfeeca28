using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.ComponentModel;

using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Manage the folder of a <see cref="ProjectManagerBase"/> parameter with a <see cref="ComboBox"/>
    /// </summary>
    public class ProjectManagerFolderSelector : ContentControl
    {
        private ProjectManagerViewUserControl.Projects existingProjects;
        private ProjectManagerBase projectManager;

        static ProjectManagerFolderSelector()
        { 
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProjectManagerFolderSelector), new FrameworkPropertyMetadata(typeof(ProjectManagerFolderSelector)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ProjectManagerFolderSelector()
        {
            ExistingProjects = new ProjectManagerViewUserControl.Projects();
            DataContextChanged += new DependencyPropertyChangedEventHandler(ProjectManagerFolderSelector_DataContextChanged);
        }     

        /// <summary>
        /// Event raised when the data context is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectManagerFolderSelector_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a ProjectManagerBase context is taken. Any other context leaves the previous
            // manager and list in place.
            if (DataContext is ProjectManagerBase)
            {
                ProjectManager = DataContext as ProjectManagerBase;
                // Listening for property changes keeps the list in step when the manager's folder
                // changes.
                ProjectManager.PropertyChanged += new PropertyChangedEventHandler(ProjectManager_PropertyChanged);
                ExistingProjects.ProjectManager = ProjectManager;
                FillProjectList();
            }
        }

        /// <summary>
        /// Event raised when a property changed occurs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProjectManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is matched as a plain string, so it must equal the manager's property name
            // exactly.
            if (e.PropertyName == "Folder")
                FillProjectList();
        }

        /// <summary>
        /// List of projects in the folder
        /// </summary>
        public ProjectManagerViewUserControl.Projects ExistingProjects
        {
            get { return existingProjects; }
            set { existingProjects = value; }
        }

        /// <summary>
        /// Current project manager
        /// </summary>
        public ProjectManagerBase ProjectManager
        {
            get { return projectManager; }
            set { projectManager = value; }
        }

        #region ProjectManagerFolderSelector methods

        /// <summary>
        /// Check if the <paramref name="folderPath"/> exists and create that folder if it does not exists
        /// </summary>
        /// <param name="folderPath">The given path</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0", Justification = "Will not be used publicly")]
        private void CheckFolderExistOrCreate(string folderPath)
        {
            if (!Directory.Exists(folderPath))
                Directory.CreateDirectory(folderPath);
        }

        /// <summary>
        /// Fill the projet list with the content of the folder
        /// </summary>
        public void FillProjectList()
        {
            // Cleared first so the list holds only the current folder. If creating or reading the
            // folder throws, the list stays empty.
            ExistingProjects.Clear();

            // Creating a missing folder keeps GetFiles from throwing DirectoryNotFoundException,
            // and a new folder simply lists nothing. ProjectManager must be set before this call.
            CheckFolderExistOrCreate(ProjectManager.Folder);

            var di = new DirectoryInfo(ProjectManager.Folder);
            // FileExtension is expected without a dot: "prj" becomes "*.prj". With a three-letter
            // extension, Windows matching also returns longer ones, such as "a.prjx".
            foreach (FileInfo fi in di.GetFiles("*." + ProjectManager.FileExtension))
            {
                // Here we create a new project
                ProjectDisplayItemBase item = new ProjectDisplayItemBase();
                // The name without extension is what gets matched against the loaded project
                // below.
                item.Name = Path.GetFileNameWithoutExtension(fi.FullName);
                item.FullPath = fi.FullName;
                item.KeepOpenChoice = ProjectManager.KeepOpenChoice;
                item.Factory = ProjectManager.Factory;

                // The item for the currently loaded project gets that instance as its Component,
                // so the list entry and the open project are the same object.
                if (ProjectManager.GetLoadedProject() != null && ProjectManager.GetLoadedProject().Name == item.Name)
                {
                    item.Component = ProjectManager.GetLoadedProject();
                }

                ExistingProjects.Add(item);
            }
        }

        #endregion
    }
}
