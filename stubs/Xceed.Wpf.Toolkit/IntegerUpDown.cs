// Stand-in for Xceed.Wpf.Toolkit's IntegerUpDown: a box for an optional integer between Minimum and Maximum, with
// spinner buttons that step it by one. Typed text becomes the Value when it is committed (Enter, leaving the box,
// or CommitInput); text that is not an integer is then replaced by the current value, and empty text clears it.
// Values are written and read in the current culture.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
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
            nameof(Minimum), typeof(int), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(int.MinValue, OnLimitChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(int), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(int.MaxValue, OnLimitChanged));

        public static readonly DependencyProperty ShowButtonSpinnerProperty = DependencyProperty.Register(
            nameof(ShowButtonSpinner), typeof(bool), typeof(IntegerUpDown), new FrameworkPropertyMetadata(true));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(IntegerUpDown));

        private ButtonBase _increaseButton;
        private ButtonBase _decreaseButton;

        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        /// <summary>
        /// Null when the box is empty; otherwise kept within Minimum and Maximum.
        /// </summary>
        public int? Value
        {
            get => (int?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public int Maximum
        {
            get => (int)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public bool ShowButtonSpinner
        {
            get => (bool)GetValue(ShowButtonSpinnerProperty);
            set => SetValue(ShowButtonSpinnerProperty, value);
        }

        /// <summary>
        /// The text box of the template, or null before the template is applied.
        /// </summary>
        protected TextBox TextBox { get; private set; }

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

            TextBox = GetTemplateChild(TextBoxPartName) as TextBox;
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
        /// Takes the text as the value; returns false, and shows the current value again, when the text is not an
        /// integer.
        /// </summary>
        public virtual bool CommitInput()
        {
            return SyncTextAndValueProperties(true, Text);
        }

        protected string ConvertValueToText()
        {
            return Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// With updateValueFromText, the text becomes the value (empty text clears it); then the text shows the
        /// value, as clamped. Returns false when the text is not an integer, which leaves the value as it was.
        /// </summary>
        protected bool SyncTextAndValueProperties(bool updateValueFromText, string text)
        {
            bool isValid = true;
            if (updateValueFromText)
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    Value = null;
                }
                else if (int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int parsed))
                {
                    Value = parsed;
                }
                else
                {
                    isValid = false;
                }
            }

            var valueText = ConvertValueToText();
            if (Text != valueText)
            {
                Text = valueText;
            }

            return isValid;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter && !e.Handled)
            {
                CommitInput();
                e.Handled = true;
            }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if (!(bool)e.NewValue)
            {
                CommitInput();
            }
        }

        private void OnIncreaseClick(object sender, RoutedEventArgs e)
        {
            Step(1);
        }

        private void OnDecreaseClick(object sender, RoutedEventArgs e)
        {
            Step(-1);
        }

        /// <summary>
        /// Steps from the committed text (an empty box counts as 0); the result is clamped like any value.
        /// </summary>
        private void Step(int delta)
        {
            if (IsReadOnly)
            {
                return;
            }

            CommitInput();
            long next = (long)(Value ?? 0) + delta;
            Value = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, next));
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            if (!(baseValue is int value))
            {
                return null;
            }

            var upDown = (IntegerUpDown)d;
            return Math.Max(upDown.Minimum, Math.Min(upDown.Maximum, value));
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (IntegerUpDown)d;
            upDown.Text = upDown.ConvertValueToText();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
