/*
 * Draws a string as one cached FormattedText and lets callers colour, embolden or red-underline
 * ranges of it. Text, Foreground and the font properties are shared from TextBlock and
 * TextElement, and the font and brush ones inherit from ancestors. A change to any of them drops
 * the cache and asks for a new measure and render. MeasureOverride and OnRender both go through
 * FormatText, which rebuilds the cache on demand and applies the current Width as the line limit.
 * Range styling lives only in the cached object, so it is lost whenever the cache is dropped and
 * must be applied again after the text or fonts change.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;

namespace Bellero.Core.Controls
{
	public class TextBlockEx : FrameworkElement
	{
        /// <summary>
        /// Cached layout of Text plus an appended line break. Null means it must be rebuilt, and it
        /// is where range brushes, weights and underlines are held.
        /// </summary>
        private FormattedText _formattedText;
        /// <summary>
        /// Shared by all instances and built on first use by GetErrorDecoration.
        /// </summary>
        private static TextDecorationCollection _errorDecoration;

        static TextBlockEx()
        {
            // Every property here shares OnFormatImpactedPropertyChanged, so a new value for any
            // of them discards the cached text. Text alone is registered without inheritance.
            TextProperty = TextBlock.TextProperty.AddOwner(typeof(TextBlockEx), new FrameworkPropertyMetadata(OnFormatImpactedPropertyChanged));
            ForegroundProperty = TextElement.ForegroundProperty.AddOwner(typeof(TextBlockEx), new FrameworkPropertyMetadata(SystemColors.ControlTextBrush, FrameworkPropertyMetadataOptions.Inherits, OnFormatImpactedPropertyChanged));
            FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner(typeof(TextBlockEx), new FrameworkPropertyMetadata(SystemFonts.MessageFontFamily, FrameworkPropertyMetadataOptions.Inherits, OnFormatImpactedPropertyChanged));
            FontSizeProperty = TextElement.FontSizeProperty.AddOwner(typeof(TextBlockEx), new FrameworkPropertyMetadata(SystemFonts.MessageFontSize, FrameworkPropertyMetadataOptions.Inherits, OnFormatImpactedPropertyChanged));
            FontStretchProperty = TextElement.FontStretchProperty.AddOwner(typeof(TextBlockEx), new FrameworkPropertyMetadata(TextElement.FontStretchProperty.DefaultMetadata.DefaultValue, FrameworkPropertyMetadataOptions.Inherits, OnFormatImpactedPropertyChanged));
            FontStyleProperty = TextElement.FontStyleProperty.AddOwner(typeof(TextBlockEx), new FrameworkPropertyMetadata(SystemFonts.MessageFontStyle, FrameworkPropertyMetadataOptions.Inherits, OnFormatImpactedPropertyChanged));
            FontWeightProperty = TextElement.FontWeightProperty.AddOwner(typeof(TextBlockEx), new FrameworkPropertyMetadata(SystemFonts.MessageFontWeight, FrameworkPropertyMetadataOptions.Inherits, OnFormatImpactedPropertyChanged));
            // Points the default style key at this type, so a theme style keyed to TextBlockEx is
            // looked up rather than one for FrameworkElement.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBlockEx), new FrameworkPropertyMetadata(typeof(TextBlockEx)));
        }

        private static void OnFormatImpactedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only in this type's metadata, so d is a TextBlockEx.
            TextBlockEx textBlock = (TextBlockEx)d;
            textBlock._formattedText = null;
            // When a measure is already pending, the layout pass that follows runs
            // MeasureOverride, which rebuilds the text, so no extra invalidation is requested.
            if (!textBlock.IsMeasureValid)
            {
                return;
            }
            textBlock.InvalidateMeasure();
            textBlock.InvalidateVisual();
        }

        /// <summary>
        /// availableSize is ignored. The desired size is the full text's width, trailing spaces
        /// included, and its height, or 0 by 0 when Text is null or empty.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            FormattedText formattedText = this.FormatText();
            Size result = default(Size);
            if (formattedText == null)
            {
                return result;
            }
            result.Width = formattedText.WidthIncludingTrailingWhitespace;
            result.Height = formattedText.Height;

            return result;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            FormattedText formattedText = this.FormatText();
            if (formattedText == null)
            {
                return;
            }
            drawingContext?.DrawText(formattedText, new Point(0.0, 0.0));
        }

        private FormattedText FormatText()
        {
            // Only a missing cache is rebuilt. An existing one is reused, so range styling set on
            // it survives repeated measure and render passes.
            if (_formattedText == null)
            {
                var text = Text;
                // Null or empty Text yields no formatted text, which callers treat as nothing to
                // measure, draw or style.
                if (String.IsNullOrEmpty(text))
                {
                    return null;
                }

                // Add new line, so empty lines are counted as well.
                text += Environment.NewLine;

                // The DPI is read when the cache is built and stays as it was until a watched
                // property changes.
                var dpi = VisualTreeHelper.GetDpi(this);
                FormattedText newFormattedText = new FormattedText(
                    text,
                    CultureInfo.CurrentCulture,
                    FlowDirection,
                    new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize,
                    Foreground,
                    dpi.PixelsPerDip)
                {
                    Trimming = TextTrimming.None,
                };

                this._formattedText = newFormattedText;
            }

            // Width is applied on every call, even to a cached object, so an explicit Width takes
            // effect at the next measure. Auto width is NaN; it and infinity become 0,
            // FormattedText's default, which sets no line limit.
            var width = Width;
            if (double.IsNaN(width) || double.IsInfinity(width)) width = 0;
            _formattedText.MaxTextWidth = width;
            return _formattedText;
        }

        /// <summary>
        /// Colours count characters from startIndex in the cached text; the colour lasts until the
        /// cache is next dropped, and only a repaint is requested.
        /// </summary>
        public void SetForeground(Brush brush, int startIndex, int count)
        {
            var formattedText = FormatText();

            if (formattedText == null)
            {
                return;
            }

            // The formatted text holds Text plus the line break. With Text "abc" and a
            // two-character Environment.NewLine its length is 5, so a count of 5 is still
            // accepted, while a larger count makes the call do nothing.
            if (count > formattedText.Text.Length)
            {
                return;
            }

            formattedText.SetForegroundBrush(brush, startIndex, count);
            InvalidateVisual();
        }

        /// <summary>
        /// Uses the same checks as SetForeground but applies a weight to the range, again with only
        /// a repaint.
        /// </summary>
        public void SetFontWeight(FontWeight fontWeight, int startIndex, int count)
        {
            var formattedText = FormatText();

            if (formattedText == null)
            {
                return;
            }

            if (count > formattedText.Text.Length)
            {
                return;
            }

            formattedText.SetFontWeight(fontWeight, startIndex, count);
            InvalidateVisual();
        }

        /// <summary>
        /// Builds the red underline once and keeps it in the static field. Freezing the pen and
        /// decoration makes them read-only, so one collection can be shared by every instance.
        /// </summary>
        private static TextDecorationCollection GetErrorDecoration()
        {
            if (_errorDecoration != null)
            {
                return _errorDecoration;
            }

            var pen = new Pen
            {
                Brush = Brushes.Red,
            };
            pen.Freeze();

            // With FontRecommended units, the pen's thickness scales the underline thickness that
            // the font recommends.
            var textDecoration = new TextDecoration()
            {
                Pen = pen,
                Location = TextDecorationLocation.Underline,
                PenThicknessUnit = TextDecorationUnit.FontRecommended,
            };
            textDecoration.Freeze();

            _errorDecoration = new TextDecorationCollection {textDecoration};
            return _errorDecoration;
        }

        /// <summary>
        /// Removes all text decorations over the characters of Text, leaving the appended line
        /// break outside the range.
        /// </summary>
        public void ClearErrors()
        {
            var formattedText = FormatText();

            if (formattedText == null || Text == null)
            {
                return;
            }
                
            formattedText.SetTextDecorations(null, 0, Text.Length);
            InvalidateVisual();
        }

        /// <summary>
        /// Red-underlines count characters from startIndex, with the same count check as
        /// SetForeground; ClearErrors removes it.
        /// </summary>
        public void SetError(int startIndex, int count)
        {
            var formattedText = FormatText();

            if (formattedText == null)
            {
                return;
            }

            if (count > formattedText.Text.Length)
            {
                return;
            }

            formattedText.SetTextDecorations(GetErrorDecoration(), startIndex, count);
            InvalidateVisual();
        }

        public static readonly DependencyProperty TextProperty;

        [Bindable(true)]
        [Category("Appearance")]
        public string Text
        {
            get
            {
                // as string turns a non-string value into null rather than throwing.
                return GetValue(TextProperty) as string;
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Identifies the <see cref="P:System.Windows.Documents.TextElement.Foreground" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ForegroundProperty;

        [Bindable(true)]
        [Category("Appearance")]
        public Brush Foreground
        {
            get
            {
                return (Brush)GetValue(ForegroundProperty);
            }
            set
            {
                SetValue(ForegroundProperty, value);
            }
        }

        public static readonly DependencyProperty FontFamilyProperty;

        [Bindable(true), Category("Appearance")]
        [Localizability(LocalizationCategory.Font)]
        public FontFamily FontFamily
        {
            get
            {
                return (FontFamily)GetValue(FontFamilyProperty);
            }
            set
            {
                SetValue(FontFamilyProperty, value);
            }
        }

        public static readonly DependencyProperty FontSizeProperty;
        
        [TypeConverter(typeof(FontSizeConverter))]
        [Bindable(true), Category("Appearance"), Localizability(LocalizationCategory.None)]
        public double FontSize
        {
            get
            {
                return (double)GetValue(FontSizeProperty);
            }
            set
            {
                SetValue(FontSizeProperty, value);
            }
        }

        public static readonly DependencyProperty FontStretchProperty;

        [Bindable(true), Category("Appearance")]
        public FontStretch FontStretch
        {
            get
            {
                return (FontStretch)GetValue(FontStretchProperty);
            }
            set
            {
                SetValue(FontStretchProperty, value);
            }
        }

        public static readonly DependencyProperty FontStyleProperty;

        [Bindable(true), Category("Appearance")]
        public FontStyle FontStyle
        {
            get
            {
                return (FontStyle)GetValue(FontStyleProperty);
            }
            set
            {
                SetValue(FontStyleProperty, value);
            }
        }
        
        public static readonly DependencyProperty FontWeightProperty;

        [Bindable(true), Category("Appearance")]
        public FontWeight FontWeight
        {
            get
            {
                return (FontWeight)GetValue(FontWeightProperty);
            }
            set
            {
                SetValue(FontWeightProperty, value);
            }
        }
	}
}
