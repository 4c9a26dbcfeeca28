/*
 * Lets a user pick the brush of one chart legend entry. Assigning SerieLegend connects that entry
 * to the colorPicker element declared in the XAML, so the brush shown and edited in the picker
 * follows the entry's "Brush" property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Interaction logic for ChartLegendEditor.xaml
    /// </summary>
    public partial class ChartLegendEditor : UserControl
    {
        #region Members

        private ChartLineSerieName _serieLegend;
        private Binding _binding;

        #endregion // Members

        #region Constructor

        public ChartLegendEditor()
        {
            InitializeComponent();
        }

        #endregion // Constructor

        #region Properties

        public ChartLineSerieName SerieLegend
        {
            get { return _serieLegend; }
            set
            {
                _serieLegend = value;
                // Each assignment passes the new entry, the "Brush" path and the picker's
                // BrushProperty to ConceptUtilsWpfUtils.Bind, and the returned Binding replaces
                // the one stored earlier.
                _binding = ConceptUtilsWpfUtils.Bind(_serieLegend, "Brush",
                    colorPicker, ColorPicker.BrushProperty);
            }
        }

        #endregion // Properties
    }
}
