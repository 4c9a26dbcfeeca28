/*
 * Code-behind for a user control that exposes ConceptStyle's skins and skin colors as instance
 * properties, so bindings on the control can reach them.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
	/// <summary>
	/// Interaction logic for ConceptSkinSelector.xaml
	/// </summary>
	public partial class ConceptSkinSelector : UserControl
	{
		public ConceptSkinSelector()
		{
			this.InitializeComponent();
		}

        public IEnumerable<ConceptSkin> Skins
        {
            get
            {
                // Each read returns ConceptStyle.Skins as it is at that moment.
                return ConceptStyle.Skins;
            }
        }

        public IEnumerable<ConceptSkinColor> SkinColors
        {
            get
            {
                return ConceptStyle.SkinColors;
            }
        }
	}
}
