using System.Windows.Controls;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Scroll viewer that a touch move (or the inertia of <see cref="ScrollViewerAnimation"/>)
    /// scrolls: a move of the finger by a distance scrolls the content the same distance with it.
    /// </summary>
    public class TouchScrollViewerZone : ScrollViewer
    {
        /// <summary>Scrolls the content along with a horizontal move of the given distance.</summary>
        public void ScrollViewerMoveHorizontal(double move)
        {
            ScrollToHorizontalOffset(HorizontalOffset - move);
        }

        /// <summary>Scrolls the content along with a vertical move of the given distance.</summary>
        public void ScrollViewerMoveVertical(double move)
        {
            ScrollToVerticalOffset(VerticalOffset - move);
        }
    }
}
