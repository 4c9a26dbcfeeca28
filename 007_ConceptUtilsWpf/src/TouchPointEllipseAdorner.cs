/*
 * Draws a filled, translucent circle over an adorned element to mark a touch point. Changing
 * Center, RenderBrush or Radius invalidates the visual so OnRender redraws it.
 */
namespace Concept.Utils.Wpf
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    public class TouchPointEllipseAdorner : Adorner
	{
		private Point _center = default(Point);
		private Brush _renderBrush;
		private double _radius;
		public TouchPointEllipseAdorner(UIElement adornedElement) : base(adornedElement)
		{
            // Hit testing is off so touches reach the adorned element beneath.
            this.IsHitTestVisible = false;
            this.RenderBrush = new SolidColorBrush(Colors.Red);
            // Opacity is set on the brush, giving a 60% red default that any later brush replaces.
            this.RenderBrush.Opacity = 0.6;
            this.Radius = 15;
		}
		public Point Center
		{
			get
			{
				return this._center;
			}
			set
			{
				// Equal values are skipped, so no redraw is queued.
				if (this._center != value)
				{
					this._center = value;
					base.InvalidateVisual();
				}
			}
		}
		public Brush RenderBrush
		{
			get
			{
				return this._renderBrush;
			}
			set
			{
				if (this._renderBrush != value)
				{
					this._renderBrush = value;
					base.InvalidateVisual();
				}
			}
		}
		public double Radius
		{
			get
			{
				return this._radius;
			}
			set
			{
				if (this._radius != value)
				{
					this._radius = value;
					base.InvalidateVisual();
				}
			}
		}
		protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
		{
            // A null pen draws no outline; equal radii make a circle, so radius 15 gives a 30-unit
            // disc around Center.
            drawingContext.DrawEllipse(this.RenderBrush, null, this.Center, this.Radius, this.Radius);
		}
	}
}
