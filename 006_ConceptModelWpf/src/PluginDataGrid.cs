using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Model.Wpf
{
    /// <summary>
    /// Declares the named parts that a control template for this control is expected to supply.
    /// </summary>
    [TemplatePart(Name = PartPluginsDataGridName, Type = typeof(DataGrid))]
    [TemplatePart(Name = PartPluginNameColumnName, Type = typeof(DataGridColumn))]
    public class PluginDataGrid : ContentControl
    {
        #region Constants

        private const string PartPluginsDataGridName = "pluginsDataGrid";
        private const string PartPluginNameColumnName = "PluginNameColumn";

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty SelectedItemsListProperty;

        #endregion

        #region Member variables

        private DataGrid _dataGrid;
        private DataGridColumn _pluginNameColumn;
        private DataGridColumn _versionColumn;
        private DataGridColumn _companyColumn;
        private DataGridColumn _imageColumn;

        #endregion

        #region Constructor

        /// <summary>
        /// Registering the property and overriding the style key in the static constructor means
        /// both happen once, before any instance exists. The default style is then looked up under
        /// this type, not ContentControl.
        /// </summary>
        static PluginDataGrid()
        {
            // Stays null until the inner grid first reports a selection change.
            SelectedItemsListProperty = DependencyProperty.Register("SelectedItemsList", typeof(IList), typeof(PluginDataGrid), new PropertyMetadata(null));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(PluginDataGrid), new FrameworkPropertyMetadata(typeof(PluginDataGrid)));
        }

        public PluginDataGrid()
        {
            Loaded += new RoutedEventHandler(PluginDataGrid_Loaded);
        }

        #endregion

        #region Method overrides

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Using "as" makes a missing or wrongly typed part yield null. No handlers are
            // attached then, and SelectedItemsList keeps its current value.
            _dataGrid = GetTemplateChild(PartPluginsDataGridName) as DataGrid;

            if (_dataGrid != null)
            {
                _dataGrid.SelectionChanged += new SelectionChangedEventHandler(PluginsDataGrid_SelectionChanged);
                _dataGrid.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PluginsDataGrid_OnIsVisibleChanged);
            }
        }

        #endregion

        #region Properties

        public IList SelectedItemsList
        {
            get { return (IList)GetValue(SelectedItemsListProperty); }
            set { SetValue(SelectedItemsListProperty, value); }
        }

        #endregion

        #region Event handlers

        private void PluginsDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This passes on the grid's own SelectedItems collection, not a copy. Bound consumers
            // therefore see its contents at the time they read it.
            SelectedItemsList = _dataGrid.SelectedItems;
        }

        private void PluginDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (_pluginNameColumn != null && _versionColumn != null && _companyColumn != null && _imageColumn != null)
                _pluginNameColumn.Width = ActualWidth - _versionColumn.ActualWidth - _companyColumn.ActualWidth - _imageColumn.ActualWidth - 5;
        }


        private void PluginsDataGrid_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Ensure that a cell is not selected when the plugin tab is displayed (for some reason cells are being
            // selected when the pluginsDataGrid tab is displayed).
            if (_dataGrid != null)
                _dataGrid.UnselectAllCells();
        }


        #endregion
    }
}
