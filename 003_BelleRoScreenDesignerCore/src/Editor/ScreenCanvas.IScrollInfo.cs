namespace BelleRo.ScreenDesigner.Core.Editor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using BelleRo.ScreenDesigner.Core.Contracts;

    /// <summary>
    /// Provides an interface for customizing the logical scrolling behavior of
    /// items hosted in the ScreenDesigner control.
    /// </summary>
    public sealed partial class ScreenCanvas
    {
        /// <summary>
        /// Padding in screen units around the design screen and the elements, so content can be
        /// scrolled a little past its edges.
        /// </summary>
        internal const double ScrollAreaExtraSpace = 24d;

        /// <summary>
        /// Coerced range of Scale: 0.1 to 4.
        /// </summary>
        private const double MinScale = 0.1;
        /// <summary>
        /// Margin in screen units added on each side of the element bounds before the extent is
        /// built.
        /// </summary>
        private const double MinExtent = 120;
        private const double MaxScale = 4d;
        private const double SmallIncrement = 10d;
        private Size _viewPortSize;
        private readonly ScaleTransform _scale;
        private readonly TranslateTransform _translate;
        private Rect _consumedBounds;
        private Rect _totalElementBounds;
        private bool _zoomChanging;
        private bool _renderDirty;
        private int _suspendCount;

        /// <summary>
        /// Gets or sets a value indicating whether this instance can scroll horizontally.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can scroll horizontally; otherwise, <c>false</c>.
        /// </value>
        public bool CanHorizontallyScroll { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can vertically scroll.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can vertically scroll; otherwise, <c>false</c>.
        /// </value>
        public bool CanVerticallyScroll { get; set; }

        /// <summary>
        /// Gets or sets the extent.
        /// </summary>
        /// <value>The extent.</value>
        public Size Extent { get; private set; }

        /// <summary>
        /// Gets the height of the extent.
        /// </summary>
        /// <value>The height of the extent.</value>
        public double ExtentHeight
        {
            get
            {
                // The extent is scaled, and a negative top adds the space above the origin. A
                // positive pan, where the content is moved down inside the viewport, adds room
                // only when the content then runs past the viewport bottom.
                var height = (Extent.Height + Math.Abs(_consumedBounds.Y)) * _scale.ScaleY;
                var offset = ZoomPanController.PanOffset;
                if (offset.Y <= 0)
                {
                    return height - offset.Y;
                }

                return (offset.Y + height) > ViewportHeight ? height + offset.Y : height;
            }
        }

        /// <summary>
        /// Gets the width of the extent.
        /// </summary>
        /// <value>The width of the extent.</value>
        public double ExtentWidth
        {
            get
            {
                // Same rule as ExtentHeight on the horizontal axis. Example: extent 1072, left
                // -24, scale 2 and no pan gives (1072+24)*2 = 2192.
                var width = (Extent.Width + Math.Abs(_consumedBounds.X)) * _scale.ScaleX;

                var offset = ZoomPanController.PanOffset;
                if (offset.X <= 0)
                {
                    return width - offset.X;
                }

                return (offset.X + width) > ViewportWidth ? width + offset.X : width;
            }
        }

        /// <summary>
        /// Gets or sets the small scroll increment.
        /// </summary>
        /// <value>The small scroll increment.</value>
        public Size SmallScrollIncrement { get; set; } = new Size(SmallIncrement, SmallIncrement);

        /// <summary>
        /// Scrolls down within content by one logical unit.
        /// </summary>
        public void LineDown()
        {
            // Every line step uses ScaleX for both axes, so a step is 10 units times the zoom.
            // This only matches vertical zoom while scaling stays uniform.
            SetVerticalOffset(VerticalOffset + (SmallScrollIncrement.Height * _scale.ScaleX));
        }

        /// <summary>
        /// Scrolls left within content by one logical unit.
        /// </summary>
        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - (SmallScrollIncrement.Width * _scale.ScaleX));
        }

        /// <summary>
        /// Scrolls right within content by one logical unit.
        /// </summary>
        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + (SmallScrollIncrement.Width * _scale.ScaleX));
        }

        /// <summary>
        /// Scrolls up within content by one logical unit.
        /// </summary>
        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - (SmallScrollIncrement.Height * _scale.ScaleX));
        }

        /// <summary>
        /// Forces content to scroll until the coordinate space of a
        /// System.Windows.Media.Visual object is visible.
        /// </summary>
        /// <param name="visual">A System.Windows.Media.Visual that becomes
        /// visible.</param>
        /// <param name="rectangle">A bounding rectangle that identifies the coordinate space to make visible.</param>
        /// <returns>
        /// A System.Windows.Rect that is visible.
        /// </returns>
        public Rect MakeVisible(System.Windows.Media.Visual visual, Rect rectangle)
        {
            // Only elements are scrolled into view; any other visual returns the requested
            // rectangle unchanged.
            if (visual is IElement e)
            {
                return ZoomPanController.ScrollIntoView(e, animate: true);
            }

            return rectangle;
        }

        /// <summary>
        /// Scrolls down within content after a user clicks the wheel button on a
        /// mouse.
        /// </summary>
        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + (SmallScrollIncrement.Height * _scale.ScaleX));
        }

        /// <summary>
        /// Scrolls left within content after a user clicks the wheel button on a
        /// mouse.
        /// </summary>
        public void MouseWheelLeft()
        {
            // MouseWheelLeft scrolls the offset up and MouseWheelRight scrolls it down, the
            // reverse of LineLeft and LineRight.
            SetHorizontalOffset(HorizontalOffset + (SmallScrollIncrement.Width * _scale.ScaleX));
        }

        /// <summary>
        /// Scrolls right within content after a user clicks the wheel button on a
        /// mouse.
        /// </summary>
        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset - (SmallScrollIncrement.Width * _scale.ScaleX));
        }

        /// <summary>
        /// Scrolls up within content after a user clicks the wheel button on a
        /// mouse.
        /// </summary>
        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - (SmallScrollIncrement.Height * _scale.ScaleX));
        }

        /// <summary>
        /// Scrolls down within content by one page.
        /// </summary>
        public void PageDown()
        {
            // A page is one full viewport; the offset is clamped in SetVerticalOffset.
            SetVerticalOffset(VerticalOffset + _viewPortSize.Height);
        }

        /// <summary>
        /// Scrolls left within content by one page.
        /// </summary>
        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - _viewPortSize.Width);
        }

        /// <summary>
        /// Scrolls right within content by one page.
        /// </summary>
        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + _viewPortSize.Width);
        }

        /// <summary>
        /// Scrolls up within content by one page.
        /// </summary>
        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - _viewPortSize.Height);
        }

        /// <summary>
        /// Gets or sets a ScrollViewer element that controls scrolling behavior.
        /// </summary>
        /// <value>The scroll viewer.</value>
        public ScrollViewer? ScrollOwner { get; set; }

        /// <summary>
        /// Sets the amount of horizontal offset.
        /// </summary>
        /// <param name="offset">The degree to which content is horizontally offset from the containing viewport.</param>
        public void SetHorizontalOffset(double offset)
        {
            // The offset is clamped to 0 up to ExtentWidth - ViewportWidth, then turned into a
            // negative translation. A positive pan is kept as a base, and the origin shift for a
            // negative left is added back.
            var panOffset = ZoomPanController.PanOffset;
            var left = Math.Max(Math.Min(offset, ExtentWidth - ViewportWidth), 0);
            left = panOffset.X > 0 ? panOffset.X - left : -left;
            // Example: left -24 at scale 2 adds 48, so offset 0 shows the padded left edge of the
            // extent.
            left -= _consumedBounds.Left * _scale.ScaleX;

            _translate.X = left;
            OnScrollChanged();
        }

        /// <summary>
        /// Sets the amount of vertical offset.
        /// </summary>
        /// <param name="offset">The degree to which content is vertically offset from the containing viewport.</param>
        public void SetVerticalOffset(double offset)
        {
            var top = Math.Max(Math.Min(offset, ExtentHeight - ViewportHeight), 0);
            var panOffset = ZoomPanController.PanOffset;
            top = panOffset.Y > 0 ? panOffset.Y - top : -top;
            top -= _consumedBounds.Top * _scale.ScaleY;

            _translate.Y = top;
            OnScrollChanged();
        }

        /// <summary>
        /// Gets the horizontal offset.
        /// </summary>
        /// <value>The horizontal offset.</value>
        public double HorizontalOffset
        {
            get
            {
                // The inverse of SetHorizontalOffset: it undoes the pan base and the origin shift,
                // so reading the offset returns what was set.
                var translateX = -_translate.X;
                var panOffset = ZoomPanController.PanOffset;
                if (panOffset.X > 0)
                {
                    translateX += panOffset.X;
                }

                return (translateX) + Math.Abs(_consumedBounds.Left * _scale.ScaleX);
            }
        }

        /// <summary>
        /// Gets the vertical offset.
        /// </summary>
        /// <value>The vertical offset.</value>
        public double VerticalOffset
        {
            get
            {
                var translateY = -_translate.Y;
                var panOffset = ZoomPanController.PanOffset;
                if (panOffset.Y > 0)
                {
                    translateY += panOffset.Y;
                }

                return (translateY) + Math.Abs(_consumedBounds.Top * _scale.ScaleY);
            }
        }

        /// <summary>
        /// Gets the viewport height.
        /// </summary>
        /// <value>The height of the viewport.</value>
        public double ViewportHeight
        {
            get { return _viewPortSize.Height; }
        }

        /// <summary>
        /// Gets the viewport width.
        /// </summary>
        /// <value>The width of the viewport.</value>
        public double ViewportWidth
        {
            get { return _viewPortSize.Width; }
        }

        /// <summary>
        /// Gets the visible rect.
        /// </summary>
        public Rect GetVisibleRect()
        {
            // The visible rectangle is grown by one scroll step on the left and top and by two on
            // the right and bottom. The translation is used here but not the scale, so the values
            // are in zoomed pixels.
            return new Rect(
                    new Point(-_translate.X - SmallScrollIncrement.Width, -_translate.Y - SmallScrollIncrement.Height),
                    new Point(_viewPortSize.Width - _translate.X + (2 * SmallScrollIncrement.Width), _viewPortSize.Height - _translate.Y + (2 * SmallScrollIncrement.Height)));
        }

        /// <summary>
        /// Coerces the scale.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="baseValue">The base value.</param>
        /// <returns>The coerced scale.</returns>
        private static object CoerceScale(DependencyObject d, object baseValue)
        {
            // Example: 5 is coerced to 4 and 0.05 to 0.1. NaN passes through Math.Max and Math.Min
            // unchanged.
            return Math.Min(MaxScale, Math.Max(MinScale, (double)baseValue));
        }

        /// <summary>
        /// Called when scale changed.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The instance containing the event data.</param>
        private static void OnScaleChanged(object d, DependencyPropertyChangedEventArgs e)
        {
            ScreenCanvas screenCanvasObject = (ScreenCanvas)d;

            try
            {
                // _zoomChanging blocks the loop: a zoom from the controller sets Scale, which
                // would otherwise push the same zoom back and reset the pan.
                if (screenCanvasObject._zoomChanging)
                {
                    return;
                }

                screenCanvasObject._zoomChanging = true;

                if (screenCanvasObject.ZoomPanController != null)
                {
                    screenCanvasObject.ZoomPanController.Zoom = (double)e.NewValue;
                    // A Scale set from outside resets the translation; a zoom from the controller
                    // keeps its own pan.
                    screenCanvasObject.ZoomPanController.ResetTranslate();
                }
            }
            finally
            {
                screenCanvasObject._zoomChanging = false;
            }
        }

        /// <summary>
        /// This handler takes zoom changes from the ZoomPanController; it sets the flag so the
        /// Scale write below does not call back into the controller.
        /// </summary>
        private void OnScaleChanged(object sender, EventArgs e)
        {
            try
            {
                _zoomChanging = true;
                if (_cursorLayer.Enable)
                {
                    _cursorLayer.InvalidateVisual();
                }

                if (SelectedItems.Count > 0)
                {
                    if (_selectionLayer.Enabled)
                    {
                        _selectionLayer.InvalidateVisual();
                    }

                    if (_secondarySelectionLayer.Enabled)
                    {
                        _secondarySelectionLayer.InvalidateVisual();
                    }
                }

                // ScaleX is copied into Scale; the code treats scaling as uniform.
                Scale = _scale.ScaleX;
                OnScrollChanged();
                _actionControlLayer.Invalidate();
            }
            finally
            {
                _zoomChanging = false;
            }
        }

        public static ScreenCanvas GetCanvas(DependencyObject child)
        {
            return child.FindSelfOrAncestor<ScreenCanvas>();
        }

        private void OnScrollChanged()
        {
            if (SelectedItems.Count > 0)
            {
                if (_selectionLayer.Enabled)
                {
                    _selectionLayer.InvalidateVisual();
                }

                if (_secondarySelectionLayer.Enabled)
                {
                    _secondarySelectionLayer.InvalidateVisual();
                }
            }

            // The screen position is the translation divided by the zoom. Example: a translation
            // of -200 at scale 2 gives -100.
            ScreenX = _translate.X / _scale.ScaleX;
            ScreenY = _translate.Y / _scale.ScaleY;
            InvalidateScrollInfo();
        }

        public void InvalidateScrollInfo()
        {
            ScrollOwner?.InvalidateScrollInfo();
        }

        /// <summary>
        /// Calls can nest; one Invalidate runs after the outermost token is disposed, and only when
        /// a call came in while suspended.
        /// </summary>
        internal IDisposable SuspendInvalidation()
        {
            return new Suspend(this);
        }

        public object? GetCommandState(string key)
        {
            Dispatcher.VerifyAccess();
            _commandStates.TryGetValue(key, out object? value);
            return value;
        }

        public void SetCommandState(string key, object? state)
        {
            Dispatcher.VerifyAccess();
            // A null state is stored as a null value; the key stays in the dictionary.
            _commandStates[key] = state!;
        }

        public void ClearCommandStates()
        {
            Dispatcher.VerifyAccess();
            _commandStates.Clear();
        }

        private sealed class Suspend : IDisposable
        {
            /// <summary>
            /// Set to null on dispose so a second Dispose does not lower the count again.
            /// </summary>
            private ScreenCanvas? _owner;

            public Suspend(ScreenCanvas owner)
            {
                _owner = owner;
                _owner._suspendCount++;
            }

            public void Dispose()
            {
                if (_owner == null)
                {
                    return;
                }

                _owner._suspendCount--;
                if (_owner._suspendCount == 0 && _owner._renderDirty)
                {
                    _owner.Invalidate();
                }

                _owner = null;
            }
        }
    }
}
