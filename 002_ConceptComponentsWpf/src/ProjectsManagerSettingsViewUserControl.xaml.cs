using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
    public partial class ProjectsManagerSettingsViewUserControl
    {
        /// <summary>
        /// Dependency property that determines which projects will be added to navigation control.
        /// When this property changes, it automatically updates navigation control items with new value.
        /// </summary>
        public static readonly DependencyProperty ProjectsProperty =
            DependencyProperty.Register("Projects", typeof(IEnumerable<ProjectManagerBase>), typeof(ProjectsManagerSettingsViewUserControl),
                                        new UIPropertyMetadata(Enumerable.Empty<ProjectManagerBase>(), (sender, e) => ((ProjectsManagerSettingsViewUserControl)sender).UpdateNavControl()));

        public ProjectsManagerSettingsViewUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Projects property getter.
        /// </summary>
        public IEnumerable<ProjectManagerBase> Projects
        {
            get
            {
                return (IEnumerable<ProjectManagerBase>)GetValue(ProjectsProperty);
            }
            set
            {
                SetValue(ProjectsProperty, value);
            }
        }

        /// <summary>
        /// Builds navigation control items using Projects dependency property.
        /// </summary>
        public void UpdateNavControl()
        {
            // The items are rebuilt from scratch on every change. Each manager gets a fresh
            // ProjectSettings, and setting its DataContext fills that control's own project list.
            NavControl.Items.Clear();
            // Projects must not be null, or this loop throws. The default is an empty sequence,
            // and the callback does not run for the default, so the control starts with no items.
            foreach (ProjectManagerBase project in this.Projects)
            {
                var projectSettings = new ProjectSettings();
                projectSettings.DataContext = project;
                NavControl.Items.Add(projectSettings);
            }
        }
    }
}
