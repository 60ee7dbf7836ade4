/*
 * Computes where editor elements sit relative to the screen canvas and which elements are
 * top-level. Offsets and angles are summed over an element and its ancestors, using the shared
 * ancestor walk in EnumerateSelfAndParents. GetAbsoluteElementBounds combines three steps:
 * unrotated screen bounds, summed angle, then the rotation-adjusted centre and top-left.
 * GetElementArea and GetFirstLevelChildren read the canvas's children directly. AbsoluteLocation
 * and AbsoluteBounds are the immutable results handed back to callers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BelleRo.ScreenDesigner.Core.Contracts;
using Bellero.Shared.Helpers;

namespace BelleRo.ScreenDesigner.Core.Editor
{
    internal class ElementInfoProvider
    {
        private readonly ScreenCanvas _screenCanvas;

        public ElementInfoProvider(ScreenCanvas screenCanvas)
        {
            _screenCanvas = screenCanvas ?? throw new ArgumentNullException(nameof(screenCanvas));
        }

        /// <summary>
        /// Rotation is ignored here. For example, an element at (10,5) inside a parent at (100,50)
        /// yields (110,55).
        /// </summary>
        public Point GetLocationRelativeToScreen(IElement element)
        {
            double left = 0;
            double top = 0;

            EnumerateSelfAndParents(element).DoForAll(e =>
            {
                left += e.X;
                top += e.Y;
            });

            return new Point(left, top);
        }

        /// <summary>
        /// The position comes from the same offset sum as GetLocationRelativeToScreen, and the size
        /// is the element's own ActualWidth and ActualHeight. The result is therefore the unrotated
        /// box.
        /// </summary>
        public Rect GetBoundsRelativeToScreen(IElement element)
        {
            double left = 0;
            double top = 0;

            EnumerateSelfAndParents(element).DoForAll(e =>
            {
                left += e.X;
                top += e.Y;
            });

            return new Rect(left, top, element.ActualWidth, element.ActualHeight);
        }

        /// <summary>
        /// For example, an element at 30° inside a parent at 15° yields 45°.
        /// </summary>
        public double GetRotationAngleRelativeToScreen(IElement element)
        {
            return EnumerateSelfAndParents(element).Sum(e => e.Angle);
        }

        /// <summary>
        /// The element must be a DependencyObject or the cast throws. Only ancestors the helper
        /// yields for the IElementContainer predicate, and which also implement IElement,
        /// contribute to the sums above.
        /// </summary>
        private IEnumerable<IElement> EnumerateSelfAndParents(IElement element)
        {
            return
                ((DependencyObject)element).
                    EnumerateSelfAndAncestors(e => e is IElementContainer).
                    OfType<IElement>();
        }

        /// <summary>
        /// Each element's local box is mapped through its real visual transforms, rotation
        /// included, into the container's space and then unioned. With no children the result stays
        /// Rect.Empty.
        /// </summary>
        public Rect GetElementArea()
        {
            Rect result = Rect.Empty;

            foreach (IElement descendant in _screenCanvas.Children.EnumerateSelfAndDescendants())
            {
                Rect bounds = new Rect(0, 0, descendant.ActualWidth, descendant.ActualHeight);
                bounds = ((Visual)descendant).TransformToAncestor((Visual)_screenCanvas.Container).TransformBounds(bounds);
                // A union with Rect.Empty gives just the other rectangle, so the first element
                // seeds the result.
                result.Union(bounds);
            }

            return result;
        }

        public IEnumerable<IElement> GetFirstLevelChildren()
        {
            return GetMovableChildren(_screenCanvas.Children);
        }

        /// <summary>
        /// A non-movable container is replaced by its descendants, flattened recursively, and only
        /// those that are movable or resizable are kept. Any other element is yielded as is, even
        /// when it is not movable.
        /// </summary>
        private static IEnumerable<IElement> GetMovableChildren(IList<IElement> elements)
        {
            foreach (IElement element in elements)
            {
                if (element is IContainerElement container &&
                    element.IsMovable == false)
                {
                    foreach (IElement childElement in GetMovableChildren(container.Children))
                    {
                        if (childElement.IsMovable || childElement.IsResizable)
                        {
                            yield return childElement;
                        }
                    }
                    continue;
                }
                yield return element;
            }
        }

        /// <summary>
        /// The returned Bounds keeps the unrotated width and height but moves its origin to the
        /// rotation-adjusted top-left. RelativeAngle carries the summed angle.
        /// </summary>
        public AbsoluteBounds GetAbsoluteElementBounds(IElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            var bounds = _screenCanvas.InfoProvider.GetBoundsRelativeToScreen(element);
            var angle = _screenCanvas.InfoProvider.GetRotationAngleRelativeToScreen(element);
            var absoluteLocation = _screenCanvas.InfoProvider.GetAbsoluteLocation(element, bounds, angle);
            bounds.X = absoluteLocation.TopLeft.X;
            bounds.Y = absoluteLocation.TopLeft.Y;
            return new AbsoluteBounds(absoluteLocation, bounds, angle);
        }

        /// <summary>
        /// The angle is only tested against zero, so when it is zero or the parent is not a Visual,
        /// the inputs come back unchanged. Otherwise, for each rotated ancestor, the centre is
        /// rotated about that ancestor's screen centre. The top-left is rotated the same way and
        /// then rotated back about the new centre, so it stays at the same offset from the centre.
        /// Example: a rect (0,0,20,10) under a 90° ancestor centred at (0,0) gives centre (-5,10)
        /// and top-left (-15,5).
        /// </summary>
        public AbsoluteLocation GetAbsoluteLocation(IElement element, Rect targetRect, double angle)
        {
            var targetTopLeft = targetRect.TopLeft;
            var targetCenter = GetCenterPoint(targetRect);
            if (DoubleUtil.AreEqual(angle, 0) == false)
            {
                if (element.GetParent() is Visual parent)
                {
                    //transform to origin
                    var rotateTransform = new RotateTransform();
                    parent.
                        EnumerateSelfAndAncestors(e => e is IElementHost).
                        OfType<IElement>().
                        DoForAll(e =>
                        {
                            var center = GetCenterPoint(e);
                            rotateTransform.CenterX = center.X;
                            rotateTransform.CenterY = center.Y;
                            rotateTransform.Angle = e.Angle;

                            targetCenter = rotateTransform.Transform(targetCenter);

                            targetTopLeft = rotateTransform.Transform(targetTopLeft);
                            targetTopLeft = new RotateTransform(-1 * rotateTransform.Angle, targetCenter.X, targetCenter.Y).Transform(targetTopLeft);
                        });
                }
            }

            return new AbsoluteLocation(targetCenter, targetTopLeft);
        }

        /// <summary>
        /// The centre is taken from the unrotated screen bounds.
        /// </summary>
        public Point GetCenterPoint(IElement element)
        {
            return GetCenterPoint(_screenCanvas.InfoProvider.GetBoundsRelativeToScreen(element));
        }

        private static Point GetCenterPoint(Rect rect)
        {
            return new Point((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
        }
    }

    /// <summary>
    /// Result of GetAbsoluteLocation. The centre and the top-left are both in screen-canvas
    /// coordinates after ancestor rotations are applied.
    /// </summary>
    public readonly struct AbsoluteLocation
    {
        public Point Center { get; }

        public Point TopLeft { get; }

        public AbsoluteLocation(Point center, Point topLeft)
        {
            Center = center;
            TopLeft = topLeft;
        }
    }

    /// <summary>
    /// Combines the absolute location with the adjusted bounds and the summed rotation angle.
    /// </summary>
    public readonly struct AbsoluteBounds
    {
        public AbsoluteLocation AbsoluteLocation { get; }

        public Rect Bounds { get; }

        public double RelativeAngle { get; }

        public AbsoluteBounds(AbsoluteLocation absoluteLocation, Rect bounds, double relativeAngle)
        {
            this.AbsoluteLocation = absoluteLocation;
            Bounds = bounds;
            this.RelativeAngle = relativeAngle;
        }
    }
}
