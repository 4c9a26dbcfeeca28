/*
 * Registered through ConceptView as the view for IoMapping elements; it only loads its XAML.
 */
using Concept.Model;

namespace Concept.Components.Wpf
{
    [ConceptView(typeof(IoMapping))]
    public partial class IoMappingDefaultEditor
    {
        public IoMappingDefaultEditor()
        {
            InitializeComponent();
        }
    }
}
