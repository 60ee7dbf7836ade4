/*
 * Draws a gray drop-indicator line with a small filled triangle at each end over a tree element
 * during drag and drop. The constructor attaches the adorner to the element's adorner layer;
 * Update refreshes that layer and shows the adorner, and Remove only collapses it.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Bellero.Core.ExplorerManagement.Views
{
	public class ExplorerTreeDragDropAdorner : Adorner
	{
		private readonly DropMode _dropMode;
		private const double DropModeExactLocationXPoint = 40;
		private const double DropModeExactLocationYPoint = 28;

		private const int HalfTurn = 180;
		private const double Rotation = 0;
		private static readonly Pen Pen = new Pen(Brushes.Gray, 2);
		private readonly AdornerLayer _adornerLayer;
		private static readonly PathGeometry MTriangle;

		/// <summary>
		/// Builds one shared frozen figure starting at (5,0) with unstroked segments to (0,-5) and
		/// (0,5), a triangle whose tip points along +X; freezing lets all instances share it.
		/// </summary>
		static ExplorerTreeDragDropAdorner()
		{
			var p1 = new LineSegment(new Point(0, -5), false);
			p1.Freeze();

			var p2 = new LineSegment(new Point(0, 5), false);
			p2.Freeze();

			var firstLine = new PathFigure { StartPoint = new Point(5, 0) };
			firstLine.Segments.Add(p1);
			firstLine.Segments.Add(p2);

			firstLine.Freeze();

			MTriangle = new PathGeometry();
			MTriangle.Figures.Add(firstLine);
			MTriangle.Freeze();
		}

		public ExplorerTreeDragDropAdorner(UIElement adornedElement, DropMode dropMode) : base(adornedElement)
		{
			_dropMode = dropMode;
			// GetAdornerLayer returns null when no layer exists above the element, hence the
			// conditional Add.
			_adornerLayer = AdornerLayer.GetAdornerLayer(AdornedElement);
			_adornerLayer?.Add(this);
		}

		internal void Update()
		{
			_adornerLayer.Update(AdornedElement);
			Visibility = Visibility.Visible;
		}

		public void Remove()
		{
			Visibility = Visibility.Collapsed;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			UIElement adorned = AdornedElement;
			var rect = new Rect(adorned.TranslatePoint(new Point(), AdornedElement), adorned.DesiredSize);

			// Before puts the line along the element's bottom edge by adding its desired height;
			// every other mode offsets it 40 right and 28 down from the top-left corner.
			if (_dropMode == DropMode.Before)
			{
				rect.Y += adorned.DesiredSize.Height;
			}
			else
			{
				rect.X += DropModeExactLocationXPoint;
				rect.Y += DropModeExactLocationYPoint;
			}

			var leftPoint = new Point(rect.X, rect.Y);
			var rightPoint = new Point(rect.Right, rect.Y);
			drawingContext?.DrawLine(Pen, leftPoint, rightPoint);

			// The left triangle keeps rotation 0 and the right one turns 180 degrees, so both tips
			// point inward along the line.
			DrawTriangle(drawingContext, leftPoint, Rotation, Pen);
			DrawTriangle(drawingContext, rightPoint, HalfTurn + Rotation, Pen);
		}

		private void DrawTriangle(DrawingContext drawingContext, Point origin, double rotation, Pen renderPen)
		{
			// Translation is pushed before rotation so the triangle turns about the line end; each
			// Push is matched by a Pop to restore the context.
			drawingContext.PushTransform(new TranslateTransform(origin.X, origin.Y));
			drawingContext.PushTransform(new RotateTransform(rotation));

			drawingContext.DrawGeometry(renderPen.Brush, null, MTriangle);

			drawingContext.Pop();
			drawingContext.Pop();
		}
	}
}
