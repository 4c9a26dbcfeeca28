/*
 * Code-behind constructor for the login view; it only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Concept.Components.Wpf
{
    public partial class ConceptLoginViewUserControl
    {
        public ConceptLoginViewUserControl()
        {
            InitializeComponent();
        }
    }
}
