/*
 * Visual for a group that keeps its own bounds and its children's geometry consistent in both
 * directions. When children are added, removed or change bounds, it queues a background
 * ResizeGroup. That call fits the group to the union of the children's bounds, offsets the
 * children so they stay in place and then resizes a parent group. When the group's Width or Height
 * changes, it scales each child from the OriginalX/Y/Width/Height values that CacheSizes stored.
 * The Rescaling flag, together with checks for dragging and for group/ungroup actions, keeps the
 * two paths from triggering each other. A point or geometry counts as a hit only when it touches a
 * thick stroke along the group's rectangle.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using BelleRo.ScreenDesigner.Core.Contracts;
using BelleRo.ScreenDesigner.Core.Editor;
using BelleRo.ScreenDesigner.Core.Extensions;
using Bellero.Shared.Helpers;
using Domain.Core.ScreenDesign;

namespace BRASANO.Core.GraphicObjects
{
    public class GroupGraphicVisual : ContainerGraphicVisual
    {
        /// <summary>
        /// Group size at the last CacheSizes call, clamped to MaxSizeLimit; ResizeChildren divides
        /// by it to get scale factors.
        /// </summary>
        private Size? _originalSize;
        /// <summary>
        /// Shared by all instances; created and frozen on the first hit test.
        /// </summary>
        private static Pen _hitTestPen;
        /// <summary>
        /// Upper bound on the width and height used for hit testing, the cached size and scaling.
        /// </summary>
        private const int MaxSizeLimit = 5000;
        /// <summary>
        /// The queued background resize, kept so a newer request can cancel it and a drag or
        /// property change can run it at once.
        /// </summary>
        private DispatcherOperation _delayedResizeOperation;

        public override bool IsGroupObject => true;

        public int ArrangeX { get; set; }

        public int ArrangeY { get; set; }
        /// <summary>
        /// Runs the script entry DesignTimeArrangeObject with both visuals when the script defines
        /// it, and otherwise does nothing.
        /// </summary>
        public void DesignTimeArrangeObject(GraphicVisualBase self, GraphicVisualBase child)
        {

            if (Script.ContainsKey("DesignTimeArrangeObject"))
            {
                Script.Invoke("DesignTimeArrangeObject", self, child);
            }
        }


        /// <summary>
        /// True while this group is rewriting its own geometry or its children's; the change
        /// handlers check it so they do not start another resize.
        /// </summary>
        public bool Rescaling { get; private set; }

        public void EndRescaling()
        {
            Rescaling = false;
        }

        public void StartRescaling()
        {
            Rescaling = true;
        }

        public GroupGraphicVisual(GraphicObject model) : base(model)
        {

        }



        /// <summary>
        /// Left empty: hit testing is done through geometry in HitTestCore.
        /// </summary>
        protected override void DrawHitTestArea(DrawingContext dc)
        {

        }

        private void OnChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // No resize while unhosted, rescaling, dragging, or while a group or ungroup action is
            // running; a finished drag resizes in NotifyElementDragStateChange.
            if (Host is null || Rescaling || IsDragging() || IsGrouping())
            {
                return;
            }

            ResizeDelayed();
        }

        /// <summary>
        /// Applies the same suppression rules as collection changes before the base notification
        /// runs.
        /// </summary>
        protected override void OnChildrenBoundsChanged()
        {
            if (!Rescaling && !IsDragging() && !IsGrouping())
            {
                ResizeDelayed();
            }

            base.OnChildrenBoundsChanged();
        }

        private void ResizeDelayed()
        {
            // Only the latest request survives, so several changes in one dispatcher cycle
            // collapse into one ResizeGroup at Background priority.
            if (_delayedResizeOperation?.Status == DispatcherOperationStatus.Pending)
            {
                _delayedResizeOperation.Abort();
            }

            _delayedResizeOperation = Dispatcher.InvokeAsync(ResizeGroup, DispatcherPriority.Background);
        }

        public override UndoRedoDataCollection PrepareUndoRedoDataForElementDrag(DragInfo dragInfo, IList<IElement> elements)
        {
            // Flushes a queued resize first so the undo snapshot captures the settled geometry and
            // not values that are about to change.
            FinishPendingResize();
            return base.PrepareUndoRedoDataForElementDrag(dragInfo, elements);
        }

        /// <summary>
        /// Runs a queued resize synchronously instead of waiting for the dispatcher; does nothing
        /// when none is pending.
        /// </summary>
        private void FinishPendingResize()
        {
            if (_delayedResizeOperation?.Status != DispatcherOperationStatus.Pending)
            {
                return;
            }

            _delayedResizeOperation.Abort();
            ResizeGroup();
        }

        public override UndoRedoDataCollection PrepareUndoRedoDataForElementPositionalPropertyChange(IList<IElement> elements)
        {
            FinishPendingResize();
            return base.PrepareUndoRedoDataForElementPositionalPropertyChange(elements);
        }

        public override void NotifyElementDragStateChange(DraggingState draggingState)
        {
            if (draggingState == DraggingState.Completed)
            {
                // Resizing was suppressed while dragging, so it runs here once, and only when the
                // first selected item's parent is this group.
                if (Host is ScreenCanvas screenCanvas && ReferenceEquals(this, screenCanvas.SelectedItems?.FirstOrDefault().GetParent()))
                {
                    ResizeGroup();
                }
            }

            base.NotifyElementDragStateChange(draggingState);
        }

        /// <summary>
        /// Fits the group to its children's bounds while keeping the children where they appear.
        /// </summary>
        private void ResizeGroup()
        {
            try
            {
                if (!Children.Any())
                {
                    return;
                }

                Rescaling = true;

                // Records where the first child sits relative to the group's parent before
                // anything moves, so any shift can be undone at the end.
                var elementOldPosition = GetElementPositionRelativeToGroupAncestor(Children[0]);

                int oldAngle = Angle;
                // Bounds are compared unrotated; the angle is restored afterwards, also on the
                // early return below.
                Angle = 0;

                var oldBounds = GetBounds();
                var newBounds = GetChildrenBounds();

                if (oldBounds == newBounds)
                {
                    Angle = oldAngle;
                    return;
                }

                // Example: old bounds at (100,50) and children's union at (90,60) give a delta of
                // (10,-10). Each child's Left grows by 10 and its Top drops by 10 while the group
                // moves to (90,60), so the children keep their positions.
                int deltaX = (oldBounds.X - newBounds.X).RoundToInt();
                int deltaY = (oldBounds.Y - newBounds.Y).RoundToInt();

                foreach (var child in Children)
                {
                    child.Left += deltaX;
                    child.Top += deltaY;
                }

                Left = newBounds.Left.RoundToInt();
                Top = newBounds.Top.RoundToInt();
                Width = newBounds.Width.RoundToInt();
                Height = newBounds.Height.RoundToInt();

                Angle = oldAngle;

                // With the angle restored, the new size can change where the first child lands;
                // the group is moved by that difference to cancel it.
                var elementNewPosition = GetElementPositionRelativeToGroupAncestor(Children[0]);
                Left += (elementOldPosition.X - elementNewPosition.X).RoundToInt();
                Top += (elementOldPosition.Y - elementNewPosition.Y).RoundToInt();

                // resize parent
                if (Parent is GroupGraphicVisual parentGroup)
                {
                    // The parent's bounds depend on this group's, so the fit cascades upward until
                    // a parent is not a group.
                    parentGroup.ResizeGroup();
                }
            }
            finally
            {
                // Cleared on the early returns too; a flag left true would block both the resize
                // of the group and the scaling of its children.
                Rescaling = false;
            }
        }

        private Point GetElementPositionRelativeToGroupAncestor(IElement child)
        {
            var childVisual = child.ToVisual();

            // Takes the group's own parent as the reference, or the host when that parent has no
            // visual.
            var ancestor = child.GetParent().GetParent().AsVisual()
                            ?? Host.ToVisual();

            var transform = childVisual.TransformToAncestor(ancestor);
            return transform.Transform(new Point(0, 0));
        }

        private Rect GetChildrenBounds()
        {
            var childrenBounds = Rect.Empty;
            // Child bounds are measured in the nearest container ancestor's coordinates, so each
            // child's transforms are included.
            var rootCanvas = this.EnumerateAncestors()
                                .OfType<Visual>()
                                .FirstOrDefault(p => p is IContainerElement || p is ElementContainer);

            if (rootCanvas is null)
            {
                // Without such an ancestor the result is Rect.Empty.
                return childrenBounds;
            }

            foreach (var child in Children)
            {
                Rect childBounds = child.ToVisual().TransformToAncestor(rootCanvas).TransformBounds(new Rect(0, 0, child.ActualWidth, child.ActualHeight));
                // Rotated children add their axis-aligned bounding boxes, so the union can be
                // larger than the children themselves.
                childrenBounds.Union(childBounds);
            }

            return childrenBounds;
        }

        public override void BeginDrag()
        {
            // A resize drag then scales children from the size the group had before the drag
            // started.
            CacheSizes(GetActualWidth(), GetActualHeight());
            base.BeginDrag();
        }

        private void CacheSizes(int actualWidth, int actualHeight)
        {
            // Example: a 6000 x 300 group caches 5000 x 300.
            _originalSize = new Size(Math.Min(actualWidth, MaxSizeLimit), Math.Min(actualHeight, MaxSizeLimit));
            UpdateChildrenOriginalSize();
        }

        /// <summary>
        /// Saves the size of the element for resizing of its respective children.
        /// </summary>
        public void CacheSizes()
        {
            CacheSizes(GetActualWidth(), GetActualHeight());
        }

        /// <summary>
        /// Called when the actual size is changing.
        /// </summary>
        /// <param name="currentWidth">The actual width.</param>
        /// <param name="currentHeight">The actual height.</param>
        protected override void OnActualSizeChanging(int? currentWidth, int? currentHeight)
        {
            // A null size falls back to the desired size.
            currentWidth ??= DesiredWidth;
            currentHeight ??= DesiredHeight;

            // During a drag the cache keeps its BeginDrag values, so each drag step scales from
            // the start size and the steps do not compound.
            if (ShouldResizeChildren() && !IsDragging())
            {
                if (currentWidth > 0 && currentHeight > 0)
                {
                    CacheSizes(currentWidth.Value, currentHeight.Value);
                }
            }

            base.OnActualSizeChanging(currentWidth, currentHeight);
        }

        /// <summary>
        /// Called when an element's property is changed.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            // A Width or Height change scales the children, unless the group is rescaling,
            // grouping or has no parent.
            if ((propertyName == "Width" || propertyName == "Height") && ShouldResizeChildren())
            {
                ResizeChildren();
            }
        }

        private bool ShouldResizeChildren()
        {
            return !(Parent is null || IsGrouping() || Rescaling);
        }

        private void ResizeChildren()
        {
            try
            {
                Rescaling = true;
                // Relies on CacheSizes having run, as InitializeOverride and BeginDrag ensure.
                Debug.Assert(_originalSize.HasValue, "_originalSize != null");
                var originalSize = _originalSize.Value;
                var newSize = new Size(GetActualWidth(), GetActualHeight());

                // Example: cached width 200 and new width 300 give a factor of 1.5, so a child
                // with OriginalX 40 and OriginalWidth 100 gets Left 60 and Width 150. A zero
                // cached dimension gives factor 0, which leaves that axis untouched.
                double scalingFactorWidth = DoubleUtil.IsZero(originalSize.Width) ? 0 : newSize.Width / originalSize.Width;
                double scalingFactorHeight = DoubleUtil.IsZero(originalSize.Height) ? 0 : newSize.Height / originalSize.Height;

                foreach (IElement child in Children)
                {
                    if (scalingFactorWidth > 0)
                    {
                        child.Left = ((int)child["OriginalX"] * scalingFactorWidth).RoundToInt();
                        child.Width = ((int)child["OriginalWidth"] * scalingFactorWidth).RoundToInt();
                    }

                    if (scalingFactorHeight > 0)
                    {
                        child.Top = ((int)child["OriginalY"] * scalingFactorHeight).RoundToInt();
                        child.Height = ((int)child["OriginalHeight"] * scalingFactorHeight).RoundToInt();
                    }
                }
            }
            finally
            {
                Rescaling = false;
            }
        }

        /// <summary>
        /// Update the pseudo-properties so that the child elements can be resized when the group is resized.
        /// </summary>
        private void UpdateChildrenOriginalSize()
        {
            // Stores each child's position and actual size as pseudo-properties that
            // ResizeChildren later reads back.
            foreach (var child in Children)
            {
                child["OriginalX"] = child.X;
                child["OriginalY"] = child.Y;
                child["OriginalWidth"] = child.ActualWidth;
                child["OriginalHeight"] = child.ActualHeight;
            }
        }

        private bool IsGrouping()
        {
            return Host is ScreenCanvas mdi && (mdi.CurrentAction == EditorAction.Ungroup || mdi.CurrentAction == EditorAction.Group);
        }

        private bool IsDragging()
        {
            return Host is ScreenCanvas screenCanvas && screenCanvas.IsDragging;
        }

        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            if (hitTestParameters is null)
                throw new ArgumentNullException(nameof(hitTestParameters));

            (Pen hitTestPen, Geometry hitTestGeometry) = InitializeHitTestPenAndGeometry();

            // Only a 10-unit-wide stroke along the outline counts as a hit, so the group's
            // interior does not hit the group itself.
            var result = hitTestGeometry.StrokeContainsWithDetail(hitTestPen, hitTestParameters.HitGeometry);

            return result == IntersectionDetail.Empty
                ? null
                : new GeometryHitTestResult(this, result);
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            if (hitTestParameters is null)
                throw new ArgumentNullException(nameof(hitTestParameters));

            (Pen hitTestPen, Geometry hitTestGeometry) = InitializeHitTestPenAndGeometry();

            return hitTestGeometry.StrokeContains(hitTestPen, hitTestParameters.HitPoint)
                    ? new PointHitTestResult(this, hitTestParameters.HitPoint)
                    : null;
        }

        private (Pen hitTestPenAndGeometry, Geometry geometry) InitializeHitTestPenAndGeometry()
        {
            var pen = InitializeHitTestPen();
            // A rectangle in local coordinates, sized with the clamped dimensions.
            var geometry = new RectangleGeometry(new Rect(0, 0, GetActualWidth(), GetActualHeight()));
            return (pen, geometry);
        }

        /// <summary>
        /// A null Width uses DesiredWidth; the result is clamped to 1..MaxSizeLimit.
        /// </summary>
        private int GetActualWidth() => Math.Min(Math.Max(1, Width ?? DesiredWidth), MaxSizeLimit);

        private int GetActualHeight() => Math.Min(Math.Max(1, Height ?? DesiredHeight), MaxSizeLimit);

        private static Pen InitializeHitTestPen()
        {
            if (_hitTestPen != null)
            {
                return _hitTestPen;
            }

            // Creates a pen with a non-zero width for hit testing.
            _hitTestPen = new Pen(Brushes.Black, 10);
            // Freezing makes the shared pen immutable so all instances can reuse it.
            _hitTestPen.Freeze();
            return _hitTestPen;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void InitializeOverride()
        {
            // Unsubscribing first keeps repeated initialization from attaching the handler twice.
            Children.CollectionChanged -= OnChildrenCollectionChanged;
            Children.CollectionChanged += OnChildrenCollectionChanged;

            // Caches the initial sizes so the first scaling of the children has a divisor.
            CacheSizes(GetActualWidth(), GetActualHeight());
            base.InitializeOverride();
        }

        /// <summary>
        /// Cleans up this instance for garbage collection.
        /// </summary>
        protected override void CleanupOverride()
        {
            // Detaches the handler so a cleaned-up group stops queuing resizes.
            Children.CollectionChanged -= OnChildrenCollectionChanged;
            base.CleanupOverride();
        }
    }
}
