/*
 * Presents settings for several project managers: the template's NavControl part is filled with
 * one ProjectSettings view per ProjectManagerBase in Projects. UpdateNavControl rebuilds that list
 * and is called both from OnApplyTemplate and from the Projects change callback, so the list is
 * right whichever happens first. Before the template is applied the part is null and a rebuild
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;


using Concept.Utils.Wpf;

using System.Diagnostics.CodeAnalysis;
        

namespace Concept.Components.Wpf
{
    /// <summary>
    /// Settings for projects manager
    /// </summary>
    [TemplatePart(Name = PartNavigationControlName, Type = typeof(NavigationControl))]
    public class ProjectsManagerSettingsView : NavigationControlItem
    {   
        /// <summary>
        /// Constructor
        /// </summary>
        static ProjectsManagerSettingsView()
        {
            // Makes the control look up its style by this type, so the theme supplies the template
            // that holds the NavControl part.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProjectsManagerSettingsView), new FrameworkPropertyMetadata(typeof(ProjectsManagerSettingsView)));
        }


        /// <summary>
        /// Provides name for category of this navigation item
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Could not be static due to inheritance")]
        public override IntlText NavigationMenuTitle
        {
            get
            {
                return new IntlText(typeof(ProjectsManagerSettingsView).FullName + ".NavigationControl.MenuTitle",
                    "Folders");
            }
        }

        /// <summary>
        /// Provides category for this navigation item within the navigation control
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "Could not be static due to inheritance")]
        public override IntlText NavigationMenuCategory
        {
            get
            {
                return new IntlText(typeof(Concept.Utils.Wpf.NavigationControl).FullName + ".Category.General,", "General");
            }
        }

        private const string PartNavigationControlName = "NavControl";

        private NavigationControl _navControl;

        /// <summary>
        /// Gets the visual tree of this navigation item
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The cast yields null when the template has no NavigationControl named NavControl,
            // and every later rebuild then does nothing.
            _navControl = base.GetTemplateChild(PartNavigationControlName) as NavigationControl;
            // Covers Projects being set before the template existed, when the change callback
            // found no part to fill.
            UpdateNavControl();
        }

        /// <summary>
        /// Gets or sets projects to define this navigation item
        /// </summary>
        public IEnumerable<ProjectManagerBase> Projects
        {
            get { return (IEnumerable<ProjectManagerBase>)GetValue(ProjectsProperty); }
            set { SetValue(ProjectsProperty, value); }
        }
        /// <summary>
        /// Defaults to an empty sequence, so a rebuild with Projects never set clears the part and
        /// adds nothing. The callback rebuilds on every new value.
        /// </summary>
        public static readonly DependencyProperty ProjectsProperty =
            DependencyProperty.Register("Projects", typeof(IEnumerable<ProjectManagerBase>), typeof(ProjectsManagerSettingsView),
            new UIPropertyMetadata(Enumerable.Empty<ProjectManagerBase>(), (sender, e) => ((ProjectsManagerSettingsView)sender).UpdateNavControl()));


        /// <summary>
        /// Updates navigation control items
        /// </summary>
        public void UpdateNavControl()
        {
            if (_navControl != null)
            {
                // Clearing first keeps repeated rebuilds from adding duplicates; a list of three
                // managers always ends as exactly three items.
                _navControl.Items.Clear();

                foreach (ProjectManagerBase project
                    in Projects)
                {
                    var result = new ProjectSettings();
                    // Each ProjectSettings reaches its manager through DataContext.
                    result.DataContext = project;
                    _navControl.Items.Add(result);
                }
            }
        }
    }
}
