/*
 * A named skin color: it keeps a frozen brush of its color and, when selected, passes itself to
 * ConceptStyle.ApplySkinColor.
 */
using System.Windows;
using System.Windows.Media;

namespace Concept.Utils.Wpf
{
  public class ConceptSkinColor : ConceptSkinComponent
  {
    #region Fields
    
    private SolidColorBrush _reprensentativeBrush;

    #endregion

    #region Properties

    public SolidColorBrush ReprensentativeBrush
    {
      get { return _reprensentativeBrush; }
    }

    #endregion

    #region Constructors

    public ConceptSkinColor(string name, Color representativeColor)
      : base(name, name)
    {
      _reprensentativeBrush = new SolidColorBrush(representativeColor);
      // Freezing makes the brush read-only and shareable across threads.
      _reprensentativeBrush.Freeze();
    }

    #endregion

    #region Methods

    protected override void Apply()
    {
      ConceptStyle.ApplySkinColor(this);
    }

    #endregion
  }
}
