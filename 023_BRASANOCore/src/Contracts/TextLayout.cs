using System;
using System.Collections.Generic;
using Bellero.Shared;
using BRASANO.Core.Internals;

namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Provides properties for text layout for <see cref="System.Windows.Documents.FlowDocument"/>.
    /// </summary>
    public sealed class TextLayout
    {
        /// <summary>
        /// The accessor
        /// </summary>
        private static readonly ClrPropertyAccessor<TextLayout> ClrPropsAccessor = ClrPropertyAccessor.CreateAccessor<TextLayout>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TextLayout"/> class.
        /// </summary>
        public TextLayout()
        {
        }

        /// <summary>
        /// Creates TextLayout from one of the following inputs: <see cref="TextLayout"/>, <see cref="IDictionary{String,Object}"/>
        /// </summary>
        /// <param name="props">The props.</param>
        /// <returns>TextLayout.</returns>
        public static TextLayout Create(object props)
        {
            // An existing layout is returned as the same instance, not a copy.
            var layout = props as TextLayout;
            return layout ?? new TextLayout(props);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TextLayout"/> class.
        /// </summary>
        /// <param name="source">The source object.</param>
        private TextLayout(object source)
            : this()
        {
            // Alignments missing from the source become 0 here, not the Center default.
            var layoutAccessor = PropertyAccessor.Create(source);
            LineSpacing = layoutAccessor.GetValue<int>(TextLayoutPropertyKey.LineSpacing);
            Direction = layoutAccessor.GetValue<int>(TextLayoutPropertyKey.Direction);
            Wrap = layoutAccessor.GetValue<bool>(TextLayoutPropertyKey.Wrap);
            RichText = layoutAccessor.GetValue<bool>(TextLayoutPropertyKey.RichText);
            HorizontalAlignment = layoutAccessor.GetValue<int>(TextLayoutPropertyKey.HorizontalAlignment);
            VerticalAlignment = layoutAccessor.GetValue<int>(TextLayoutPropertyKey.VerticalAlignment);
            PaddingLeft = layoutAccessor.GetValue<int>(TextLayoutPropertyKey.PaddingLeft);
            PaddingTop = layoutAccessor.GetValue<int>(TextLayoutPropertyKey.PaddingTop);
            PaddingRight = layoutAccessor.GetValue<int>(TextLayoutPropertyKey.PaddingRight);
            PaddingBottom = layoutAccessor.GetValue<int>(TextLayoutPropertyKey.PaddingBottom);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <value><c>true</c> if this instance is read only; otherwise, <c>false</c>.</value>
        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Gets or sets the line spacing.
        /// </summary>
        /// <value>The line spacing value.</value>
        public int LineSpacing { get; set; }

        /// <summary>
        /// Gets or sets the direction property of text.
        /// </summary>
        /// <value>The direction.</value>
        public int Direction { get; set; }

        /// <summary>
        /// Gets or sets the padding bottom.
        /// </summary>
        /// <value>The padding bottom.</value>
        public int PaddingBottom { get; set; }

        /// <summary>
        /// Gets or sets the padding left.
        /// </summary>
        /// <value>The padding left.</value>
        public int PaddingLeft { get; set; }

        /// <summary>
        /// Gets or sets the padding right.
        /// </summary>
        /// <value>The padding right.</value>
        public int PaddingRight { get; set; }

        /// <summary>
        /// Gets or sets the padding top.
        /// </summary>
        /// <value>The padding top.</value>
        public int PaddingTop { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable rich text.
        /// </summary>
        /// <value><c>true</c> if [rich text]; otherwise, <c>false</c>.</value>
        public bool RichText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to enable wrap on this text.
        /// </summary>
        /// <value><c>true</c> if [wrap]; otherwise, <c>false</c>.</value>
        public bool Wrap { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="System.Object"/> with the specified lookup.
        /// </summary>
        /// <value>The <see cref="System.Object"/>.</value>
        /// <param name="lookup">The lookup.</param>
        /// <returns>System.Object.</returns>
        public object this[string lookup]
        {
            // Lookup goes through the CLR property accessor using the property names.
            get { return ClrPropsAccessor.GetValue(this, lookup, false); }
            set { ClrPropsAccessor.SetValue(this, lookup, value, false); }
        }

        /// <summary>
        /// Adapts the padding to range.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public void AdaptToRange(int width, int height)
        {
            // Each padding is clamped to the range 0 to width. For example, with width 100, -5
            // becomes 0 and 150 becomes 100.
            PaddingLeft = PaddingLeft < 0 ? 0 : PaddingLeft < width ? PaddingLeft : width;
            // Each padding is clamped to the range 0 to height.
            PaddingTop = PaddingTop < 0 ? 0 : PaddingTop < height ? PaddingTop : height;
            PaddingRight = PaddingRight < 0 ? 0 : PaddingRight < width ? PaddingRight : width;
            PaddingBottom = PaddingBottom < 0 ? 0 : PaddingBottom < height ? PaddingBottom : height;

            // Line spacing is also clamped to the range 0 to height.
            LineSpacing = LineSpacing < 0 ? 0 : LineSpacing < height ? LineSpacing : height;
        }

        /// <summary>
        /// Sets the layout properties.
        /// </summary>
        /// <param name="horizontalAlign">The horizontal align.</param>
        /// <param name="verticalAlign">The vertical align.</param>
        /// <param name="paddingLeft">The padding left.</param>
        /// <param name="paddingTop">The padding top.</param>
        /// <param name="paddingRight">The padding right.</param>
        /// <param name="paddingBottom">The padding bottom.</param>
        public void SetLayoutProperties(int horizontalAlign, int verticalAlign, int paddingLeft, int paddingTop, int paddingRight, int paddingBottom)
        {
            // No range check is done here; call AdaptToRange to clamp the values.
            HorizontalAlignment = horizontalAlign;
            VerticalAlignment = verticalAlign;
            PaddingLeft = paddingLeft;
            PaddingTop = paddingTop;
            PaddingRight = paddingRight;
            PaddingBottom = paddingBottom;
        }

        /// <summary>
        /// Sets the text properties.
        /// </summary>
        /// <param name="lineSpace">The line space.</param>
        /// <param name="orient">The orient.</param>
        /// <param name="wrap">if set to <c>true</c> [wrap].</param>
        /// <param name="rich">if set to <c>true</c> [rich].</param>
        public void SetTextProperties(int lineSpace, int orient, bool wrap, bool rich)
        {
            // Direction is compared with TextDirection, where 0 is horizontal and 1 is vertical.
            LineSpacing = lineSpace;
            Direction = orient;
            Wrap = wrap;
            RichText = rich;
        }

        /// <summary>
        /// Gets or sets the horizontal align.
        /// </summary>
        /// <value>The horizontal align.</value>
        public int HorizontalAlignment { get; set; } = BRASANO.Core.Contracts.HorizontalAlignment.Center;
        /// <summary>
        /// Gets or sets the vertical align.
        /// </summary>
        /// <value>The vertical align.</value>
        public int VerticalAlignment { get; set; } = BRASANO.Core.Contracts.VerticalAlignment.Center;
    }
}
