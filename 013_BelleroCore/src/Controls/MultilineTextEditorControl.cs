/*
 * A text box for multiline text in which Enter commits the Text binding instead of adding a line,
 * with a minimum height and a resizable popup defined by its template. The static constructor
 * registers the popup size limits with validation and overrides TextBox defaults: eight lines, an
 * automatic vertical scrollbar and AcceptsReturn forced to true. OnApplyTemplate finds
 * PART_PopupContainer and PART_ResizeThumb. OnResizeDrag then resizes the container as the thumb
 * is dragged, clamped to the container's own minimum and maximum size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Bellero.Core.Controls
{
    public class MultilineTextEditorControl : TextBox
    {
        /// <summary>
        /// Template parts. Either one stays null when the applied template lacks it, and the
        /// handlers check for that.
        /// </summary>
        private FrameworkElement _popupContainer;
        private Thumb _resizeThumb;

        /// <summary>
        /// This field is declared above the static constructor, and static field initializers run
        /// before the constructor body, so OwnerType is already set when the registrations use it.
        /// </summary>
        private static readonly Type OwnerType = typeof(MultilineTextEditorControl);

        #region Dependency Properties

        public string Message
        {
            get => (string)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public double MinPopupWidth
        {
            get => (double)GetValue(MinPopupWidthProperty);
            set => SetValue(MinPopupWidthProperty, value);
        }

        public double MinPopupHeight
        {
            get => (double)GetValue(MinPopupHeightProperty);
            set => SetValue(MinPopupHeightProperty, value);
        }

        public double MaxPopupWidth
        {
            get => (double)GetValue(MaxPopupWidthProperty);
            set => SetValue(MaxPopupWidthProperty, value);
        }

        public double MaxPopupHeight
        {
            get => (double)GetValue(MaxPopupHeightProperty);
            set => SetValue(MaxPopupHeightProperty, value);
        }

        static MultilineTextEditorControl()
        {
            MessageProperty = DependencyProperty.Register(
                nameof(Message), typeof(string), OwnerType, new PropertyMetadata(null));
            // The minimums reject NaN, negative values and positive infinity, and WPF throws when
            // a value that fails this check is set.
            MinPopupWidthProperty = DependencyProperty.Register(
                nameof(MinPopupWidth), typeof(double), OwnerType,
                new FrameworkPropertyMetadata(280d), IsMinWidthHeightValid);
            MinPopupHeightProperty = DependencyProperty.Register(
                nameof(MinPopupHeight), typeof(double), OwnerType,
                new FrameworkPropertyMetadata(120d), IsMinWidthHeightValid);
            // The maximums use a looser check that accepts positive infinity, so an unbounded
            // maximum can be set.
            MaxPopupWidthProperty = DependencyProperty.Register(
                nameof(MaxPopupWidth), typeof(double), OwnerType,
                new FrameworkPropertyMetadata(800.0), IsMaxWidthHeightValid);
            MaxPopupHeightProperty = DependencyProperty.Register(
                nameof(MaxPopupHeight), typeof(double), OwnerType,
                new FrameworkPropertyMetadata(600.0), IsMaxWidthHeightValid);

            DefaultStyleKeyProperty.OverrideMetadata(OwnerType, new FrameworkPropertyMetadata(OwnerType));
            MaxLinesProperty.OverrideMetadata(OwnerType,
                new FrameworkPropertyMetadata(8));
            VerticalScrollBarVisibilityProperty.OverrideMetadata(OwnerType,
                new FrameworkPropertyMetadata(ScrollBarVisibility.Auto));
            // The coercion callback returns true for any value, so setting AcceptsReturn to false
            // has no effect on this control.
            AcceptsReturnProperty.OverrideMetadata(OwnerType,
                new FrameworkPropertyMetadata(true, null,
                    CoerceAcceptReturnCallback));
        }

        public static readonly DependencyProperty MessageProperty;
        public static readonly DependencyProperty MinPopupWidthProperty;
        public static readonly DependencyProperty MinPopupHeightProperty;
        public static readonly DependencyProperty MaxPopupWidthProperty;
        public static readonly DependencyProperty MaxPopupHeightProperty;

        #endregion
        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);
            // Enforces a desired height of at least 29; for example, a measured height of 18
            // becomes 29, while 40 is kept.
            size.Height = Math.Max(29, size.Height);
            return size;
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Only Enter raised on the control itself is intercepted. The Text binding, if there
            // is one, is pushed to its source, and marking the event handled stops a newline from
            // being inserted. Enter raised by elements inside the template passes through.
            if (e.Key == Key.Return && e.OriginalSource == this)
            {
                var be = GetBindingExpression(TextProperty);
                be?.UpdateSource();
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        private static object CoerceAcceptReturnCallback(DependencyObject d, object baseValue)
        {
            return true;
        }

        private static bool IsMinWidthHeightValid(object value)
        {
            var d = (double)value;

            // NaN is not valid.
            // Negative is not valid.
            // Positive Inf is not valid.
            return !double.IsNaN(d)
                && d >= 0
                && !double.IsPositiveInfinity(d);
        }

        private static bool IsMaxWidthHeightValid(object value)
        {
            var d = (double)value;

            // NaN is not valid.
            // Negative is not valid.
            return !double.IsNaN(d) && d >= 0;
        }

        public override void OnApplyTemplate()
        {
            // Unhooking the old thumb first stops a reapplied template from leaving a handler on
            // the previous thumb or subscribing the same handler twice.
            if (_resizeThumb != null)
            {
                _resizeThumb.DragDelta -= OnResizeDrag;
            }

            _popupContainer = GetTemplateChild("PART_PopupContainer") as FrameworkElement;
            _resizeThumb = GetTemplateChild("PART_ResizeThumb") as Thumb;

            if (_resizeThumb != null)
            {
                _resizeThumb.DragDelta += OnResizeDrag;
            }
            base.OnApplyTemplate();
        }

        private void OnResizeDrag(object sender, DragDeltaEventArgs e)
        {
            var popupContainer = _popupContainer;

            if (popupContainer == null)
            {
                return;
            }

            // Each dimension is the actual size plus the drag change, clamped to the container's
            // Min and Max. For example, ActualWidth 300 with a change of +50 and MaxWidth 320
            // gives 320. If Min exceeds Max, the outer Math.Min makes Max win.
            var width = Math.Min(popupContainer.MaxWidth, Math.Max(popupContainer.MinWidth, popupContainer.ActualWidth + e.HorizontalChange));
            popupContainer.Width = width;

            var height = Math.Min(popupContainer.MaxHeight, Math.Max(popupContainer.MinHeight, popupContainer.ActualHeight + e.VerticalChange));
            popupContainer.Height = height;
        }
    }
}
