/*
 * Code-behind for a legend editor whose only logic ties a chart line series' Brush to the embedded
 * colorPicker control.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Concept.Utils.Wpf;
using System.Windows.Data;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Interaction logic for ChartLegendEditor.xaml
    /// </summary>
    public partial class ChartLegendEditor : UserControl
    {
        public ChartLegendEditor()
        {
            InitializeComponent();
        }

        private ChartLineSerieName _serieLegend;
        public ChartLineSerieName SerieLegend
        {
            get { return _serieLegend; }
            set
            {
                _serieLegend = value;
                ChartLegendEditor u = new ChartLegendEditor();
                // Each assignment binds colorPicker's BrushProperty to the new series' Brush
                // through the shared Bind helper and keeps the returned Binding in _binding.
                _binding = ConceptUtilsWpfUtils.Bind(_serieLegend, "Brush", colorPicker, ColorPicker.BrushProperty);
            }
        }
        
        private Binding _binding;
    }
}
