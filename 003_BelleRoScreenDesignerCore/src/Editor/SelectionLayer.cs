/*
 * Draws selection handles for the canvas's visible selected elements and hit-tests a point against
 * those handles. Each element's bounds and rotation angle come from the canvas InfoProvider. For
 * hit-testing, the point is rotated by the negative angle around the bounds' centre so it can be
 * compared with axis-aligned handle rectangles. Handle sizes and the rotate-handle offset are
 * divided by the zoom, so they keep the same size on screen. Drawing first pushes the parent's
 * rotation and, for a ContainerVisual, its own rotation. It then draws one geometry holding the
 * rotate handle and eight resize handles, and finally pops the transforms it pushed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Contracts;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    class SelectionLayer : SelectionLayerBase
    {
        /// <summary>
        /// Distance from the top edge to the rotate handle's centre, divided by the zoom when used;
        /// at zoom 2 it becomes 24 canvas units.
        /// </summary>
        private const double RotateHandleSpacing = 48.0d;

        public SelectionLayer(ScreenCanvas screenCanvas)
            : base(screenCanvas)
        {
        }

        /// <summary>
        /// Elements are checked in selection order and the first hit wins. Within one element the
        /// rotate handle is tested before the resize handles.
        /// </summary>
        public (IElement? Element, HandleId HandleId) GetElementAndHandleFromPoint(Point point)
        {
            // Returns (null, None) when handles are not drawn or none of the selection can be
            // resized or rotated.
            if (!IsEnabled || ScreenCanvas.IsSecondarySelection || ScreenCanvas.SelectedItems.Count == 0 || (ScreenCanvas.SelectedItems.ResizableObjectCount == 0 && !ScreenCanvas.SelectedItems.Any(e => e.IsRotatable)))
                return default;
            // Advanced edit mode draws no handles, so there is nothing to hit here.
            if (ScreenCanvas.IsAdvancedEdit)
                return default;

            foreach (var element in ScreenCanvas.SelectedItems.Where(e => e.IsVisible))
            {
                var elementInfo = ScreenCanvas.InfoProvider.GetAbsoluteElementBounds(element);
                var angle = ScreenCanvas.InfoProvider.GetRotationAngleRelativeToScreen(element);

                if (element.IsRotatable)
                {
                    var rotateHandle = GetRotateHandle(elementInfo.Bounds, point, angle);
                    if (rotateHandle != HandleId.None)
                        return (element, rotateHandle);
                }

                if (element.IsResizable)
                {
                    var sizeHandle = GetResizeHandle(elementInfo.Bounds, point, angle);
                    if (sizeHandle != HandleId.None)
                        return (element, sizeHandle);
                }
            }

            return default;
        }

        private HandleId GetRotateHandle(Rect bounds, Point point, double angle)
        {
            // Rotating by the negative angle undoes the element's rotation, so the point lines up
            // with the unrotated handle rectangle.
            var p = RotatePoint(bounds, point, -angle);

            var rotateHandle = GetRotateHandleRect(bounds);
            if (rotateHandle.Contains(p))
                return HandleId.Rotate;
            return HandleId.None;
        }

        /// <summary>
        /// A hit at position index in GetResizeHandleRects maps to TopLeft plus index, so the
        /// HandleId values after TopLeft must follow the same clockwise order. Example: a point in
        /// the right-middle square gives index 3, which is TopLeft + 3.
        /// </summary>
        private HandleId GetResizeHandle(Rect bounds, Point point, double angle)
        {
            var index = -1;
            var p = RotatePoint(bounds, point, -angle);

            foreach (var handle in GetResizeHandleRects(bounds))
            {
                index++;
                if (handle.Contains(p))
                    return HandleId.TopLeft + index;
            }

            return HandleId.None;
        }

        private static Point RotatePoint(Rect bounds, Point point, double angle)
        {
            return point.RotatePointRelativeToTheCenterOfRect(bounds, angle);
        }

        /// <summary>
        /// Yields eight squares centred on the corners and edge midpoints, clockwise from top-left:
        /// top-left, top-middle, top-right, right-middle, bottom-right, bottom-middle, bottom-left,
        /// left-middle. Example: at zoom 2 the size is 4 and the half size 2, so bounds
        /// (10,10,100,50) give a top-left square of (8,8,4,4).
        /// </summary>
        private IEnumerable<Rect> GetResizeHandleRects(Rect bounds)
        {
            var zoom = ScreenCanvas.ZoomPanController.Zoom;
            var size = HandleSize / zoom;
            var halfSize = HandleSize / (2 * zoom);

            yield return new Rect(bounds.Left - halfSize, bounds.Top - halfSize, size, size);
            yield return new Rect((bounds.Left + bounds.Width / 2.0) - halfSize, bounds.Top - halfSize, size, size);
            yield return new Rect((bounds.Right) - halfSize, bounds.Top - halfSize, size, size);
            yield return new Rect((bounds.Right) - halfSize, (bounds.Top + bounds.Height / 2.0) - halfSize, size, size);
            yield return new Rect((bounds.Right) - halfSize, (bounds.Bottom) - halfSize, size, size);
            yield return new Rect((bounds.Left + bounds.Width / 2.0) - halfSize, (bounds.Bottom) - halfSize, size, size);
            yield return new Rect(bounds.Left - halfSize, bounds.Bottom - halfSize, size, size);
            yield return new Rect(bounds.Left - halfSize, (bounds.Top + bounds.Height / 2.0) - halfSize, size, size);
        }

        /// <summary>
        /// A square of handle size centred above the top edge's midpoint. Example: bounds
        /// (10,10,100,50) at zoom 1 give a centre of (60,-38) and the rect (56,-42,8,8).
        /// </summary>
        private Rect GetRotateHandleRect(Rect bounds)
        {
            var zoom = ScreenCanvas.ZoomPanController.Zoom;
            var size = HandleSize / zoom;
            var rotateHandleCenter = new Point(bounds.Left + bounds.Width / 2.0, bounds.Top - (RotateHandleSpacing / zoom));
            return new Rect(rotateHandleCenter.X - size / 2.0, rotateHandleCenter.Y - size / 2.0, size, size);
        }

        protected override void DrawHandles(DrawingContext drawingContext)
        {
            // Mirrors the checks in GetElementAndHandleFromPoint: nothing is drawn for a secondary
            // selection or in advanced edit mode.
            if (ScreenCanvas.IsSecondarySelection || ScreenCanvas.IsAdvancedEdit) return;

            ScreenCanvas.SelectedItems.Where(e => e.IsVisible)
                       .DoForAll(e => CreateHandleGeometry(e, drawingContext));
        }

        private void CreateHandleGeometry(IElement element, DrawingContext dc)
        {
            var elementInfo = ScreenCanvas.InfoProvider.GetAbsoluteElementBounds(element);
            var parent = element.GetParent();
            // An element with no parent uses angle 0, so no parent rotation is pushed.
            var parentAngle = parent is null ? 0 : ScreenCanvas.InfoProvider.GetRotationAngleRelativeToScreen(parent);
            var borderGeometry = new PathGeometry
            {
                FillRule = FillRule.Nonzero
            };

            var pushedTransformCount = 0;

            // The parent's rotation is applied around the centre of the element's
            // AbsoluteLocation, so the handles turn with a rotated parent.
            if (parentAngle != 0)
            {
                var rotateTransform = new RotateTransform
                {
                    Angle = parentAngle, CenterX = elementInfo.AbsoluteLocation.Center.X, CenterY = elementInfo.AbsoluteLocation.Center.Y
                };
                dc.PushTransform(rotateTransform);
                pushedTransformCount++;
            }

            switch (element)
            {
                case ContainerVisual cont:
                    // For a ContainerVisual that is rotated, or that can be neither resized nor
                    // moved, a plain outline of its bounds is drawn before its own rotation is
                    // pushed.
                    if ((element.IsRotatable && element.Angle != 0) || (!element.IsResizable && !element.IsMovable))
                        dc.DrawRectangle(null, Pen, elementInfo.Bounds);


                    // The rotation is either the Transform itself or the first RotateTransform
                    // inside a TransformGroup; any other kind of transform gives null, and no
                    // rotation is pushed.
                    var rotate = cont.Transform as RotateTransform ?? (cont.Transform as TransformGroup)?.Children.OfType<RotateTransform>().FirstOrDefault();

                    // Pushed transforms apply innermost first: drawing is shifted by minus the
                    // bounds' origin, rotated, then shifted back. The container's rotate transform
                    // therefore acts as if the bounds' top-left corner were the origin.
                    dc.PushTransform(new TranslateTransform(elementInfo.Bounds.X, elementInfo.Bounds.Y));
                    pushedTransformCount++;
                    if (rotate is not null)
                    {
                        dc.PushTransform(rotate);
                        pushedTransformCount++;
                    }
                    dc.PushTransform(new TranslateTransform(-elementInfo.Bounds.X, -elementInfo.Bounds.Y));
                    pushedTransformCount++;

                    break;
            }

            if (element.IsRotatable)
                AppendRotationHandle(elementInfo.Bounds, elementInfo.RelativeAngle, borderGeometry, dc);

            PathGeometry? resizeHandlesGeometry = null;
            if (element.IsResizable)
            {
                resizeHandlesGeometry = AppendResizeHandles(elementInfo.Bounds);
                borderGeometry.AddGeometry(resizeHandlesGeometry);
            }

            // Draw size indicators if only one element is selected
            if (ScreenCanvas.SelectedItems.Count == 1)
                DrawSizeIndicators(dc, elementInfo.Bounds, elementInfo.RelativeAngle);

            dc.DrawGeometry(Fill, Pen, borderGeometry);

            // A Transparent brush, unlike a null one, makes the area over the resize handles take
            // part in WPF hit-testing.
            if (resizeHandlesGeometry is not null)
            {
                var geometryBounds = resizeHandlesGeometry.GetRenderBounds(Pen);
                dc.DrawRectangle(Brushes.Transparent, null, geometryBounds);
            }

            // Pops exactly as many transforms as were pushed, so the drawing context is balanced
            // again before the next element.
            while (pushedTransformCount-- > 0)
                dc.Pop();
        }

        /// <summary>
        /// The offsets of 16 and the caps of 8 are not divided by the zoom, unlike the handle
        /// sizes, so their spacing on screen changes with the zoom. Example: at angle 90 the
        /// horizontal line goes above the bounds and at 0 below; at 180 the vertical line goes left
        /// and at 0 right.
        /// </summary>
        private void DrawSizeIndicators(DrawingContext dc, Rect bounds, double angle)
        {
            // Draw horizontal dimension line
            var lineStartX = bounds.X;
            var lineEndX = bounds.X + bounds.Width;

            // Adjust based on rotation - if rotated, indicators go on opposite sides
            var horizontalIndicatorY = angle >= 45 && angle < 225 ? bounds.Y - 16 : bounds.Y + bounds.Height + 16;
            // Draw horizontal line
            dc.DrawLine(Pen!, new Point(lineStartX, horizontalIndicatorY), new Point(lineEndX, horizontalIndicatorY));

            dc.DrawLine(Pen!, new Point(lineStartX, horizontalIndicatorY - 8), new Point(lineStartX, horizontalIndicatorY + 8));
            dc.DrawLine(Pen!, new Point(lineEndX, horizontalIndicatorY - 8), new Point(lineEndX, horizontalIndicatorY + 8));

            // Draw vertical dimension line
            var lineStartY = bounds.Y;
            var lineEndY = bounds.Y + bounds.Height;

            var verticalIndicatorX = angle >= 135 && angle < 315 ? bounds.X - 16 : bounds.X + bounds.Width + 16;

            // Draw vertical line
            dc.DrawLine(Pen!, new Point(verticalIndicatorX, lineStartY), new Point(verticalIndicatorX, lineEndY));

            // Add end caps
            dc.DrawLine(Pen!, new Point(verticalIndicatorX - 8, lineStartY), new Point(verticalIndicatorX + 8, lineStartY));
            dc.DrawLine(Pen!, new Point(verticalIndicatorX - 8, lineEndY), new Point(verticalIndicatorX + 8, lineEndY));
        }

        /// <summary>
        /// Kept as a separate geometry so that its render bounds can be measured for the
        /// transparent hit area in CreateHandleGeometry.
        /// </summary>
        private PathGeometry AppendResizeHandles(Rect bounds)
        {
            var handlesGeometry = new PathGeometry();
            foreach (var handle in GetResizeHandleRects(bounds))
                handlesGeometry.AddGeometry(new RectangleGeometry(handle));
            return handlesGeometry;
        }

        /// <summary>
        /// Adds a stem from the bottom of the handle circle down to the top edge of the top-middle
        /// resize handle, then the circle itself, both to parentGeometry. A transparent ellipse
        /// twice the handle's radius is also drawn directly, so it can be hit-tested.
        /// </summary>
        private void AppendRotationHandle(Rect bounds, double angle, PathGeometry parentGeometry, DrawingContext dc)
        {
            var zoom = ScreenCanvas.ZoomPanController.Zoom;
            var halfSize = HandleSize / (2 * zoom);
            var rotateHandleCenter = new Point(bounds.Left + bounds.Width / 2.0, bounds.Top - (RotateHandleSpacing / zoom));
            var rotateHandlePosition = new Point(bounds.Left + bounds.Width / 2.0, bounds.Top - halfSize);
            var figure = new PathFigure
            {
                StartPoint = new Point(rotateHandleCenter.X, rotateHandleCenter.Y + halfSize)
            };
            figure.Segments.Add(new LineSegment
            {
                Point = rotateHandlePosition
            });
            parentGeometry.Figures.Add(figure);
            var geometry = new EllipseGeometry(rotateHandleCenter, halfSize, halfSize);
            parentGeometry.AddGeometry(geometry);
            geometry.Freeze();

            dc.DrawEllipse(Brushes.Transparent, null, rotateHandleCenter, halfSize*2, halfSize*2);
            // filled circle indicating rotation link
            if (angle == 0) return;
            dc.PushOpacity(0.6);
            dc.DrawEllipse(Fill, null, new Point(rotateHandleCenter.X, bounds.Top + bounds.Height / 2.0), halfSize, halfSize);
            dc.Pop();
        }
    }
}
