/*
 * Draws extra editing handles and guide paths for one selected element in secondary-selection
 * mode, and maps pointer positions back to those handles. Rendering begins with OnRenderBegin
 * clearing the recorded path geometries; DrawHandles then reloads CustomHandleInfo from the
 * element's path handler and draws its paths and handle squares under the element's rotation
 * transforms. GetElementAndHandleFromPoint reuses that state: it tests the handle squares first,
 * then the path geometries recorded by the last render. Path hits therefore depend on a render
 * having happened since the handle data last changed.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    class SecondarySelectionLayer : SelectionLayerBase
    {
        /// <summary>
        /// Static pens are frozen so every instance can share them without change tracking.
        /// </summary>
        private static readonly Pen GuideLinePen = Freeze(new Pen(new SolidColorBrush(Colors.PaleGoldenrod), 2));
        private static readonly Pen HandleChainPen = Freeze(new Pen(Brushes.White, 1));
        /// <summary>
        /// A transparent 8-unit stroke that widens the band around a path that counts as a hit
        /// (about 4 units each side).
        /// </summary>
        private static readonly Pen HitTestPen = Freeze(new Pen(Brushes.Transparent, 8));

        /// <summary>
        /// Id of the handle whose paths get the colored highlight; 0 or below means no highlight.
        /// </summary>
        private int _selectedHandleId;
        /// <summary>
        /// Each drawn path paired with the geometry it was drawn with, rebuilt on every render and
        /// read by path hit testing.
        /// </summary>
        private readonly List<(HandlePath, Geometry)> _handlePaths = new List<(HandlePath, Geometry)>();

        public SecondarySelectionLayer(ScreenCanvas screenCanvas) : base(screenCanvas)
        {
            FillField = Brushes.Aquamarine;
            // The layer starts disabled, so SelectedHandleId changes do not repaint until it is
            // enabled.
            Enabled = false;
        }

        private static T Freeze<T>(T freezable) where T : Freezable
        {
            freezable.Freeze();
            return freezable;
        }

        /// <summary>
        /// Set on every DrawHandles pass; hit testing loads it only when it is still null,
        /// otherwise it uses the value from the last render.
        /// </summary>
        public CustomHandleInfo CustomHandleInfo { get; private set; }

        public int SelectedHandleId
        {
            get
            {
                return _selectedHandleId;
            }
            set
            {
                if (_selectedHandleId != value)
                {
                    _selectedHandleId = value;
                    // Only a visible layer is repainted; while disabled the new id just waits for
                    // the next render.
                    if (Enabled)
                    {
                        InvalidateVisual();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the default tuple (null element, default id) when nothing applies or nothing is
        /// hit. A handle square hit gives MovePoint with the handle; a path hit gives HandlePath
        /// with the path. Squares are tested first, so a square lying on a path wins.
        /// </summary>
        public (IElement element, HandleId handleId,  Handle? handle, HandlePath path) GetElementAndHandleFromPoint(Point point)
        {
            if (!Enabled || !ScreenCanvas.IsSecondarySelection || ScreenCanvas.IsAdvancedEdit || ScreenCanvas.SelectedItems.Count != 1)
            {
                return default;
            }
            var element = ScreenCanvas.SelectedItems[0];
            if (!element.IsVisible)
            {
                return default;
            }

            var pathHandler = element.GetPathHandler();
            if (pathHandler is null)
            {
                return default;
            }

            if (CustomHandleInfo is null)
            {
                CustomHandleInfo = pathHandler.GetAdditionalHandles();
            }
            if ((CustomHandleInfo?.Handles.Count ?? 0) == 0)
            {
                return default;
            }

            var elementBounds = ScreenCanvas.InfoProvider.GetAbsoluteElementBounds(element);
            var elementAngle = ScreenCanvas.InfoProvider.GetRotationAngleRelativeToScreen(element);
            // The point is turned back by the element's own angle around its bounds, so it can be
            // compared with unrotated handle coordinates.
            var hitTestParam = RotatePoint(elementBounds.Bounds, point, -elementAngle);

            var handle = HitTestHandleRect(elementBounds.AbsoluteLocation.TopLeft, hitTestParam);
            if (handle.HasValue)
            {
                return (element, HandleId.MovePoint, handle.Value, default);
            }
            var handlePath = TryHitTestHandlePath(hitTestParam);
            if (handlePath is not null)
            {
                return (element, HandleId.HandlePath, default, handlePath);
            }

            return default;
        }

        private static Point RotatePoint(Rect bounds, Point point, double angle)
        {
            return point.RotatePointRelativeToTheCenterOfRect(bounds, angle);
        }

        private Handle? HitTestHandleRect(Point offset, Point hitTestParam)
        {
            var zoom = ScreenCanvas.ZoomPanController.Zoom;
            // The square shrinks as zoom grows: at zoom 2 it is 4 units wide and spans handle ±2;
            // at zoom 0.5 it is 16 units wide and spans handle ±8.
            var size = 8d / zoom;
            var delta = 8d / (2 * zoom);
            foreach (var handle in CustomHandleInfo.Handles.Where(h => h.IsVisible))
            {
                // Handle coordinates are relative to the element's top-left corner, so the offset
                // is added before testing.
                var rect = new Rect(offset.X + handle.X - delta, offset.Y + handle.Y - delta, size, size);
                if (rect.Contains(hitTestParam))
                {
                    return handle;
                }
            }
            return null;
        }

        private HandlePath TryHitTestHandlePath(Point hitTestParam)
        {
            // When nothing matches, FirstOrDefault gives a default tuple whose Item1 is null.
            // Paths are checked in drawing order, so the first drawn path under the point wins.
            return _handlePaths.FirstOrDefault(g => g.Item2.StrokeContains(HitTestPen, hitTestParam)).Item1;
        }

        protected override void OnRenderBegin()
        {
            _handlePaths.Clear();
        }

        protected override void DrawHandles(DrawingContext drawingContext)
        {
            if (!ScreenCanvas.IsSecondarySelection || ScreenCanvas.IsAdvancedEdit)
            {
                return;
            }

            var elements = ScreenCanvas.SelectedItems;
            if (elements.Count != 1)
            {
                return;
            }

            var element = elements[0];
            if (!element.IsVisible)
            {
                return;
            }

            var pathHandler = element.GetPathHandler();
            if (pathHandler is null)
            {
                return;
            }

            // Reloaded on every render so the handles follow the element's current shape.
            CustomHandleInfo = pathHandler.GetAdditionalHandles();
            if (CustomHandleInfo?.Handles.Count > 0)
            {
                DrawHandleGeometry(element, drawingContext);
            }
        }

        private void DrawHandleGeometry(IElement element, DrawingContext dc)
        {
            var bounds = ScreenCanvas.InfoProvider.GetAbsoluteElementBounds(element);
            var parent = element.GetParent();
            // Outer rotation comes from the parent's screen angle; an element with no parent is
            // drawn unrotated.
            var angle = parent is not null ? ScreenCanvas.InfoProvider.GetRotationAngleRelativeToScreen(parent) : 0;

            // Counts pushed transforms so the loop at the end pops exactly as many, leaving the
            // context balanced.
            var tanfsCount = 0;

            if (angle != 0)
            {
                var rotateTransform = new RotateTransform
                {
                    Angle = angle,
                    CenterX = bounds.AbsoluteLocation.Center.X,
                    CenterY = bounds.AbsoluteLocation.Center.Y,
                };
                dc.PushTransform(rotateTransform);
                tanfsCount++;
            }
            if (element is ContainerVisual containerVisual)
            {

                // The container's own rotation is taken either directly or from the first
                // RotateTransform inside a TransformGroup; if there is none, only the two
                // translations are pushed.
                var rotateTransformCon = containerVisual.Transform as RotateTransform ?? (containerVisual.Transform as TransformGroup)?.Children.OfType<RotateTransform>().FirstOrDefault();
                // Translate, rotate, translate back: the container's rotation is applied with its
                // center measured from the bounds origin instead of from (0,0).
                var translateTransform = new TranslateTransform(bounds.Bounds.X, bounds.Bounds.Y);
                dc.PushTransform(translateTransform);
                tanfsCount++;

                if (rotateTransformCon is not null)
                {
                    dc.PushTransform(rotateTransformCon);
                    tanfsCount++;
                }

                translateTransform = new TranslateTransform(-bounds.Bounds.X, -bounds.Bounds.Y);
                dc.PushTransform(translateTransform);
                tanfsCount++;
            }

            // Paths are drawn before squares so the squares sit on top.
            DrawHandlePaths(dc, bounds.AbsoluteLocation.TopLeft);
            DrawHandleRects(dc, bounds.AbsoluteLocation.TopLeft);

            while (tanfsCount-- > 0)
            {
                dc.Pop();
            }
        }

        private void DrawHandleRects(DrawingContext dc, Point offset)
        {
            var zoom = ScreenCanvas.ZoomPanController.Zoom;
            var size = 8d / zoom;
            var delta = 8d / (2 * zoom);
            foreach (var handle in CustomHandleInfo.Handles.Where(h => h.IsVisible))
            {
                // Chain lines are drawn before each square, so a handle's own square covers the
                // start of its lines.
                DrawHandleChain(dc, offset, handle);

                var rect = new Rect(offset.X + handle.X - delta, offset.Y + handle.Y - delta, size, size);
                var brush = Fill;
                // A handle color with non-zero alpha overrides the layer fill; a fully transparent
                // color means "use the default".
                if (handle.Color.A > 0)
                {
                    brush = new SolidColorBrush(handle.Color);
                }
                dc.DrawRectangle(brush, Pen, rect);
            }
        }

        private void DrawHandleChain(DrawingContext dc, Point offset, Handle handle)
        {
            foreach (var child in GetChildHandles(handle.Id))
            {
                dc.DrawLine(HandleChainPen, new Point(offset.X + handle.X, offset.Y + handle.Y), new Point(offset.X + child.X, offset.Y + child.Y));
            }
        }

        /// <summary>
        /// Children are matched by ParentId; a handle with no children draws no chain lines.
        /// </summary>
        private IEnumerable<Handle> GetChildHandles(int parentId)
        {
            return from h in CustomHandleInfo.Handles
                   where h.ParentId == parentId
                   select h;
        }

        private void DrawHandlePaths(DrawingContext dc, Point offset)
        {
            if (CustomHandleInfo.HandlePaths.Count == 0)
            {
                return;
            }
            foreach (var handlePath in CustomHandleInfo.HandlePaths.Where(h => h.IsVisible))
            {
                DrawHighlightPath(handlePath, dc, offset);
                DrawHandlePath(dc, handlePath, offset, GuideLinePen);
            }
        }

        private void DrawHighlightPath(HandlePath handlePath, DrawingContext dc, Point offset)
        {
            // Highlighting needs a selected id above 0, a positive line thickness and a non-empty
            // color map. The color is looked up by selected handle id, then by the path's EndId.
            if (_selectedHandleId <= 0 || CustomHandleInfo.OptionalLineThickness <= 0 || CustomHandleInfo.IdColorMap.Count == 0)
            {
                return;
            }

            if (!CustomHandleInfo.IdColorMap.TryGetValue(_selectedHandleId, out var childDict))
            {
                return;
            }
            if (!childDict.TryGetValue(handlePath.EndId, out var color))
            {
                return;
            }
            var highlightPen = new Pen(new SolidColorBrush(color), CustomHandleInfo.OptionalLineThickness);
            // The highlight is drawn before the guide line, so the thinner guide line stays
            // visible on top. This call also records the path a second time for hit testing.
            DrawHandlePath(dc, handlePath, offset, highlightPen);
        }

        private void DrawHandlePath(DrawingContext dc, HandlePath handlePath, Point offset, Pen pen)
        {
            // Commands are read in order and consume Data values: M and L take 2 values each, C
            // takes 6. For example, "MLC" reads 10 numbers: a start point, a line end, and two
            // control points plus an end point. Unknown letters consume nothing.
            var dataIndex = 0;
            var figure = new PathFigure();
            var data = handlePath.Data;
            foreach (var c in handlePath.Commands)
            {
                switch (c)
                {
                    case 'M':
                        var x = data[dataIndex] + offset.X;
                        var y = data[dataIndex + 1] + offset.Y;
                        // All commands build one figure, so a later M only moves its start point.
                        figure.StartPoint = new Point(x, y);
                        dataIndex += 2;
                        break;
                    case 'L':
                        var x2 = data[dataIndex] + offset.X;
                        var y2 = data[dataIndex + 1] + offset.Y;
                        var lineSegment = new LineSegment
                        {
                            Point = new Point(x2, y2)
                        };
                        figure.Segments.Add(lineSegment);
                        dataIndex += 2;
                        break;
                    case 'C':
                        var bezierSegment = new BezierSegment
                        {
                            Point1 = new Point(data[dataIndex] + offset.X, data[dataIndex + 1] + offset.Y),
                            Point2 = new Point(data[dataIndex + 2] + offset.X, data[dataIndex + 3] + offset.Y),
                            Point3 = new Point(data[dataIndex + 4] + offset.X, data[dataIndex + 5] + offset.Y),
                        };
                        figure.Segments.Add(bezierSegment);
                        dataIndex += 6;
                        break;
                }
            }
            var pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(figure);
            dc.DrawGeometry(null, pen, pathGeometry);
            // The invisible wide stroke is drawn as well, so the rendered area around the path
            // includes the hit band.
            dc.DrawGeometry(null, HitTestPen, pathGeometry);
            // Recorded for TryHitTestHandlePath, in the untransformed coordinates used while
            // drawing.
            _handlePaths.Add((handlePath, pathGeometry));
        }
    }
}
