/*
 * Lists project files for one or more project managers and supplies visibility converters for that
 * list. ProjectSettingsUserControl and ProjectSettings use the same logic: when their DataContext
 * becomes a ProjectManagerBase, they subscribe to its PropertyChanged and fill ExistingProjects
 * with one ProjectDisplayItemBase per matching file in its Folder, refilling whenever Folder
 * changes. ProjectsManagerSettingsViewUserControl rebuilds NavControl with one ProjectSettings per
 * manager each time its Projects property changes. The two converters turn edit or loaded state,
 * and a name match against the current element, into Visible or Collapsed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;

using System.Windows.Markup;
using Concept.Components;
using Concept.Model;
using Concept.Utils;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf {
    /// <summary>
    /// Interaktionslogik für ProjectSettingsUserControl.xaml
    /// </summary>
    public partial class ProjectSettingsUserControl : System.Windows.Controls.UserControl {

        public ProjectSettingsUserControl()
        {
            InitializeComponent();
            // Created before the DataContextChanged handler is attached, because that handler
            // assigns ExistingProjects.ProjectManager and needs the collection to exist.
            this.ExistingProjects = new ProjectManagerView.Projects();
            DataContextChanged += this.ProjectManagerFolderSelector_DataContextChanged;
        }

        void ProjectManagerFolderSelector_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            // Any other DataContext, null included, is ignored, so ProjectManager and the list
            // keep their previous values.
            if (this.DataContext is ProjectManagerBase) {
                this.ProjectManager = this.DataContext as ProjectManagerBase;
                // The subscription lets a later Folder change on the same manager refresh the list
                // without a new DataContext.
                this.ProjectManager.PropertyChanged += ProjectManager_PropertyChanged;
                this.ExistingProjects.ProjectManager = this.ProjectManager;
                FillProjectList();
            }
        }
        void ProjectManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Only a change named "Folder" triggers a refill; other manager properties, such as
            // FileExtension, leave the list as it is.
            if (e.PropertyName == "Folder")
            {
                FillProjectList();
            }
        }
        public ProjectManagerView.Projects ExistingProjects { get; set;}

        public ProjectManagerBase ProjectManager { get; set; }

        #region Methods

        /// <summary>
        /// Creating a missing folder lets the following DirectoryInfo.GetFiles call enumerate an
        /// empty directory instead of throwing DirectoryNotFoundException.
        /// </summary>
        private void CheckFolderExistOrCreate(string folderPath) {
            if (!Directory.Exists(folderPath)) {
                Directory.CreateDirectory(folderPath);
            }
        }

        /// <summary>
        /// Requires ProjectManager to be set, which the DataContext handler does before calling
        /// this. Example: with FileExtension "prj" the pattern is "*.prj", and a file
        /// C:\Data\Alpha.prj gives an item named Alpha with that FullPath. If the loaded project is
        /// also named Alpha, the item gets it as Component.
        /// </summary>
        public void FillProjectList() {
            // Clearing first means each refill rebuilds the list from disk and drops items for
            // files that no longer exist.
            this.ExistingProjects.Clear();
            this.CheckFolderExistOrCreate(ProjectManager.Folder);
            var dirInfo = new DirectoryInfo(ProjectManager.Folder);
            foreach (var fileInfo in dirInfo.GetFiles("*." + ProjectManager.FileExtension)) {
                var projectListItem = new ProjectDisplayItemBase();
                projectListItem.Name = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                projectListItem.FullPath = fileInfo.FullName;
                projectListItem.KeepOpenChoice = ProjectManager.KeepOpenChoice;
                projectListItem.Factory = ProjectManager.Factory;
                // The loaded project is matched to a file by name alone, using ordinal ==
                // comparison, so case must agree exactly.
                if (ProjectManager.GetLoadedProject() != null && ProjectManager.GetLoadedProject().Name == projectListItem.Name)
                {
                    projectListItem.Component = ProjectManager.GetLoadedProject();
                }
                ExistingProjects.Add(projectListItem);
            }
        }
        #endregion
    }

    /// <summary>
    /// Interaktionslogik für ProjectsManagerSettingsViewUserControl.xaml
    /// </summary>
    public partial class ProjectsManagerSettingsViewUserControl : System.Windows.Controls.UserControl {

        #region Static Fields


        /// <summary>
        ///   Identifies the <see cref="Projects" /> dependency property.
        /// </summary>
        /// <remarks>
        ///   List of projects managers.
        /// </remarks>
        public static readonly System.Windows.DependencyProperty ProjectsProperty = System.Windows.DependencyProperty.Register("Projects",
                                              typeof(System.Collections.Generic.IEnumerable<ProjectManagerBase>), typeof(ProjectsManagerSettingsViewUserControl),
                                              new System.Windows.UIPropertyMetadata(Enumerable.Empty<ProjectManagerBase>(), (sender, e) => ((ProjectsManagerSettingsViewUserControl)sender).UpdateNavControl()));

        #endregion

        public ProjectsManagerSettingsViewUserControl()
        {
            this.InitializeComponent();
        }

        #region Properties

        /// <summary>
        ///   Gets or sets the list of project managers.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ProjectManagerBase> Projects
        {
            get
            {
                return (System.Collections.Generic.IEnumerable<ProjectManagerBase>)this.GetValue(ProjectsProperty);
            }
            set
            {
                this.SetValue(ProjectsProperty, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called by the Projects change callback. It removes every NavControl item and adds a new
        /// ProjectSettings per manager. The callback does not run for the default empty sequence,
        /// so NavControl is first filled when Projects is assigned.
        /// </summary>
        public void UpdateNavControl()
        {
            this.NavControl.Items.Clear();
            foreach (ProjectManagerBase projectManager in this.Projects)
            {
                ProjectSettings projectSettings = new ProjectSettings();
                // Setting DataContext raises DataContextChanged in ProjectSettings, which fills
                // that item's project list at once.
                projectSettings.DataContext = projectManager;
                NavControl.Items.Add(projectSettings);
            }
        }

        #endregion
    }

    public class ProjectSettings : System.Windows.Controls.ContentControl {
        /// <summary>
        /// Overriding DefaultStyleKey makes WPF apply the theme style keyed by the ProjectSettings
        /// type instead of ContentControl's, so the control's look comes from that style.
        /// </summary>
        static ProjectSettings() {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ProjectSettings),
                                                                      new System.Windows.FrameworkPropertyMetadata(typeof(ProjectSettings)));
        }

        /// <summary>
        /// Same wiring as ProjectSettingsUserControl, for a lookless control that UpdateNavControl
        /// creates in code.
        /// </summary>
        public ProjectSettings() {
            this.ExistingProjects = new ProjectManagerView.Projects();
            DataContextChanged += this.ProjectManagerFolderSelector_DataContextChanged;
        }

        void ProjectManagerFolderSelector_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            if (this.DataContext is ProjectManagerBase) {
                this.ProjectManager = this.DataContext as ProjectManagerBase;
                this.ProjectManager.PropertyChanged += ProjectManager_PropertyChanged;
                this.ExistingProjects.ProjectManager = this.ProjectManager;
                FillProjectList();
            }
        }
        void ProjectManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "Folder") {
                FillProjectList();
            }
        }
        public ProjectManagerView.Projects ExistingProjects { get; set; }

        public ProjectManagerBase ProjectManager { get; set; }

        #region Methods

        private void CheckFolderExistOrCreate(string folderPath) {
            if (!Directory.Exists(folderPath)) {
                Directory.CreateDirectory(folderPath);
            }
        }

        public void FillProjectList() {
            this.ExistingProjects.Clear();
            this.CheckFolderExistOrCreate(ProjectManager.Folder);
            var dirInfo = new DirectoryInfo(ProjectManager.Folder);
            foreach (var fileInfo in dirInfo.GetFiles("*." + ProjectManager.FileExtension)) {
                var projectListItem = new ProjectDisplayItemBase();
                projectListItem.Name = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                projectListItem.FullPath = fileInfo.FullName;
                projectListItem.KeepOpenChoice = ProjectManager.KeepOpenChoice;
                projectListItem.Factory = ProjectManager.Factory;
                if (ProjectManager.GetLoadedProject() != null && ProjectManager.GetLoadedProject().Name == projectListItem.Name) {
                    projectListItem.Component = ProjectManager.GetLoadedProject();
                }
                ExistingProjects.Add(projectListItem);
            }
        }
        #endregion
    }

    public class ProjectManagerInEditionOrLoadedToVisibilityConverter : BaseMultiConverterMarkupExtension
    {
        #region Methods

        /// <summary>
        /// Expects two values with a bool first. The result is Visible when that bool is true or
        /// the second value is non-null: [false, null] gives Collapsed, [false, project] gives
        /// Visible. An unresolved binding, where values[0] is DependencyProperty.UnsetValue, gives
        /// Collapsed; any other shape throws NotSupportedException.
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Count() == 2 && values[0] is bool) {
                if ((bool)values[0] || values[1] != null)
                {
                    return System.Windows.Visibility.Visible;
                }else{
                    return System.Windows.Visibility.Collapsed;
                }
            }
            // UnsetValue appears while a binding source is not yet available, so collapsing here
            // avoids throwing before the bindings resolve.
            if (values[0] == System.Windows.DependencyProperty.UnsetValue) {
                return System.Windows.Visibility.Collapsed;
            }
            throw new NotSupportedException("BoolAndNullableToVisibilityConverter values are not of the correct type!");
        }
        #endregion
    }

    public class CurrentElementToVisibilityConverter : BaseMultiConverterMarkupExtension
    {
        #region Methods

        /// <summary>
        /// Visible only when the first value is a ProjectDisplayItemBase and the second a
        /// ConceptElement with the same Name. Every other input, including wrong types or counts,
        /// gives Collapsed without throwing.
        /// </summary>
        public override object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 2 && values[0] is ProjectDisplayItemBase && values[1] is ConceptElement) {
                var projectListItem = (ProjectDisplayItemBase)values[0];
                var currentElement = (ConceptElement)values[1];
                if (projectListItem.Name == currentElement.Name)
                {
                    return System.Windows.Visibility.Visible;
                }
            }
            return System.Windows.Visibility.Collapsed;
        }
        #endregion
    }
}
