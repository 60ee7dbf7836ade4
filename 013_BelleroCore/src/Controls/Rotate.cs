using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bellero.Core.Controls
{
    /// <summary>
    /// Extends <see cref="Control"/> implement rotation control.
    /// </summary>
    public class Rotate : Control
    {
        /// <summary>
        /// Rotation is relative: the new angle is the start angle plus the angle swept between the
        /// press vector and the current vector, both taken from the centre.
        /// </summary>
        private bool _isRotating;
        private double _mouseDownAngle;
        private Vector _mouseDownVector;
        private Point _rotateCenter;

        static Rotate()
        {
            ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int?>), typeof(Rotate));
            AngleProperty = DependencyProperty.Register("Angle", typeof(int?), typeof(Rotate), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, AngleChange, CoerceValueCallback));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(Rotate), new FrameworkPropertyMetadata(typeof(Rotate)));
        }

        /// <summary>
        /// Identifies the <see cref="ValueChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent;

        /// <summary>
        /// Occurs when Value property is changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<int?> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        /// <summary>
        /// Identifies the <see cref="Angle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty AngleProperty;
        /// <summary>
        /// Gets or sets current angle.
        /// </summary>
        /// <value>
        /// The angle.
        /// </value>
        public int? Angle
        {
            get => (int?) GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }
        /// <summary>
        /// Gets or sets the step.
        /// </summary>
        /// <value>
        /// The step.
        /// </value>
        public int Step { get; set; } = 1;

        #region Override CORE event

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.LostMouseCapture"/> routed event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            _isRotating = false;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.MouseDown"/> routed event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs"/> that contains the event data.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            var mousePoint = e.GetPosition(this);

            // _rotateCenter is set only in OnRenderSizeChanged; until the control has been sized
            // it is the origin.
            _mouseDownVector = mousePoint - _rotateCenter;
            _mouseDownAngle = Angle.GetValueOrDefault();
            // Capture keeps the moves arriving outside the control until the button is released or
            // capture is lost.
            e.MouseDevice.Capture(this);
            _isRotating = true;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.MouseMove"/> routed event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if (!_isRotating)
            {
                return;
            }

            var mousePoint = e.GetPosition(this);
            var mouseChangeVector = mousePoint - _rotateCenter;
            // AngleBetween gives a signed result in -180..180 degrees; the cast to int truncates
            // toward zero.
            int newAngle = (int) (Vector.AngleBetween(_mouseDownVector, mouseChangeVector) + _mouseDownAngle);
            while (newAngle < 0) newAngle += 360;
            newAngle %= 360;
            int remain = newAngle % Step;
            int middle = Step / 2;
            // Rounds to the nearest multiple of Step, with ties rounded down. For example, Step 15
            // and angle 22 gives remain 7 and middle 7, so 15; 23 gives 30. The result can reach
            // 360, which the coerce callback turns back to 0. Step 0 throws a divide-by-zero
            // exception.
            newAngle = remain <= middle ? (newAngle / Step) * Step : (newAngle / Step + 1) * Step;
            Angle = newAngle;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.UIElement.MouseUp"/> routed event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs"/> that contains the event data.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if (!_isRotating)
            {
                return;
            }

            e.MouseDevice.Capture(null);
            _isRotating = false;
        }

        /// <summary>
        /// Raises the <see cref="SizeChanged" /> event, using the specified information as part of the eventual event data.
        /// </summary>
        /// <param name="sizeInfo">Details of the old and new size involved in the change.</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            _rotateCenter = new Point(ActualWidth / 2, ActualHeight / 2);
        }

        #endregion

        #region CallBack
        private static void AngleChange(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is Rotate rotate))
            {
                return;
            }

            var args = new RoutedPropertyChangedEventArgs<int?>((int?)e.OldValue, (int?)e.NewValue)
            {
                RoutedEvent = ValueChangedEvent,
                Source = rotate
            };
            rotate.RaiseEvent(args);
        }

        /// <summary>
        /// Wraps any integer into 0..359, for example -30 to 330 and 370 to 10; null passes through
        /// unchanged.
        /// </summary>
        private static object CoerceValueCallback(DependencyObject obj, object baseValue)
        {
            if (baseValue == null)
            {
                return null;
            }

            var value = (int)baseValue % 360;
            if (value < 0)
            {
                value += 360;
            }
            return value;
        }
        #endregion
    }
}
