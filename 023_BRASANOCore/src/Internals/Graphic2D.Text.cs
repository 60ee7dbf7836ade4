/*
 * Draws text into the shared drawing context and measures where it would land. DrawText checks the
 * box, re-fits gradient brushes to it, then draws horizontally through DrawTextH, or, for
 * Direction 1, turns the padding and alignment codes a quarter turn and draws through DrawTextV.
 * Both take lines, line widths and total height from TextHelper.LayoutData and place them with
 * PaddingLeft, PaddingTop and AlignHorizontal. Each line or glyph goes through the private
 * DrawText, which lays down an offset shadow copy first when shadow is on. SetFont must run first,
 * because DrawText and GetTextRenderLocation return with nothing while fontSize is 0.
 */
using BelleRo.ScreenDesigner.Core.Contracts;
using BRASANO.Core.Contracts;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

#nullable enable

namespace BRASANO.Core.Internals
{
    // Graphic2D partial implementation
    partial class Graphic2D
    {
        #region fields

        /// <summary>
        /// Fallback family for SetFont when the Font object supplies no FontFamily.
        /// </summary>
        private const string defaultFontFamily = "AR Verdure Sans ISO-1(TT)";
        /// <summary>
        /// Size passed to FontMetrics and FormattedText. It is 0 until SetFont runs, and SetFont
        /// keeps it between 6 and 512.
        /// </summary>
        private int fontSize;
        /// <summary>
        /// When set, every glyph and underline is drawn twice: first a copy offset by 2 units in
        /// the ShadowBrush colour, then the real one.
        /// </summary>
        private bool shadow;
        /// <summary>
        /// Stays null when the font's ShadowColor is neither an IBrush nor convertible, and
        /// ShadowBrush then yields a transparent shadow.
        /// </summary>
        private BRASANO.Core.Contracts.IBrush? shadowColor;
        /// <summary>
        /// Built by SetFont from the font's family, italic and bold flags. Supplies the metrics for
        /// layout and the glyphs for drawing.
        /// </summary>
        private Typeface typeface;
        private bool underline;

        #endregion fields

        #region methods
        /// <summary>
        /// Public entry point. It returns without drawing on empty text, a non-positive box, no
        /// font size, or an option that is not a TextLayout. Any TextLayout changes it makes are
        /// undone before it returns.
        /// </summary>
        public void DrawText(string text, int pointX, int pointY, int width, int height, object textOption)
        {
            int x = pointX;
            int y = pointY;
            int w = width;
            int h = height;

            if (fontSize <= 0
                || string.IsNullOrEmpty(text)
                || w <= 0
                || h <= 0)
            {
                return;
            }

            // Only real tab characters are expanded here, each to a fixed run of spaces.
            // GetTextRenderLocation instead expands the two-character escape sequence.
            text = text.Replace("\t", "              ");
            // Runs before the option check, so gradient fill and stroke brushes are re-fitted to
            // this box even when nothing gets drawn.
            UpdateBySize(x, y, w, h, false);
            var option = textOption as TextLayout;
            if (option == null)
                 return;

            // Rich text goes to DrawDocument, which renders it exactly like plain horizontal text.
            if (option.RichText)
            {
               DrawDocument(text, x, y, w, h, option);
                return;
            }

            if (option.Direction == 1)
            {
                // Shifts each padding one side around to match DrawTextV's 90° turn. Left takes
                // top, top takes right, right takes bottom, bottom takes the old left. For
                // example, L1 T2 R3 B4 becomes L2 T3 R4 B1.
                var tempPading = option.PaddingLeft;
                option.PaddingLeft = option.PaddingTop;
                option.PaddingTop = option.PaddingRight;
                option.PaddingRight = option.PaddingBottom;
                option.PaddingBottom = tempPading;
                var tempHorizAlign = option.HorizontalAlignment;
                var tempVertAlign = option.VerticalAlignment;
                // The caller's vertical alignment becomes the horizontal one along the rotated
                // run: top maps to left, bottom to right, and anything else to center.
                switch (tempVertAlign)
                {
                    case 32: // top
                        option.HorizontalAlignment = 1; // left
                        break;

                    case 64: // bottom
                        option.HorizontalAlignment = 2; // right
                        break;

                    default:
                        option.HorizontalAlignment = 4; // center
                        break;
                }
                // The caller's horizontal alignment becomes the vertical one across the run: left
                // maps to bottom, right to top, and anything else to center.
                switch (tempHorizAlign)
                {
                    case 1: // left
                        option.VerticalAlignment = 64; // bottom
                        break;

                    case 2: // right
                        option.VerticalAlignment = 32; // top
                        break;

                    default:
                        option.VerticalAlignment = 128; // center
                        break;
                }

                // Width and height are passed swapped because DrawTextV lays the run out along the
                // box's height.
                DrawTextV(text, x, y, h, w, option);
                // Restores alignments and runs the padding shift backwards. In the example, L2 T3
                // R4 B1 returns to L1 T2 R3 B4, so the caller's TextLayout comes back unchanged.
                option.HorizontalAlignment = tempHorizAlign;
                option.VerticalAlignment = tempVertAlign;
                tempPading = option.PaddingBottom;
                option.PaddingBottom = option.PaddingRight;
                option.PaddingRight = option.PaddingTop;
                option.PaddingTop = option.PaddingLeft;
                option.PaddingLeft = tempPading;
            }
            else
            {
                DrawTextH(text, x, y, w, h, option);
            }
        }
        #endregion methods

        #region IGraphic2D

        /// <summary>
        /// Returns null, or a boxed (x, y, width, height) tuple of doubles. The tuple is relative
        /// to the available box and clipped to it, using the same layout and placement rules as
        /// drawing.
        /// </summary>
        public object? GetTextRenderLocation(string text, TextLayout option, int availableWidth, int availableHeight)
        {
            if (fontSize <= 0
                || string.IsNullOrEmpty(text)
                || option is null
                || availableWidth <= 0
                || availableHeight <= 0)
            {
                return null;
            }

            // Turns backslash escapes into characters before measuring. Doubled backslashes
            // collapse first, so text holding two backslashes and n ends up as a newline.
            text = text.Replace("\\\\", "\\");
            text = text.Replace("\\n", "\n");
            text = text.Replace("\\t", "              ");
            text = text.Replace("\\'", "\'").Replace("\\\"", "\"");

            // Direction 0 wraps against the width. Any other value wraps against the height,
            // because vertical lines run down the box.
            var maxWidth = option.Direction == 0 ? availableWidth : availableHeight;
            var fontMetrics = new FontMetrics(typeface, fontSize);
            // Item1 holds the lines, Item2 each line's width and Item3 the total height of all
            // lines. With wrapping off the limit passed is 0.
            var layoutData = TextHelper.LayoutData(
                text, fontMetrics, option.LineSpacing, option.Wrap ? maxWidth : 0, option.Direction == 1, fontSize);

            // Horizontally, the widest line gives the width and the total gives the height. For
            // vertical text the two swap, since lines stack sideways.
            var widthOfBounds =
                option.Direction == 0 ? layoutData.Item2.Max() : layoutData.Item3;
            var heightOfBounds =
                option.Direction == 0 ? layoutData.Item3 : layoutData.Item2.Max();
            if (widthOfBounds <= 0 || heightOfBounds <= 0)
            { return null; }

            var ptTopLeft = new Point(0, 0);
            var ptBottomRight = new Point(0, 0);
            // Worked example: right aligned, no wrap, availableWidth 100, bounds 40, PaddingRight
            // 5. PaddingLeft gives -5 and AlignHorizontal gives 60, so X is 55.
            ptTopLeft.X = PaddingLeft(option) + AlignHorizontal(availableWidth, widthOfBounds, option);

            // Worked example: centered, height 100, bounds 20, PaddingTop 4, PaddingBottom 0. The
            // result is 40 + 2 = 42.
            ptTopLeft.Y = PaddingTop(availableHeight, heightOfBounds, option);

            ptBottomRight.X = ptTopLeft.X + widthOfBounds;
            ptBottomRight.Y = ptTopLeft.Y + heightOfBounds;

            // Text lying wholly outside the available box reports no location.
            if (ptTopLeft.X >= availableWidth || ptBottomRight.X <= 0 || ptTopLeft.Y >= availableHeight || ptBottomRight.Y <= 0)
            { return null; }

            // Clamps to the box. For example, X -10 with width 40 in a 100-wide box gives left 0
            // and right 30, so the width becomes 30.
            ptTopLeft.X = ptTopLeft.X > 0 ? ptTopLeft.X : 0;
            ptBottomRight.X = ptBottomRight.X <= availableWidth ? ptBottomRight.X : availableWidth;
            ptTopLeft.Y = ptTopLeft.Y > 0 ? ptTopLeft.Y : 0;
            ptBottomRight.Y = ptBottomRight.Y <= availableHeight ? ptBottomRight.Y : availableHeight;

            return (ptTopLeft.X, ptTopLeft.Y, ptBottomRight.X - ptTopLeft.X, ptBottomRight.Y - ptTopLeft.Y);

        }

        /// <summary>
        /// Objects that are not a Font are ignored and the previous font state stays in effect.
        /// </summary>
        public void SetFont(object font)
        {
            if (!(font is Font objFont))
            { return; }

            var style = FontStyles.Normal;
            var weight = FontWeights.Normal;
            if (objFont.Italic)
            { style = FontStyles.Italic; }
            if (objFont.Bold)
            { weight = FontWeights.Bold; }

            objFont.SetType(objFont.Type, objFont.Vertical);

            var family = objFont.FontFamily;


            typeface = new Typeface(
                family ?? new FontFamily(defaultFontFamily),
                style,
                weight,
                FontStretches.Normal);
            underline = objFont.Underline;
            // Clamps the size to 6..512, so 4 becomes 6 and 600 becomes 512.
            if (objFont.Size < 6)
            { fontSize = 6; }
            else if (objFont.Size > 512)
            { fontSize = 512; }
            else
            { fontSize = objFont.Size; }
            shadow = objFont.Shadow;
            // Uses ShadowColor directly when it already is an IBrush. Otherwise it converts it
            // through the brush converter, which may leave the field null.
            shadowColor = (objFont.ShadowColor as BRASANO.Core.Contracts.IBrush) ?? DependencyProvider.BrushConverter?.ConvertToBrush(objFont.ShadowColor);
        }

        #endregion IGraphic2D

        #region Graphic2Dtext methods

        /// <summary>
        /// Offset of content inside the available width. Code 2 (right) gives the whole spare space
        /// and 4 (center) half of it; anything else gives 0. For example, 100 and 40 give 60 or 30.
        /// A line wider than the space gives a negative offset.
        /// </summary>
        private static double AlignHorizontal(double widthOfBounds, double widthOfLine, TextLayout option)
        {
            var alignedX = 0d;
            switch (option.HorizontalAlignment)
            {
                case 2: // right
                    alignedX = widthOfBounds - widthOfLine;
                    break;

                case 4: // center
                    alignedX = (widthOfBounds - widthOfLine) / 2;
                    break;

                default:
                    break;
            }
            return alignedX;
        }

        /// <summary>
        /// Height is passed through unchanged. Vertical padding is applied only by PaddingTop.
        /// </summary>
        private static double PaddingHeight(double height, TextLayout option)
        {
            return height;
        }

        /// <summary>
        /// Without wrapping, the full width is used and the padding becomes an offset. Right
        /// alignment shifts left by PaddingRight, and center shifts by half the difference, so L10
        /// R4 gives 3. With wrapping, PaddingWidth has already narrowed the width, so only
        /// PaddingLeft moves the text.
        /// </summary>
        private static double PaddingLeft(TextLayout option)
        {
            switch (option.HorizontalAlignment)
            {
                case 2: // right
                    return option.Wrap ? option.PaddingLeft : -option.PaddingRight;

                case 1: // left
                    return option.PaddingLeft;

                default:
                    if (option.Wrap)
                    {
                        return option.PaddingLeft;
                    }
                    else
                    {
                        return (option.PaddingLeft - option.PaddingRight) / 2d;
                    }
            }
        }

        /// <summary>
        /// Bottom places the block PaddingBottom above the lower edge and top places it at
        /// PaddingTop. Otherwise the block is centered and then moved by half the top-minus-bottom
        /// padding.
        /// </summary>
        private static double PaddingTop(double height, double boundingHeight, TextLayout option)
        {
            switch (option.VerticalAlignment)
            {
                case 64: // bottom
                    return height - boundingHeight - option.PaddingBottom;

                case 32: // top
                    return option.PaddingTop;

                default:
                    return (height - boundingHeight) / 2 + (option.PaddingTop - option.PaddingBottom) / 2;
            }
        }

        /// <summary>
        /// Only wrapped text loses both side paddings from its layout width. For example, 100 with
        /// L10 R5 gives 85.
        /// </summary>
        private static double PaddingWidth(double width, TextLayout option)
        {
            if (option.Wrap)
            {
                width -= (option.PaddingRight + option.PaddingLeft);
            }
            return width;
        }

        /// <summary>
        /// Shadow colour comes only from a SolidColorBrush fore brush; anything else gives a
        /// transparent shadow.
        /// </summary>
        private static Brush ShadowBrush(Brush? brush, BRASANO.Core.Contracts.IBrush shadowBrush)
        {
            if (!(shadowBrush?.ForeBrush is SolidColorBrush shadowScolor))
            { return Brushes.Transparent; }
            // Packs A, R, G and B into one int, then reads the bytes back highest first. On a
            // little-endian machine this reproduces the same colour.
            var bv = BitConverter.GetBytes((((int)shadowScolor.Color.A << 24) | ((int)shadowScolor.Color.R << 16) | ((int)shadowScolor.Color.G << 8) | (int)shadowScolor.Color.B));
            var shadow = Color.FromArgb(bv[3], bv[2], bv[1], bv[0]);

            if (!(brush is SolidColorBrush solidColor))
            { return new SolidColorBrush(shadow); }

            // Scales shadow alpha by the text brush's alpha. For example, shadow A 200 and text A
            // 128 give 200*128/255 = 100.
            return new SolidColorBrush(new Color
            {
                A = (byte)(shadow.A * solidColor.Color.A / 255),
                R = shadow.R,
                G = shadow.G,
                B = shadow.B
            });
        }

        /// <summary>
        /// Extra downward gap below the underline position: ceiling of (2t+3)/6. A thickness of 1.5
        /// gives 1 and a thickness of 2 gives 2.
        /// </summary>
        private static double UnderlineTop(double thickness)
        {
            return Math.Ceiling((thickness * 2 + 3) / 6);
        }

        private void DrawDocument(string text, int x, int y, int width, int height, TextLayout textOption)
        {
            DrawTextH(text, x, y, width, height, textOption);
        }

        /// <summary>
        /// Text is filled with the stroke pen's brush, and a null pen gives a null brush. The
        /// shadow is drawn first so the real text covers it.
        /// </summary>
        private void DrawText(string text, TextLayout option, Point p, bool isUpright = false)
        {
            if (shadow)
            {
                var textBackground = FormattedText(text, ShadowBrush(strokePen?.Brush, shadowColor), option, isUpright);
                // Upright glyphs sit in a frame turned back by -90° inside DrawTextV's +90°. Their
                // (-2,+2) offset lands in the same page direction as the (+2,+2) offset of the
                // sideways glyphs around them.
                context.DrawText(textBackground, isUpright ? new Point(p.X - 2, p.Y + 2) : new Point(p.X + 2, p.Y + 2));
            }

            var textForeground = FormattedText(text, strokePen?.Brush, option, isUpright);
            context.DrawText(textForeground, p);
        }

        /// <summary>
        /// Lays out and draws horizontal lines in box-local coordinates, one FormattedText per
        /// line.
        /// </summary>
        private void DrawTextH(string text, int x, int y, int w, int h, TextLayout option)
        {
            var paddingWidth = PaddingWidth(w, option);
            var paddingHeight = PaddingHeight(h, option);
            // Returns without drawing when wrapping padding leaves no width.
            if (paddingWidth <= 0 || paddingHeight <= 0)
            { return; }
            var fontMetrics = new FontMetrics(typeface, fontSize);

            var layoutData= TextHelper.LayoutData(text, fontMetrics, option.LineSpacing, option.Wrap ? paddingWidth : 0, option.Direction == 1, fontSize);
            var lines = layoutData.Item1;
            var widths = layoutData.Item2;
            var heightOfBounds = layoutData.Item3;
            if (heightOfBounds <= 0)
            { return; }
            var alignedX = PaddingLeft(option);
            var alignedY = PaddingTop(paddingHeight, heightOfBounds, option);

            // The translation moves the origin to the box corner, and the clip cuts text at the
            // box edges. Both are popped at the end, and the two Pops must stay paired with these
            // pushes.
            context.PushTransform(new TranslateTransform(x, y));
            context.PushClip(new RectangleGeometry(new Rect( 0, 0, w, h)));
            // The first line starts below the font's leading. Each following line moves down by
            // the layout's extra LineSpacing plus the font's own line spacing.
            var topOffset = fontMetrics.Leading();
            var underlineTop = UnderlineTop(fontMetrics.UnderlineThickness());

            for (int i = 0; i < lines.Count; i++)
            {
                // Lines are aligned inside paddingWidth, not the full box, so wrapped text keeps
                // its side padding.
                var alignedX2 = AlignHorizontal(paddingWidth, widths[i], option);
                if (underline)
                {
                    var x1 = alignedX + alignedX2;
                    // The underline sits at the baseline (line top plus ascent), moved by the
                    // font's underline position and the UnderlineTop gap. It spans exactly the
                    // line's measured width.
                    var y1 = alignedY + topOffset + fontMetrics.Ascent() + fontMetrics.UnderlinePos() + underlineTop;
                    var x2 = x1 + widths[i];
                    var y2 = y1;
                    DrawUnderline(x1, y1, x2, y2, fontMetrics, option);
                }

                DrawText(lines[i], option, new Point(alignedX + alignedX2, alignedY + topOffset));
                topOffset += option.LineSpacing + fontMetrics.LineSpacing();
            }
            context.Pop();
            context.Pop();
        }

        /// <summary>
        /// Receives the box with width and height already swapped, so w is the run length down the
        /// page. Glyphs are drawn one at a time so each can be upright or sideways.
        /// </summary>
        private void DrawTextV(string text, int x, int y, int w, int h, TextLayout option)
        {
            var paddingWidth = PaddingWidth(w, option);
            var paddingHeight = PaddingHeight(h, option);
            if (paddingWidth <= 0 || paddingHeight <= 0)
            { return; }
            var fontMetrics = new FontMetrics(typeface, fontSize);

            var layoutData = TextHelper.LayoutData(text, fontMetrics, option.LineSpacing, option.Wrap ? paddingWidth : 0, option.Direction == 1, fontSize);
            var lines = layoutData.Item1;
            var widths = layoutData.Item2;
            var heightOfBounds = layoutData.Item3;
            if (heightOfBounds <= 0)
            { return; }
            var alignedX = PaddingLeft(option);
            var alignedY = PaddingTop(paddingHeight, heightOfBounds, option);

            // Rotating first and then translating by (x+h, y) maps the local w×h box onto the
            // caller's box. Local x then runs down the page and local y runs leftward.
            var transformGroup = new TransformGroup()
            {
                Children = new TransformCollection()
                {
                    new RotateTransform(90d),
                    new TranslateTransform(x + h, y)
                }
            };
            context.PushTransform(transformGroup);
            context.PushClip(new RectangleGeometry(new Rect(0, 0, w, h)));
            var topOffset = fontMetrics.Leading();
            var underlineTop = UnderlineTop(fontMetrics.UnderlineThickness());

            for (var i = 0; i < lines.Count; i++)
            {
                var alignedX2 = AlignHorizontal(paddingWidth, widths[i], option);
                if (underline)
                {
                    var x1 = alignedX + alignedX2;
                    // The vertical underline is placed from the overline position rather than the
                    // underline position.
                    var y1 = alignedY + topOffset + fontMetrics.Ascent() - fontMetrics.OverlinePos() + underlineTop;
                    var x2 = x1 + widths[i];
                    var y2 = y1;
                    DrawUnderline(x1, y1, x2, y2, fontMetrics, option);
                }

                // left accumulates glyph advances along the line. Upright glyphs take the font
                // height as their advance and sideways glyphs their own width.
                var left = 0d;
                for (var j = 0; j < lines[i].Length; j++)
                {
                    var ch = lines[i][j];
                    var upright = TextHelper.IsUprightInVertical(ch, typeface);
                    var chWidth = upright ? fontMetrics.Height() : fontMetrics.Width(ch);
                    left += chWidth;
                    var xpos = left - chWidth;

                    // Upright glyphs are turned back -90° so they stand upright on the page. The
                    // -90° turn moves a glyph above the origin, and the extra font height in y
                    // brings it back into its line band.
                    if (upright)
                    {
                        TransformCollection transforms = new TransformCollection();

                        // Italic upright glyphs get an added shear and shift. FormattedText draws
                        // these glyphs with normal style, so the slant comes only from this
                        // matrix.
                        if (typeface.Style == FontStyles.Italic)
                        {
                            transforms.Add(new RotateTransform(-90d));
                            transforms.Add(new MatrixTransform(1, 0, -0.364, 1, 0, 0));
                            transforms.Add(new MatrixTransform(1, 0, 0, 1, -(fontMetrics.Height() * 0.182), 0));
                            transforms.Add(new TranslateTransform(alignedX + xpos + alignedX2, alignedY + topOffset + fontMetrics.Height()));
                        }
                        else
                        {
                            transforms.Add(new RotateTransform(-90d));
                            transforms.Add(new TranslateTransform(alignedX + xpos + alignedX2, alignedY + topOffset + fontMetrics.Height()));
                        }
                        var uprightGlyphTransform = new TransformGroup()
                        {
                            Children = transforms
                        };
                        context.PushTransform(uprightGlyphTransform);
                    }
                    else
                    {
                        // Sideways glyphs only need moving to their slot, because the outer +90°
                        // rotation already turns them.
                        context.PushTransform(new TranslateTransform(alignedX + xpos + alignedX2, topOffset + alignedY));
                    }
                    // Each glyph is drawn at the origin of its own pushed transform, which is
                    // popped right after.
                    DrawText(ch.ToString(), option, new Point(0, 0), upright);
                   context.Pop();
                }

                topOffset += option.LineSpacing + fontMetrics.LineSpacing();
            }

            context.Pop();
            context.Pop();
        }

        /// <summary>
        /// The shadow line is offset (+2,+2) with a pen as thick as the font's underline. The main
        /// line uses the current stroke pen and its thickness.
        /// </summary>
        private void DrawUnderline(double x1, double y1, double x2, double y2, FontMetrics fontMetrics, TextLayout option)
        {
            if (shadow)
            {
                var pen = new Pen(ShadowBrush(strokePen?.Brush, shadowColor), fontMetrics.UnderlineThickness());
                context.DrawLine(pen, new Point(x1 + 2, y1 + 2), new Point(x2 + 2, y2 + 2));
            }

            context.DrawLine(strokePen, new Point(x1, y1), new Point(x2, y2));
        }

        /// <summary>
        /// Builds text in the current culture, left to right, with no number substitution and ideal
        /// formatting, using the shared typeface and size.
        /// </summary>
        private FormattedText FormattedText(string text, Brush? brush, TextLayout option, bool isUpright)
        {
            var formattedText = new FormattedText(
            text,
            CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            typeface,
            fontSize,
            brush,
           null,
           TextFormattingMode.Ideal
           );
            // fontStyle Normal hardcode to prevent withFontstyle incorrect caused by italic
            if ((option.Direction == 1 && typeface.Style == FontStyles.Italic) & isUpright)
            {
                formattedText.SetFontStyle(FontStyles.Normal);
            }

            return formattedText;
        }
        #endregion Graphic2Dtext methods
    }
}
