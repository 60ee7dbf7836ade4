using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;

namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// A box for an optional integer kept within Minimum and Maximum (each optional), with spinner buttons
    /// that step it by Increment. Typed text becomes the Value once the user pauses (DelayChangeHandler),
    /// or, with UpdateValueOnEnterKey, only on Enter or on leaving the box; empty text gives DefaultValue
    /// and text that is no integer is replaced by the current value. Values are written and read in the
    /// current culture.
    /// </summary>
    [TemplatePart(Name = TextBoxPartName, Type = typeof(TextBox))]
    [TemplatePart(Name = IncreaseButtonPartName, Type = typeof(ButtonBase))]
    [TemplatePart(Name = DecreaseButtonPartName, Type = typeof(ButtonBase))]
    public class IntegerUpDown : InputBase
    {
        private const string TextBoxPartName = "PART_TextBox";
        private const string IncreaseButtonPartName = "PART_IncreaseButton";
        private const string DecreaseButtonPartName = "PART_DecreaseButton";

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(int?), typeof(IntegerUpDown), new FrameworkPropertyMetadata(null, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(int?), typeof(IntegerUpDown), new FrameworkPropertyMetadata(null, OnLimitChanged));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(int?), typeof(IntegerUpDown), new FrameworkPropertyMetadata(1));

        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register(
            nameof(DefaultValue), typeof(int?), typeof(IntegerUpDown), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty UpdateValueOnEnterKeyProperty = DependencyProperty.Register(
            nameof(UpdateValueOnEnterKey), typeof(bool), typeof(IntegerUpDown), new FrameworkPropertyMetadata(false));

        private ButtonBase _increaseButton;
        private ButtonBase _decreaseButton;
        private bool _isSyncingText;

        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        public IntegerUpDown()
        {
            DelayChangeHandler = new DelayChangeHandler(Dispatcher, TimeSpan.FromMilliseconds(500));
        }

        /// <summary>
        /// Null when the box is empty; otherwise kept within Minimum and Maximum.
        /// </summary>
        public int? Value
        {
            get => (int?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Null leaves the value unbounded below.
        /// </summary>
        public int? Minimum
        {
            get => (int?)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        /// <summary>
        /// Null leaves the value unbounded above.
        /// </summary>
        public int? Maximum
        {
            get => (int?)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        /// <summary>
        /// The step of the spinner buttons, 1 unless set.
        /// </summary>
        public int? Increment
        {
            get => (int?)GetValue(IncrementProperty);
            set => SetValue(IncrementProperty, value);
        }

        /// <summary>
        /// The value that empty text gives, and the start of a step from an empty box.
        /// </summary>
        public int? DefaultValue
        {
            get => (int?)GetValue(DefaultValueProperty);
            set => SetValue(DefaultValueProperty, value);
        }

        /// <summary>
        /// When set, typed text becomes the value only on Enter or on leaving the box, not after a pause.
        /// </summary>
        public bool UpdateValueOnEnterKey
        {
            get => (bool)GetValue(UpdateValueOnEnterKeyProperty);
            set => SetValue(UpdateValueOnEnterKeyProperty, value);
        }

        /// <summary>
        /// Holds the typed text that has not yet become the value.
        /// </summary>
        public DelayChangeHandler DelayChangeHandler { get; }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_increaseButton != null)
            {
                _increaseButton.Click -= OnIncreaseClick;
            }

            if (_decreaseButton != null)
            {
                _decreaseButton.Click -= OnDecreaseClick;
            }

            _increaseButton = GetTemplateChild(IncreaseButtonPartName) as ButtonBase;
            _decreaseButton = GetTemplateChild(DecreaseButtonPartName) as ButtonBase;

            if (_increaseButton != null)
            {
                _increaseButton.Click += OnIncreaseClick;
            }

            if (_decreaseButton != null)
            {
                _decreaseButton.Click += OnDecreaseClick;
            }
        }

        /// <summary>
        /// Steps up by Increment from the typed value (an empty box starts from DefaultValue, else 0).
        /// </summary>
        protected virtual void OnIncrement()
        {
            Step(1);
        }

        /// <summary>
        /// Steps down by Increment from the typed value (an empty box starts from DefaultValue, else 0).
        /// </summary>
        protected virtual void OnDecrement()
        {
            Step(-1);
        }

        protected override void OnTextChanged(string oldValue, string newValue)
        {
            base.OnTextChanged(oldValue, newValue);
            if (_isSyncingText || UpdateValueOnEnterKey)
            {
                return;
            }

            DelayChangeHandler.Schedule(() => CommitText(Text));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
            {
                return;
            }

            if (e.Key == Key.Enter)
            {
                CommitPendingText();
                e.Handled = true;
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!(bool)e.NewValue)
            {
                CommitPendingText();
            }
        }

        private void CommitPendingText()
        {
            if (UpdateValueOnEnterKey)
            {
                CommitText(Text);
            }
            else
            {
                DelayChangeHandler.Commit(false);
            }
        }

        /// <summary>
        /// The text becomes the value (empty text gives DefaultValue); then the text shows the value as
        /// kept, which also puts the value back over text that is no integer.
        /// </summary>
        private void CommitText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                Value = DefaultValue;
            }
            else if (int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out var parsed))
            {
                Value = parsed;
            }

            SyncText();
        }

        private void Step(int direction)
        {
            if (IsReadOnly)
            {
                return;
            }

            CommitPendingText();
            long next = (long)(Value ?? DefaultValue ?? 0) + ((long)direction * (Increment ?? 1));
            Value = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, next));
        }

        private void SyncText()
        {
            var valueText = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            if (Text == valueText)
            {
                return;
            }

            _isSyncingText = true;
            try
            {
                Text = valueText;
            }
            finally
            {
                _isSyncingText = false;
            }
        }

        private void OnIncreaseClick(object sender, RoutedEventArgs e)
        {
            OnIncrement();
        }

        private void OnDecreaseClick(object sender, RoutedEventArgs e)
        {
            OnDecrement();
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            if (!(baseValue is int value))
            {
                return null;
            }

            var upDown = (IntegerUpDown)d;
            if (upDown.Maximum.HasValue)
            {
                value = Math.Min(upDown.Maximum.Value, value);
            }

            if (upDown.Minimum.HasValue)
            {
                value = Math.Max(upDown.Minimum.Value, value);
            }

            return value;
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IntegerUpDown)d).SyncText();
        }
    }
}
