/*
 * Marked with ConceptViewAttribute for IoMapping, the control only loads its XAML layout when
 * built.
 */
using System.Windows;
using System.Windows.Controls;
using Concept.Model;
using Concept.Model.Wpf;

namespace Concept.Components.Wpf
{
    [ConceptViewAttribute(typeof(IoMapping))]
    public partial class IoMappingDefaultEditor : UserControl
    {
        public IoMappingDefaultEditor()
        {
            InitializeComponent();

        }

    }
}
