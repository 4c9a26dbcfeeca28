/*
 * Provides a settings page for the navigation menu, titled "Folders" under the general category.
 * It fills its NavControl template part with one ProjectSettings child per project manager in
 * Projects. The rebuild runs both when the template is applied and when Projects changes, and does
 * nothing while the part is missing. Whichever of those two comes last therefore fills the list.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System;
using System.Collections.Generic;

using Concept.Utils;
using Concept.Model;
using Concept.Utils.Wpf;

namespace Concept.Components.Wpf {
  [TemplatePart(Name = PartNavigationControlName, Type = typeof(NavigationControl))]
  public class ProjectsManagerSettingsView : NavigationControlItem {
    #region Constructors
    private const String PartNavigationControlName = "NavControl";

    static ProjectsManagerSettingsView() {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(ProjectsManagerSettingsView), new FrameworkPropertyMetadata(typeof(ProjectsManagerSettingsView)));
    }
    #endregion

    #region Properties

    public override IntlText NavigationMenuTitle {
      get {
        // The first argument is the translation key, and the second is the fallback text shown as
        // the menu title.
        return new IntlText("Concept.Components.Wpf.ProjectsManagerSettingsView.NavigationControl.MenuTitle", "Folders");
      }
    }
    public override IntlText NavigationMenuCategory {
      get {
        return NavigationControl.CategoryGeneral;
      }
    }

    #endregion

    #region template parts
    
    private NavigationControl _navControl;

    #endregion

    #region Event handlers

    public override void OnApplyTemplate() {
      base.OnApplyTemplate();
      // Using "as" gives null when the part is missing or has another type, and UpdateNavControl
      // then does nothing.
      _navControl = GetTemplateChild(PartNavigationControlName) as NavigationControl;
      UpdateNavControl();
    }


    #endregion

    #region Projects

    /// <summary>
    /// list of project managers
    /// </summary>
    public IEnumerable<ProjectManagerBase> Projects {
      get { return (IEnumerable<ProjectManagerBase>)GetValue(ProjectsProperty); }
      set { SetValue(ProjectsProperty, value); }
    }

    /// <summary>
    /// list of project managers dependency property
    /// </summary>
    public static readonly DependencyProperty ProjectsProperty =
        DependencyProperty.Register("Projects", typeof(IEnumerable<ProjectManagerBase>), typeof(ProjectsManagerSettingsView), new UIPropertyMetadata(Enumerable.Empty<ProjectManagerBase>(),
          (sender, e) => ((ProjectsManagerSettingsView)sender).UpdateNavControl(),null));
    #endregion

    #region methods
    public void UpdateNavControl() {
      if (_navControl != null) {
        // Clearing first keeps repeated calls from adding the same managers twice.
        _navControl.Items.Clear();
        foreach (var pm in Projects) {
          var projectSettingControl = new ProjectSettings();
          // Each ProjectSettings child gets one manager as its DataContext, and its bindings read
          // from that manager.
          projectSettingControl.DataContext = pm;
          _navControl.Items.Add(projectSettingControl);
        }
      }
    }
    #endregion
  }

}
