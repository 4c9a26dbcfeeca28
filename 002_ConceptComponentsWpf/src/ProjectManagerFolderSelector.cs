/*
 * Lists the project files found in the folder of the ProjectManagerBase that arrives as
 * DataContext. When the DataContext becomes a ProjectManagerBase, the selector keeps it,
 * subscribes to its PropertyChanged, passes it to ExistingProjects and fills the list. Later
 * "Folder" changes refill the list. Filling creates the folder if it is missing. It then adds one
 * display item per file with the manager's extension and links the loaded project when its name
 * matches the file name.
 */
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
  public class ProjectManagerFolderSelector : ContentControl
  {

    static ProjectManagerFolderSelector()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ProjectManagerFolderSelector), new System.Windows.FrameworkPropertyMetadata(typeof(ProjectManagerFolderSelector)));
    }

    #region Properties

    /// <summary>
    /// Created once in the constructor and then cleared and refilled in place, so bindings keep
    /// seeing the same collection.
    /// </summary>
    public ProjectManagerViewUserControl.Projects ExistingProjects { get; set; }

    public ProjectManagerBase ProjectManager { get; set; }

    #endregion

    #region constructor
    public ProjectManagerFolderSelector()
    {
      ExistingProjects = new ProjectManagerViewUserControl.Projects();
      this.DataContextChanged += new System.Windows.DependencyPropertyChangedEventHandler(ProjectManagerFolderSelector_DataContextChanged);
    }

    void ProjectManagerFolderSelector_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      // Any other DataContext value leaves ProjectManager and the list as they were.
      if (DataContext is ProjectManagerBase)
      {
        this.ProjectManager = DataContext as ProjectManagerBase;
        this.ProjectManager.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ProjectManager_PropertyChanged);
        ExistingProjects.ProjectManager = this.ProjectManager;
        FillProjectList();
      }
    }

    #endregion

    #region Event handler

    void ProjectManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only a Folder change refills the list; changes to other properties do not.
      if (e.PropertyName == "Folder")
        FillProjectList();
    }

    #endregion

    #region Methods

    private void CheckFolderExistOrCreate(string folderPath)
    {
      if (!System.IO.Directory.Exists(folderPath))
      {
        System.IO.Directory.CreateDirectory(folderPath);
      }
    }

    /// <summary>
    /// ProjectManager must be set before this is called, because Folder and FileExtension are read
    /// from it.
    /// </summary>
    public void FillProjectList()
    {
      this.ExistingProjects.Clear();
      CheckFolderExistOrCreate(this.ProjectManager.Folder);
      System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(this.ProjectManager.Folder);
      // The pattern is built from the extension without a leading dot; for example, "xml" becomes
      // "*.xml".
      foreach (System.IO.FileInfo fi in di.GetFiles("*." + this.ProjectManager.FileExtension))
      {
        var pdib = new ProjectDisplayItemBase();
        pdib.Name = System.IO.Path.GetFileNameWithoutExtension(fi.FullName);
        pdib.FullPath = fi.FullName;
        pdib.KeepOpenChoice = this.ProjectManager.KeepOpenChoice;
        pdib.Factory = this.ProjectManager.Factory;
        // The loaded project matches when its ConceptElement Name equals the file name without
        // extension, for example "Plan" for "Plan.xml"; only that item gets the loaded component.
        if (this.ProjectManager.GetLoadedProject() != null &&
            ((Concept.Model.ConceptElement)this.ProjectManager.GetLoadedProject()).Name == pdib.Name)
        {
          pdib.Component = this.ProjectManager.GetLoadedProject();
        }
        ExistingProjects.Add(pdib);
      }
    }
    #endregion
  }
}
