/*
 * Pairs a color variant with a preview brush. When selected, it passes itself to
 * ConceptStyle.ApplySkinColor.
 */
using System.Windows;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
    public class ConceptSkinColor: ConceptSkinComponent
    {
        private SolidColorBrush _reprensentativeBrush;

        public ConceptSkinColor(string name, Color representativeColor) : base(name, name)
        {
            _reprensentativeBrush = new SolidColorBrush(representativeColor);
            // Freezing makes this one brush read-only, so every reader can share it and it can
            // cross threads.
            _reprensentativeBrush.Freeze();
        }

        public SolidColorBrush ReprensentativeBrush
        {
            get
            {
                return _reprensentativeBrush;
            }
        }

        protected override void Apply()
        {
            ConceptStyle.ApplySkinColor(this);
        }
        
    }
}
