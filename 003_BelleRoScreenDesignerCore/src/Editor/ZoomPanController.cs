using System.Runtime.CompilerServices;
#region usings

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Bellero.Shared.Helpers;
using BelleRo.ScreenDesigner.Core.Contracts;

#endregion

namespace BelleRo.ScreenDesigner.Core.Editor
{
    /// <summary>
    ///     Provides properties and method that makes it easy to add scaling and panning capabilities to any control.
    /// </summary>
    public class ZoomPanController : Animatable
    {
        #region Fields

        /// <summary>
        /// Lower bound for zoom and the base step per wheel click or key press; each step
        /// multiplies or divides zoom by 1 - 0.1.
        /// </summary>
        private const double Sensitivity = 0.1;
        private const double DefaultZoomTime = 100;
        private const double MaxZoomTime = 300;
        /// <summary>
        /// Padding in pixels kept between a target rectangle and the viewport edge when zooming or
        /// scrolling to it.
        /// </summary>
        private const int Margin = 48;

        #region Zoom properties

        private double _zoom;
        private double _newZoom;
        private Point _offset;
        private Point _mouse;
        private Point _onTarget;
        private long _startTime;
        private double _lastAmount;
        private double _zoomTime = DefaultZoomTime;

        #endregion

        #region ZoomToRect properties

        private Rect _targetRect;

        #endregion

        private readonly FrameworkElement _elementContainer;
        private readonly ScreenCanvas _screenCanvas;

        #region Translate properties

        private Point _mouseDownPoint;
        private bool _dragging;

        #endregion

        #region Translate Properties

        private Point _startTranslate;

        #endregion

        #region Middle mouse button auto-scroll

        private bool _autoScrolling;
        private Point _startPos;

        #endregion

        #endregion

        #region DependencyProperties

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(Point), typeof(ZoomPanController));

        public static readonly DependencyProperty ZoomToPointProperty =
            DependencyProperty.Register("ZoomToPoint", typeof(double), typeof(ZoomPanController));

        public static readonly DependencyProperty ZoomToRectProperty =
            DependencyProperty.Register("ZoomToRect", typeof(double), typeof(ZoomPanController));

        /// <summary>
        /// Animated only by ZoomToRect; OnPropertyChanged routes its values into the zoom field.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("ScaleProperty", typeof(double), typeof(ZoomPanController));

        #endregion

        #region Events

        public event EventHandler ZoomChanged;

        public event EventHandler PanChanged;

        #endregion

        #region Public Properties

        /// <summary>
        ///     Property to set/retrieve the zoom
        /// </summary>
        public double Zoom
        {
            get => _zoom;

            set
            {
                // Zoom is always clamped to the range 0.1 to 4, the same limits SetZoomField
                // enforces.
                value = Math.Min(4, Math.Max(Sensitivity, value));
                // Running animations would overwrite the value set here on their next tick, so
                // they are stopped first.
                StopAnimations();
                _zoom = value;
                ScaleTransform.ScaleX = value;
                ScaleTransform.ScaleY = value;
                OnZoomChanged();
            }
        }

        /// <summary>
        ///     Property to set / retrieve the offset
        /// </summary>
        public Point Offset
        {
            get => _offset;

            set
            {
                StopAnimations();
                Translate(value.X, value.Y);
            }
        }

        public Point PanOffset { get; internal set; }
        public bool IsPanned => _isPanned;
        private bool _isPanned;

        /// <summary>
        ///     Property to return IsFitToSize if the Zoom is set to fit-to-size
        /// </summary>
        public bool IsFitToSize { get; private set; } = true;


        public Key PanningKey { get; set; } = Key.Space;

        internal TranslateTransform TranslateTransform { get; }

        internal ScaleTransform ScaleTransform { get; }

        #region ConstructorClass

        /// <summary>
        ///     Constructor class to initialize the class with properties
        /// </summary>
        internal ZoomPanController(
            FrameworkElement elementContainer,
            ScreenCanvas screenCanvas,
            TranslateTransform translate,
            ScaleTransform scale)
        {
            _screenCanvas = screenCanvas;
            _elementContainer = elementContainer;
            _screenCanvas.Focusable = true;

            ScaleTransform = scale;
            TranslateTransform = translate;

            // _newZoom tracks where chained wheel zooms are heading; it starts equal to the
            // current scale.
            _zoom = _newZoom = ScaleTransform.ScaleX;
            TranslateTransform.Changed += OnTranslateChanged;
            ScaleTransform.Changed += OnScaleChanged;
        }

        #endregion //Constructor Class

        #endregion //PublicPropertites

        #region EventHandlers

        // Click event handler for the Middle Mouse Button (Enables auto-scroll)
        /// <summary>
        ///     Event Handler to manage mouse auto-scroll motion with the middle mouse button pressed
        /// </summary>
        internal bool HandleMouseDown(MouseButtonEventArgs e)
        {
            // The middle button toggles auto-scroll: the first press captures the mouse, and a
            // second press while scrolling stops it.
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                // The auto-scroll flag tells a second press apart from a first.
                if (_autoScrolling)
                {
                    // Use the mouse down position to stop the scrolling
                    StopAutoScrolling(releaseCapture: true);
                }
                else if (_screenCanvas.CaptureMouse())
                {
                    _startPos = e.GetPosition(_screenCanvas);
                    _autoScrolling = true;
                    _screenCanvas.Cursor = Cursors.ScrollAll;
                    _screenCanvas.ForceCursor = true;
                }

                e.Handled = true;
                return true;
            }

            // Any other button pressed while auto-scrolling cancels the scroll.
            if (_autoScrolling)
            {
                // Stop auto scrolling as another button has gone down
                StopAutoScrolling(releaseCapture: true);
            }

            return false;
        }


        internal void HandleLostCapture()
        {
            // Capture is already gone here, so the end routines are told not to release it again.
            if (_dragging)
                EndPanning(release: false);
            else if (_autoScrolling)
                StopAutoScrolling(releaseCapture: false);
        }

        internal bool HandleMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            //don't start panning if already in panning operation; probably some events weren't received correctly
            if (_dragging)
            {
                EndPanning(release: true);
            }

            // Left-button panning only starts while PanningKey (Space by default) is held and the
            // container accepts capture.
            var validModifiersDown = Keyboard.IsKeyDown(PanningKey);
            if (e.Handled || !validModifiersDown || !_elementContainer.CaptureMouse())
            {
                return false;
            }

            _screenCanvas.Cursor = Cursors.Hand;
            _screenCanvas.ForceCursor = true;

            _mouseDownPoint = e.GetPosition(_screenCanvas);
            var offset = Offset;
            // Panning is measured relative to the offset at mouse-down, so each move sets an
            // absolute offset instead of adding up deltas.
            _startTranslate = new Point(offset.X, offset.Y);

            _dragging = true;
            e.Handled = true;
            return true;
        }

        internal bool HandleMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!_dragging)
            {
                return false;
            }

            EndPanning(release: true);

            e.Handled = true;
            return true;
        }

        private void EndPanning(bool release)
        {
            _dragging = false;
            if (release)
            {
                _elementContainer.ReleaseMouseCapture();
            }

            _screenCanvas.Cursor = null;
            _screenCanvas.ForceCursor = false;
        }

        internal void StopAutoScrolling()
        {
            if (!_autoScrolling)
                return;

            StopAutoScrolling(true);
        }

        private void StopAutoScrolling(bool releaseCapture)
        {
            _autoScrolling = false;

            if (releaseCapture)
                _screenCanvas.ReleaseMouseCapture();

            this._screenCanvas.Cursor = Cursors.Arrow;
        }


        // Event handler for the Translate (Pan) Transform 
        /// <summary>
        ///     EventHandler for the TranslateChanged events
        /// </summary>
        private void OnTranslateChanged(object sender, EventArgs e)
        {
            _offset.X = TranslateTransform.X;
            _offset.Y = TranslateTransform.Y;
            PanChanged?.Invoke(this, e);
        }


        // Event handler for the Scale Transform
        /// <summary>
        ///     EventHandler for the ScaleChanged events
        /// </summary>
        private void OnScaleChanged(object sender, EventArgs e)
        {
            _zoom = ScaleTransform.ScaleX;
            IsFitToSize = false;
        }

        // Enables Auto-scroll
        /// <summary>
        ///     Event Handler to manage auto scroll while the mouse is moved when middle mouse button is pressed.
        /// </summary>
        internal bool HandleMouseMove(MouseEventArgs e)
        {
            if (_dragging)
            {
                // Vector from the current point back to the press point; MoveBy subtracts it, so
                // the content follows the mouse.
                var m = _mouseDownPoint - e.GetPosition(_screenCanvas);
                MoveBy(m);
                return true;
            }

            if (_autoScrolling)
            {
                AutoScroll(e);
                return true;
            }

            // Screen and container positions are remembered so a later zoom can keep the point
            // under the cursor still.
            _mouse = _screenCanvas.PointToScreen(e.GetPosition(_screenCanvas));
            _onTarget = e.GetPosition(_elementContainer);
            // Within 50 screen pixels of an edge the anchor snaps to that edge, so zooming near a
            // border keeps the border fixed. At zoom 2 this band is 25 container units.
            if (_onTarget.X < 50 / _zoom)
                _onTarget.X = 0;

            if (_onTarget.Y < 50 / _zoom)
                _onTarget.Y = 0;

            if (_onTarget.X + 50 / _zoom > _elementContainer.ActualWidth)
                _onTarget.X = _elementContainer.ActualWidth;

            if (_onTarget.Y + 50 / _zoom > _elementContainer.ActualHeight)
                _onTarget.Y = _elementContainer.ActualHeight;

            return false;
        }


        /// <summary>
        ///     Function to manage the auto scroll motion
        /// </summary>
        private void AutoScroll(MouseEventArgs e)
        {
            var centre = e.GetPosition(_screenCanvas);
            var dirVec = new Vector(centre.X - _startPos.X, centre.Y - _startPos.Y);
            // The angle to this reference vector picks one of eight scroll cursors in 45-degree
            // sectors centred on 0, ±45, ±90, ±135 and 180 degrees.
            var northVec = new Vector(centre.X - _startPos.X, _startPos.Y);
            double angle = Vector.AngleBetween(dirVec, northVec);
            Cursor cursor = null;
            if (angle > -22.5)
                if (angle < 22.5)
                    cursor = Cursors.ScrollS;
                else if (angle > 157.5)
                    cursor = Cursors.ScrollN;
                else if (angle > 112.5)
                    cursor = Cursors.ScrollNE;
                else if (angle > 67.5)
                    cursor = Cursors.ScrollE;
                else if (angle > 22.5)
                    cursor = Cursors.ScrollSE;

            if (angle <= -22.5)
                if (angle > -67.5)
                    cursor = Cursors.ScrollSW;
                else if (angle > -112.5)
                    cursor = Cursors.ScrollW;
                else if (angle > -157.5)
                    cursor = Cursors.ScrollNW;
                else
                    cursor = Cursors.ScrollN;

            _screenCanvas.Cursor = cursor;

            var vect = dirVec;
            var length = vect.Length;
            if (length > 0)
            {
                vect.Normalize();
                // Scroll speed grows with the distance from the start point: 100 pixels away moves
                // the offset 2 pixels per mouse move.
                vect = Vector.Multiply(length / 50, vect);

                var offset = Offset;
                offset.X -= vect.X;
                offset.Y -= vect.Y;
                Offset = offset;
            }
        }

        public void MoveBy(Vector v)
        {
            // The offset is absolute from _startTranslate, so repeated moves do not accumulate
            // error.
            var offset = new Point(_startTranslate.X - v.X, _startTranslate.Y - v.Y);
            Offset = offset;
            PanOffset = offset;
            // Marks a manual pan, so Reset keeps the translation unless forced.
            _isPanned = true;
            _screenCanvas.InvalidateScrollInfo();
        }

        // Event handler for mouse wheel event for zooming in and out
        /// <summary>
        ///     Event handler to manage mouse wheel events with the ctrl key pressed to initiate a zooming operation
        /// </summary>
        internal bool HandleMouseWheel(MouseWheelEventArgs e)
        {
            if (_autoScrolling)
            {
                StopAutoScrolling(releaseCapture: true);
                return true;
            }

            if (e.Delta != 0 && Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
            {
                // One standard wheel notch reports 120, so this yields the number of notches,
                // possibly fractional on fine-grained wheels.
                HandleZoom(e.Delta / 120.0);
                e.Handled = true;
                return true;
            }

            return false;
        }

        public void HandleKeyDown(KeyEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Only Ctrl combinations are handled; other keys pass through untouched.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                return;

            HandleZoomFromKeyBoard(e);
        }

        #endregion //EventHandlers

        #region PrivateMethods

        /// <summary>
        ///     Function to raise the ZoomChanged Event.
        /// </summary>
        private void OnZoomChanged()
        {
            ScaleTransform.ScaleX = ScaleTransform.ScaleY = _zoom;

            if (ZoomChanged != null)
                ZoomChanged(this, EventArgs.Empty);
        }

        public Size ContainerSize
        {
            get
            {
                // When the container scrolls itself, its viewport is the visible area; otherwise
                // the canvas viewport is used.
                if (_elementContainer is IScrollInfo scrollInfo)
                {
                    return new Size(scrollInfo.ViewportWidth, scrollInfo.ViewportHeight);
                }

                return new Size(_screenCanvas.ViewportWidth, _screenCanvas.ViewportHeight);
            }
        }

        /// <summary>
        ///     Method to adjust the offset to ensure that we're keeping it in sync with the position of the mouse
        /// </summary>
        private void KeepPositionStable()
        {
            Point onScreen;

            // PointFromScreen throws when the visual is not connected to a presentation source, so
            // the adjustment is skipped.
            try
            {
                onScreen = _elementContainer.PointFromScreen(_mouse);
            }
            catch (Exception ex)
            {
                //There's a chance that the mouse is over a window 
                //that's above this one in z-order when you're zooming,
                //in which case we want to ignore this operation.
                Debug.WriteLine(ex);
                return;
            }

            // How much will the control shrink/grow underneath the mouse?
            var deltaX = onScreen.X - _onTarget.X;
            var deltaY = onScreen.Y - _onTarget.Y;

            // Shifting by the drift times the zoom moves the content back under the remembered
            // mouse position.
            var newTranslateX = TranslateTransform.X + deltaX * _zoom;
            var newTranslateY = TranslateTransform.Y + deltaY * _zoom;

            //We don't want to shift over the edge; once there -- stay there.
            var containerSize = ContainerSize;
            var containerWidth = containerSize.Width;
            var containerHeight = containerSize.Height;
            var extentWidth = _elementContainer.ActualWidth * _zoom + newTranslateX;

            // If zooming out would pull the right or bottom edge inside the viewport while
            // scrolled, the offset is pushed back so no gap opens.
            if (extentWidth < containerWidth && newTranslateX < 0)
                newTranslateX += containerWidth - extentWidth;

            var extentHeight = _elementContainer.ActualHeight * _zoom + newTranslateY;

            if (extentHeight < containerHeight && newTranslateY < 0)
                newTranslateY += containerHeight - extentHeight;

            Translate(newTranslateX, newTranslateY);
        }

        /// <summary>
        ///     Method to adjust the offset to ensure that the ZoomToRectangle remains in the same constant position
        /// </summary>
        private void KeepRectStable()
        {
            // After scaling, the target rect's origin is moved to the top-left of the view.
            var rect = ScaleTransform.TransformBounds(_targetRect);
            var newTranslateX = TranslateTransform.X - rect.X;
            var newTranslateY = TranslateTransform.Y - rect.Y;

            Translate(newTranslateX, newTranslateY);
        }


        /// <summary>
        ///     Method to set the updated Translate Transform offset values to the public Offset property.
        /// </summary>
        private void Translate(double x, double y)
        {
            // With a scrolling container, content that fits in the viewport is pinned to the
            // origin, so translation is ignored.
            if (_elementContainer is IScrollInfo)
            {
                //Restrict scrolling
                var containerSize = ContainerSize;
                if (_elementContainer.ActualWidth <= containerSize.Width &&
                    _elementContainer.ActualHeight <= containerSize.Height)
                {
                    x = y = 0;
                }
            }

            TranslateTransform.X = _offset.X = x;
            TranslateTransform.Y = _offset.Y = y;
        }


        /// <summary>
        ///     Method to stop all animations currently running for the Translate and Scale Transforms.
        /// </summary>
        private void StopAnimations()
        {
            // Resetting _newZoom stops a new wheel sequence from continuing a target that was
            // abandoned.
            _newZoom = _zoom;

            BeginAnimation(ZoomToPointProperty, null);
            BeginAnimation(ZoomToRectProperty, null);

            // The translate value is read before clearing the offset animation, because clearing
            // it would revert the property to its base value.
            var offsetQ = new Point(TranslateTransform.X, TranslateTransform.Y);

            BeginAnimation(OffsetProperty, null);

            // Re-applies the snapshot so the view stays where the stopped animation left it.
            Translate(offsetQ.X, offsetQ.Y);
        }

        /// <summary>
        ///     Method to Zoom to the passed Rectangle.
        /// </summary>
        /// <param name="r">The Rectangle to Zoom and Scale to.</param>
        /// <param name="animate">Boolean value to animate or not.</param>
        public void ZoomToRect(Rect r, bool animate = true)
        {
            StopAnimations();

            var containerSize = ContainerSize;
            // Margin is removed from both sides. For example, a 1000 by 600 viewport leaves 904 by
            // 504 for fitting the rect.
            containerSize.Width -= 2 * Margin;
            containerSize.Height -= 2 * Margin;

            var zoomX = containerSize.Width / r.Width;
            var zoomY = containerSize.Height / r.Height;
            // The smaller ratio fits the whole rect. A 452 by 126 rect in 904 by 504 gives min(2,
            // 4) = 2.
            var zoom = Math.Min(zoomX, zoomY);

            _targetRect = r;
            // A zero start time makes the next wheel zoom begin a fresh sequence rather than
            // extend an animation.
            _startTime = 0; //set starttime as 0 for zoomToRect.

            // Places the rect's top-left at (Margin, Margin) after scaling.
            var offset = new
                Point((-r.X) * zoom + Margin, (-r.Y) * zoom + Margin);

            if (animate)
            {
                var duration = TimeSpan.FromMilliseconds(DefaultZoomTime);
                var offsetAnimation = new PointAnimation(
                    new Point(TranslateTransform.X, TranslateTransform.Y),
                    offset,
                    duration)
                {
                    AccelerationRatio = 0.5
                };
                var scaleAnimation = new DoubleAnimation(_zoom, zoom, duration)
                {
                    AccelerationRatio = 0.5
                };
                //ScaleTransform is property for Zoom so using ScaleAnimation to LookUp & Call property in ScaleTransform.
                BeginAnimation(OffsetProperty, offsetAnimation);
                BeginAnimation(ScaleProperty, scaleAnimation);
            }
            else
            {
                Zoom = zoom;
                TranslateTransform.X = offset.X;
                TranslateTransform.Y = offset.Y;
            }
        }

        /// <summary>
        ///     The Reset method restores the panning and zooming properties back to the current application defaults. Call this when you want to discard all user-changes using the keyboard shortcut.
        /// </summary>
        public void Reset(bool forceTranslate = false)
        {
            ResetScale();

            // Non-short-circuit OR: the translation is recentred unless the user panned, and
            // always when forced.
            if (!_isPanned | forceTranslate)
            {
                ResetTranslate();
            }

            OnZoomChanged();
            IsFitToSize = true;
        }

        /// <summary>
        ///     The ResetZoom method sets the zoom back to the default application settings.
        /// </summary>
        public void ResetScale()
        {
            EndAll();
            _startTime = 0;

            const int minSize = 80;
            // Fits the whole screen into the viewport minus 24 pixels, with at least 80 pixels per
            // side. For example, a 1000 by 800 viewport for an 800 by 600 screen gives
            // min(776/600, 976/800) = 1.22.
            var constraintWidth = Math.Max(minSize, _screenCanvas.ViewportWidth - 24);
            var maxHeight = Math.Max(minSize, _screenCanvas.ViewportHeight - 24);
            var constraintHeightRatio = maxHeight / _screenCanvas.ScreenHeight;
            var constraintWidthRatio = constraintWidth / _screenCanvas.ScreenWidth;
            var constraint = Math.Min(constraintHeightRatio, constraintWidthRatio);

            SetZoomField(constraint);
            _newZoom = _zoom;
            ScaleTransform.ScaleX = _zoom;
            ScaleTransform.ScaleY = _zoom;

            OnZoomChanged();
            IsFitToSize = true;
        }

        /// <summary>
        ///     The ResetTranslate method sets the translation offset back to the default application settings.
        /// </summary>
        public void ResetTranslate()
        {
            EndAll();

            // Centres the scaled screen in the viewport. It relies on ScaleTransform already
            // holding the new zoom, so ResetScale must run first.
            var translateX = (_screenCanvas.ViewportWidth - _screenCanvas.ScreenWidth * ScaleTransform.ScaleX) / 2;
            var translateY = (_screenCanvas.ViewportHeight - _screenCanvas.ScreenHeight * ScaleTransform.ScaleY) / 2;
            Translate(translateX, translateY);
        }

        /// <summary>
        /// 	Method to zoom the screen with a mouse wheel event with the Ctrl key pressed
        /// </summary>
        private void HandleZoom(double clicks)
        {
            var stepDelta = clicks; //store the delta to zoomModifier
            var oldZoom = _zoom; // store the existing zoom value

            // One step is at most one notch in either direction; larger deltas instead raise the
            // sensitivity below.
            if (stepDelta > 1)
                stepDelta = 1;
            if (stepDelta < -1)
                stepDelta = -1; //Clamp the range to between -1 and 1 for zoomModifier 

            // Wheel events in the same direction during a running animation accumulate onto
            // _newZoom instead of restarting.
            var sameDirection = Math.Sign(stepDelta) == Math.Sign(_lastAmount);

            if (!sameDirection || _startTime == 0)
            {
                // If the mouse wheels in a different direction or not started yet then stop all animations
                StopAnimations();
            }

            //Calc zoomModifier
            //Dynamically adjust sensitivity (We want the wheelclicks to be in lesser animations)
            double sensitivity = Sensitivity;
            var absAmount = Math.Abs(clicks);
            if (absAmount > 1)
            {
                // Fast multi-notch deltas scale the step, capped at 0.5. For example, 3 notches
                // gives 0.3, so zooming in divides by 0.7.
                sensitivity = Math.Min(0.5, sensitivity * absAmount);
            }

            var zoomModifier = 1 - (Math.Abs(stepDelta) * sensitivity);
            // The step builds from the pending target, not the displayed zoom, so quick notches
            // compound.
            var zoomAmount = _newZoom;

            //Calculate Zoom
            if (stepDelta < 0)
            {
                zoomAmount *= zoomModifier;
            }
            else
            {
                zoomAmount /= zoomModifier;
            }

            _newZoom = zoomAmount;
            // TickCount wraps after about 24.9 days; the comparison below assumes it does not wrap
            // during a sequence.
            long now = Environment.TickCount;

            // Adjust animation time to the user's pace, if the user moves the wheel quickly then adjust it quickly, if the user moves the wheel slowly then adjust it using the MaxZoomTime Field
            if (sameDirection && _startTime != 0 && _startTime + _zoomTime > now)
            {
                // Extends the duration by the time the running animation still has left, up to 300
                // ms.
                _zoomTime += _startTime + _zoomTime - now;
                if (_zoomTime > MaxZoomTime)
                    _zoomTime = MaxZoomTime;
            }
            else
            {
                _startTime = now;
                _zoomTime = DefaultZoomTime;
            }

            // Animate Zoom
            _lastAmount = stepDelta;
            AnimateZoom(ZoomToPointProperty, oldZoom, _newZoom, new Duration(TimeSpan.FromMilliseconds(_zoomTime)));
        }


        private void AnimateZoom(DependencyProperty property, double oldZoom, double newZoom, Duration d)
        {
            // The animation starts from the displayed zoom and eases out toward the accumulated
            // target.
            var animation = new ExponentialDoubleAnimation(oldZoom, newZoom, 2, EasingMode.EaseOut, d);
            BeginAnimation(property, animation);
        }

        private void HandleZoomFromKeyBoard(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Subtract: //fall through
                case Key.OemMinus:
                    ZoomFromKeyBoard(1 - Sensitivity);
                    break;
                case Key.Add:
                case Key.OemPlus: //fall through
                    ZoomFromKeyBoard(1 + Sensitivity);
                    break;
                case Key.D0:
                case Key.NumPad0:
                    //default fit-to-view
                    Reset(forceTranslate: true);
                    break;
            }
        }

        private void ZoomFromKeyBoard(double factor)
        {
            var oldZoom = _zoom;
            // Unlike the wheel, keyboard steps use the current zoom and do not accumulate.
            // Clamping happens in SetZoomField.
            var newZoom = oldZoom * factor;

            AnimateZoom(ZoomToPointProperty, oldZoom, newZoom, TimeSpan.FromMilliseconds(DefaultZoomTime));
        }

        public Rect ScrollIntoView(IElement element, bool animate = true)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            StopAnimations();

            var rect = GetVisualBounds(element);
            ScrollIntoView(rect, new Duration(TimeSpan.FromMilliseconds(DefaultZoomTime)), zoom: true, animate: animate);
            return rect;
        }

        private Rect GetVisualBounds(IElement element)
        {
            var rect =
                new Rect(0.0, 0.0, element.ActualWidth, element.ActualHeight);
            // The cast requires every IElement passed in to be a Visual below _elementContainer,
            // or TransformToAncestor throws.
            return ((Visual) element).TransformToAncestor(_elementContainer).TransformBounds(rect);
        }

        public void ScrollIntoView(System.Collections.Generic.IList<IElement> elements, bool animate = true)
        {
            if (elements == null)
            {
                throw new ArgumentNullException(nameof(elements));
            }

            StopAnimations();

            // Rect.Empty is the identity for Union; an empty list leaves it Empty, which is then
            // passed on to the scroll logic.
            var rect = Rect.Empty;

            foreach (var element in elements)
            {
                rect.Union(GetVisualBounds(element));
            }
            
            ScrollIntoView(rect, new Duration(TimeSpan.FromMilliseconds(DefaultZoomTime)), zoom: true, animate: animate);
        }

        private void ScrollIntoView(Rect rect, Duration duration, bool zoom, bool animate)
        {
            var containerSize = ContainerSize;
            var transformedRect = ScaleTransform.TransformBounds(rect);
            var screenRect = new Rect(-TranslateTransform.X, -TranslateTransform.Y, containerSize.Width,
                containerSize.Height);

            //Zoom to Rect if it is bigger than viewport
            if (zoom && (transformedRect.Width > containerSize.Width || transformedRect.Height > containerSize.Height))
            {
                ZoomToRect(rect, animate);
                return;
            }

            // calculate change
            Point change = default;
            // Only the axes that overflow move, and they move just enough to show the target plus
            // Margin.
            if (transformedRect.Left < screenRect.Left)
            {
                change.X = screenRect.Left - transformedRect.Left + Margin;
            }
            else if (transformedRect.Right > screenRect.Right)
            {
                change.X = screenRect.Right - transformedRect.Right - Margin;
            }

            if (transformedRect.Top < screenRect.Top)
            {
                change.Y = screenRect.Top - transformedRect.Top + Margin;
            }
            else if (transformedRect.Bottom > screenRect.Bottom)
            {
                change.Y = screenRect.Bottom - transformedRect.Bottom - Margin;
            }

            if (DoubleUtil.AreEqual(change.X, 0.0) == false || DoubleUtil.AreEqual(change.Y, 0.0) == false)
            {
                var translate = new Point(TranslateTransform.X, TranslateTransform.Y);
                var newTranslate = new Point(TranslateTransform.X + change.X, TranslateTransform.Y + change.Y);

                var offsetAnimation = new PointAnimation(translate, newTranslate, duration)
                {
                    AccelerationRatio = .5
                };
                BeginAnimation(OffsetProperty, offsetAnimation);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property == ZoomToPointProperty)
            {
                if (ZoomToProperty(e.OldValue, e.NewValue))
                {
                    return;
                }

                KeepPositionStable();
            }
            else if (e.Property == ZoomToRectProperty)
            {
                if (ZoomToProperty(e.OldValue, e.NewValue))
                {
                    return;
                }

                KeepRectStable();
            }
            else if (e.Property == OffsetProperty)
            {
                // Unchanged points are skipped to avoid redundant translation on every animation
                // tick.
                if (
                    e.NewValue is not Point newOffset
                    || e.OldValue is not Point oldOffset
                    || DoubleUtil.AreEqual(newOffset.X, oldOffset.X) && DoubleUtil.AreEqual(newOffset.Y, oldOffset.Y))
                {
                    return;
                }

                _offset = newOffset;
                Translate(newOffset.X, newOffset.Y);
            }
            else if (e.Property == ScaleProperty)
            {
                double oldValue = (double) e.OldValue;
                double newValue = (double) e.NewValue;

                if (!oldValue.Equals(newValue))
                {
                    if (SetZoomField(newValue))
                    {
                        OnZoomChanged();
                    }
                }
            }
        }

        private bool ZoomToProperty(object oldValue, object newValue)
        {
            double oldVal = (double) oldValue;
            double newVal = (double) newValue;
            // A zero value arrives when an animation is cleared and the property reverts to its
            // default; it is ignored so zoom does not jump.
            if (newVal == 0 || DoubleUtil.AreEqual(newVal, oldVal) || !SetZoomField(newVal))
            {
                return true;
            }

            OnZoomChanged();

            return false;
        }

        private bool SetZoomField(double value)
        {
            value = Math.Min(4, Math.Max(Sensitivity, value));
            // Returning false when the value is unchanged lets callers skip raising ZoomChanged.
            if (object.Equals(value, _zoom))
            {
                return false;
            }

            _zoom = value;

            return true;
        }

        public void EndAll()
        {
            if (_dragging)
            {
                EndPanning(release: true);
            }

            if (_autoScrolling)
            {
                StopAutoScrolling(releaseCapture: true);
            }

            StopAnimations();
        }

        /// <summary>
        /// Freezable clones share the same container, canvas and transforms, so they also subscribe
        /// to the same transform events.
        /// </summary>
        protected override Freezable CreateInstanceCore() =>
            new ZoomPanController(_elementContainer, _screenCanvas, TranslateTransform, ScaleTransform);

        #endregion //PrivateMethods
    }
}
