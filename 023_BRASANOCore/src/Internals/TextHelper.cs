using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using BRASANO.Core.Contracts;

namespace BRASANO.Core.Internals
{
    /// <summary>
    /// Static text measuring and wrapping helpers shared by horizontal and vertical text layout.
    /// All table lookups compare UTF-16 code units, so characters outside the Basic Multilingual
    /// Plane are seen only as their surrogate halves.
    /// </summary>
    internal static class TextHelper
    {
        #region Fields

        /// <summary>
        /// Ranges must stay in ascending order with no overlap. IsCJKOrSymbol stops at the first
        /// range whose upper bound is at or above the character.
        /// </summary>
        private static readonly IList<Tuple<ushort, ushort>> CJKSRangeDictionary = new List<Tuple<ushort, ushort>>
        {
            new Tuple<ushort, ushort>(0x02C7, 0x02C7), // CARON
            new Tuple<ushort, ushort>(0x02CA, 0x02CA), // MODIFIER LETTER ACUTE ACCENT
            new Tuple<ushort, ushort>(0x02CB, 0x02CB), // MODIFIER LETTER GRAVE ACCENT
            new Tuple<ushort, ushort>(0x02D9, 0x02D9), // DOT ABOVE
            new Tuple<ushort, ushort>(0x2E80, 0x2FDF), // CJK Radicals Supplement, Kangxi Radicals
            new Tuple<ushort, ushort>(0x2FF0, 0x312F), // Ideographic Description Characters, CJK Symbols and Punctuation, Hiragana, Katakana, Bopomofo
            new Tuple<ushort, ushort>(0x31A0, 0x31EF), // Bopomofo Extended, CJK Strokes
            new Tuple<ushort, ushort>(0x3200, 0x4DBF), // Enclosed CJK Letters and Months, CJK Compatibility, CJK Unified Ideographs Extension A
            new Tuple<ushort, ushort>(0x4E00, 0x9FFF), // CJK Unified Ideographs
            new Tuple<ushort, ushort>(0xF900, 0xFAFF), // CJK Compatibility Ideographs
            new Tuple<ushort, ushort>(0xFE30, 0xFE4F), // CJK Compatibility Forms
            new Tuple<ushort, ushort>(0xFF00, 0xFFEF), // Halfwidth and Fullwidth Forms
        };

        /// <summary>
        /// Extra characters kept upright in vertical text when the simplified Chinese fonts matched
        /// in IsUprightInVertical are used. They are checked before the common upright tables.
        /// </summary>
        private static readonly List<ushort> CnSimplifiedTransDictionary = new List<ushort>
        {
            0x2014, // EM DASH
            0x2018, // LEFT SINGLE QUOTATION MARK
            0x2019, // RIGHT SINGLE QUOTATION MARK
            0x201C, // LEFT DOUBLE QUOTATION MARK
            0x201D, // RIGHT DOUBLE QUOTATION MARK
            0x2026, // HORIZONTAL ELLIPSIS
            0x3001, // IDEOGRAPHIC COMMA
            0x3002, // IDEOGRAPHIC FULL STOP
            0x3008, // LEFT ANGLE BRACKET
            0x3009, // RIGHT ANGLE BRACKET
            0x300A, // LEFT DOUBLE ANGLE BRACKET
            0x300B, // RIGHT DOUBLE ANGLE BRACKET
            0x300C, // LEFT CORNER BRACKET
            0x300D, // RIGHT CORNER BRACKET
            0x300E, // LEFT WHITE CORNER BRACKET
            0x300F, // RIGHT WHITE CORNER BRACKET
            0x3010, // LEFT BLACK LENTICULAR BRACKET
            0x3011, // RIGHT BLACK LENTICULAR BRACKET
            0x3014, // LEFT TORTOISE SHELL BRACKET
            0x3015, // RIGHT TORTOISE SHELL BRACKET
            0x3016, // LEFT WHITE LENTICULAR BRACKET
            0x3017, // RIGHT WHITE LENTICULAR BRACKET
            0xFF01, // FULLWIDTH EXCLAMATION MARK
            0xFF08, // FULLWIDTH LEFT PARENTHESIS
            0xFF09, // FULLWIDTH RIGHT PARENTHESIS
            0xFF0C, // FULLWIDTH COMMA
            0xFF0D, // FULLWIDTH HYPHEN-MINUS
            0xFF1A, // FULLWIDTH COLON
            0xFF1B, // FULLWIDTH SEMICOLON
            0xFF1F, // FULLWIDTH QUESTION MARK
            0xFF3B, // FULLWIDTH LEFT SQUARE BRACKET
            0xFF3D, // FULLWIDTH RIGHT SQUARE BRACKET
            0xFF3F, // FULLWIDTH LOW LINE
            0xFF5B, // FULLWIDTH LEFT CURLY BRACKET
            0xFF5D, // FULLWIDTH RIGHT CURLY BRACKET
            0xFF5E, // FULLWIDTH TILDE
            0xFFE3  // FULLWIDTH MACRON
        };

        /// <summary>
        /// Extra upright characters for the traditional Chinese font matched in
        /// IsUprightInVertical.
        /// </summary>
        private static readonly List<ushort> CnTraditionalTransDictionary = new List<ushort>
        {
            0x00AF, // MACRON
            0x00B7, // MIDDLE DOT
            0x02CD, // MODIFIER LETTER LOW MACRON
            0x2025, // TWO DOT LEADER
            0x2026, // HORIZONTAL ELLIPSIS
            0x2223, // DIVIDES
            0x2225, // PARALLEL TO
            0x3001, // IDEOGRAPHIC COMMA
            0x3002, // IDEOGRAPHIC FULL STOP
            0xFE50, // SMALL COMMA
            0xFE51, // SMALL IDEOGRAPHIC COMMA
            0xFE52, // SMALL FULL STOP
            0xFE59, // SMALL LEFT PARENTHESIS
            0xFE5A, // SMALL RIGHT PARENTHESIS
            0xFE5B, // SMALL LEFT CURLY BRACKET
            0xFE5C, // SMALL RIGHT CURLY BRACKET
            0xFE5D, // SMALL LEFT TORTOISE SHELL BRACKET
            0xFE5E, // SMALL RIGHT TORTOISE SHELL BRACKET
            0xFF0C, // FULLWIDTH COMMA
            0xFF0E, // FULLWIDTH FULL STOP
            0xFF3F, // FULLWIDTH LOW LINE
            0xFF5E, // FULLWIDTH TILDE
            0xFFE3  // FULLWIDTH MACRON
        };

        /// <summary>
        /// Extra upright characters for the Japanese font matched in IsUprightInVertical. Small
        /// kana and the prolonged sound mark are included here, so these fonts treat them
        /// differently from the common tables.
        /// </summary>
        private static readonly List<ushort> JapaneseTransDictionary = new List<ushort>
        {
            0x2010, // HYPHEN
            0x2015, // HORIZONTAL BAR
            0x2025, // TWO DOT LEADER
            0x2026, // HORIZONTAL ELLIPSIS
            0x2190, // LEFTWARDS ARROW
            0x2191, // UPWARDS ARROW
            0x2192, // RIGHTWARDS ARROW
            0x2193, // DOWNWARDS ARROW
            0x2225, // PARALLEL TO
            0x2500, // BOX DRAWINGS LIGHT HORIZONTAL
            0x2501, // BOX DRAWINGS HEAVY HORIZONTAL
            0x2502, // BOX DRAWINGS LIGHT VERTICAL
            0x2503, // BOX DRAWINGS HEAVY VERTICAL
            0x250C, // BOX DRAWINGS LIGHT DOWN AND RIGHT
            0x250F, // BOX DRAWINGS HEAVY DOWN AND RIGHT
            0x2510, // BOX DRAWINGS LIGHT DOWN AND LEFT
            0x2513, // BOX DRAWINGS HEAVY DOWN AND LEFT
            0x2514, // BOX DRAWINGS LIGHT UP AND RIGHT
            0x2517, // BOX DRAWINGS HEAVY UP AND RIGHT
            0x2518, // BOX DRAWINGS LIGHT UP AND LEFT
            0x251B, // BOX DRAWINGS HEAVY UP AND LEFT
            0x251C, // BOX DRAWINGS LIGHT VERTICAL AND RIGHT
            0x251D, // BOX DRAWINGS VERTICAL LIGHT AND RIGHT HEAVY
            0x2520, // BOX DRAWINGS VERTICAL HEAVY AND RIGHT LIGHT
            0x2523, // BOX DRAWINGS HEAVY VERTICAL AND RIGHT
            0x2524, // BOX DRAWINGS LIGHT VERTICAL AND LEFT
            0x2525, // BOX DRAWINGS VERTICAL LIGHT AND LEFT HEAVY
            0x2528, // BOX DRAWINGS VERTICAL HEAVY AND LEFT LIGHT
            0x252B, // BOX DRAWINGS HEAVY VERTICAL AND LEFT
            0x252C, // BOX DRAWINGS LIGHT DOWN AND HORIZONTAL
            0x252F, // BOX DRAWINGS DOWN LIGHT AND HORIZONTAL HEAVY
            0x2530, // BOX DRAWINGS DOWN HEAVY AND HORIZONTAL LIGHT
            0x2533, // BOX DRAWINGS HEAVY DOWN AND HORIZONTAL
            0x2534, // BOX DRAWINGS LIGHT UP AND HORIZONTAL
            0x2537, // BOX DRAWINGS UP LIGHT AND HORIZONTAL HEAVY
            0x2538, // BOX DRAWINGS UP HEAVY AND HORIZONTAL LIGHT
            0x253B, // BOX DRAWINGS HEAVY UP AND HORIZONTAL
            0x253C, // BOX DRAWINGS LIGHT VERTICAL AND HORIZONTAL
            0x253F, // BOX DRAWINGS VERTICAL LIGHT AND HORIZONTAL HEAVY
            0x2542, // BOX DRAWINGS VERTICAL HEAVY AND HORIZONTAL LIGHT
            0x254B, // BOX DRAWINGS HEAVY VERTICAL AND HORIZONTAL
            0x3001, // IDEOGRAPHIC COMMA
            0x3002, // IDEOGRAPHIC FULL STOP
            0x3008, // LEFT ANGLE BRACKET
            0x3009, // RIGHT ANGLE BRACKET
            0x300A, // LEFT DOUBLE ANGLE BRACKET
            0x300B, // RIGHT DOUBLE ANGLE BRACKET
            0x300C, // LEFT CORNER BRACKET
            0x300D, // RIGHT CORNER BRACKET
            0x300E, // LEFT WHITE CORNER BRACKET
            0x300F, // RIGHT WHITE CORNER BRACKET
            0x3010, // LEFT BLACK LENTICULAR BRACKET
            0x3011, // RIGHT BLACK LENTICULAR BRACKET
            0x3013, // GETA MARK
            0x3014, // LEFT TORTOISE SHELL BRACKET
            0x3015, // RIGHT TORTOISE SHELL BRACKET
            0x3041, // HIRAGANA LETTER SMALL A
            0x3043, // HIRAGANA LETTER SMALL I
            0x3045, // HIRAGANA LETTER SMALL U
            0x3047, // HIRAGANA LETTER SMALL E
            0x3049, // HIRAGANA LETTER SMALL O
            0x3063, // HIRAGANA LETTER SMALL TU
            0x3083, // HIRAGANA LETTER SMALL YA
            0x3085, // HIRAGANA LETTER SMALL YU
            0x3087, // HIRAGANA LETTER SMALL YO
            0x308E, // HIRAGANA LETTER SMALL WA
            0x30A1, // KATAKANA LETTER SMALL A
            0x30A3, // KATAKANA LETTER SMALL I
            0x30A5, // KATAKANA LETTER SMALL U
            0x30A7, // KATAKANA LETTER SMALL E
            0x30A9, // KATAKANA LETTER SMALL O
            0x30C3, // KATAKANA LETTER SMALL TU
            0x30E3, // KATAKANA LETTER SMALL YA
            0x30E5, // KATAKANA LETTER SMALL YU
            0x30E7, // KATAKANA LETTER SMALL YO
            0x30EE, // KATAKANA LETTER SMALL WA
            0x30F5, // KATAKANA LETTER SMALL KA
            0x30F6, // KATAKANA LETTER SMALL KE
            0x30FC, // KATAKANA-HIRAGANA PROLONGED SOUND MARK
            0xFF08, // FULLWIDTH LEFT PARENTHESIS
            0xFF09, // FULLWIDTH RIGHT PARENTHESIS
            0xFF0C, // FULLWIDTH COMMA
            0xFF0E, // FULLWIDTH FULL STOP
            0xFF1D, // FULLWIDTH EQUALS SIGN
            0xFF3B, // FULLWIDTH LEFT SQUARE BRACKET
            0xFF3D, // FULLWIDTH RIGHT SQUARE BRACKET
            0xFF3F, // FULLWIDTH LOW LINE
            0xFF5B, // FULLWIDTH LEFT CURLY BRACKET
            0xFF5C, // FULLWIDTH VERTICAL LINE
            0xFF5D, // FULLWIDTH RIGHT CURLY BRACKET
            0xFF5E, // FULLWIDTH TILDE
            0xFFE3  // FULLWIDTH MACRON
        };

        /// <summary>
        /// The common upright tables are split into numbered groups. Group N is picked by
        /// CommonUprightType using CommonSeekList[N - 1] as its lower bound, so the first start in
        /// group N must equal that seek entry.
        /// </summary>
        private static readonly Tuple<ushort, ushort>[] CommonUprightType1Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x00A7, 0x00A7),
            new Tuple<ushort, ushort>(0x00A9, 0x00A9),
            new Tuple<ushort, ushort>(0x00AE, 0x00AE),
            new Tuple<ushort, ushort>(0x00B1, 0x00B1),
            new Tuple<ushort, ushort>(0x00BC, 0x00BE),
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType2Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x00D7, 0x00D7),
            new Tuple<ushort, ushort>(0x00F7, 0x00F7),
            new Tuple<ushort, ushort>(0x02EA, 0x02EB),
            new Tuple<ushort, ushort>(0x1100, 0x11FF),
            new Tuple<ushort, ushort>(0x1401, 0x167F),
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType3Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x18B0, 0x18FF),
            new Tuple<ushort, ushort>(0x2016, 0x2016),
            new Tuple<ushort, ushort>(0x2020, 0x2021),
            new Tuple<ushort, ushort>(0x2030, 0x2031),
            new Tuple<ushort, ushort>(0x203B, 0x203C),
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType4Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x2042, 0x2042),
            new Tuple<ushort, ushort>(0x2047, 0x2049),
            new Tuple<ushort, ushort>(0x2051, 0x2051),
            new Tuple<ushort, ushort>(0x2065, 0x2065),
            new Tuple<ushort, ushort>(0x20DD, 0x20E0),
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType5Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x20E2, 0x20E4),
            new Tuple<ushort, ushort>(0x2100, 0x2101),
            new Tuple<ushort, ushort>(0x2103, 0x2109),
            new Tuple<ushort, ushort>(0x210F, 0x210F),
            new Tuple<ushort, ushort>(0x2113, 0x2114),
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType6Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x2116, 0x2117),
            new Tuple<ushort, ushort>(0x211E, 0x2123),
            new Tuple<ushort, ushort>(0x2125, 0x2125),
            new Tuple<ushort, ushort>(0x2127, 0x2127),
            new Tuple<ushort, ushort>(0x2129, 0x2129),
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType7Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x212E, 0x212E),
            new Tuple<ushort, ushort>(0x2135, 0x213F),
            new Tuple<ushort, ushort>(0x2145, 0x214A),
            new Tuple<ushort, ushort>(0x214C, 0x214D),
            new Tuple<ushort, ushort>(0x214F, 0x218F),
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType8Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x221E, 0x221E),
            new Tuple<ushort, ushort>(0x2234, 0x2235),
            new Tuple<ushort, ushort>(0x2300, 0x2307),
            new Tuple<ushort, ushort>(0x230C, 0x231F),
            new Tuple<ushort, ushort>(0x2324, 0x2328),
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType9Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x232B, 0x232B),
            new Tuple<ushort, ushort>(0x237D, 0x239A),
            new Tuple<ushort, ushort>(0x23BE, 0x23CD),
            new Tuple<ushort, ushort>(0x23CF, 0x23CF),
            new Tuple<ushort, ushort>(0x23D1, 0x23DB),
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType10Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x23E2, 0x2422),
            new Tuple<ushort, ushort>(0x2424, 0x24FF),
            new Tuple<ushort, ushort>(0x25A0, 0x2619),
            new Tuple<ushort, ushort>(0x2620, 0x2767),
            new Tuple<ushort, ushort>(0x2776, 0x2793),
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType11Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x2B12, 0x2B2F),
            new Tuple<ushort, ushort>(0x2B50, 0x2B59),
            new Tuple<ushort, ushort>(0x2BB8, 0x2BFF),
            new Tuple<ushort, ushort>(0x2E80, 0x3007),
            new Tuple<ushort, ushort>(0x3012, 0x3013)
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType12Ranges = new[]
        {
            new Tuple<ushort, ushort>(0x3020, 0x302F),
            new Tuple<ushort, ushort>(0x3031, 0x309F),
            new Tuple<ushort, ushort>(0x30A1, 0x30FB),
            new Tuple<ushort, ushort>(0x30FD, 0x3126),
            new Tuple<ushort, ushort>(0x3128, 0xA4CF)
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType13Ranges = new[]
        {
            new Tuple<ushort, ushort>(0xA960, 0xA97F),
            new Tuple<ushort, ushort>(0xAC00, 0xD7FF),
            new Tuple<ushort, ushort>(0xE000, 0xFAFF),
            new Tuple<ushort, ushort>(0xFE10, 0xFE1F),
            new Tuple<ushort, ushort>(0xFE30, 0xFE48)
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType14Ranges = new[]
        {
            new Tuple<ushort, ushort>(0xFE50, 0xFE57),
            new Tuple<ushort, ushort>(0xFE5F, 0xFE62),
            new Tuple<ushort, ushort>(0xFE67, 0xFE6F),
            new Tuple<ushort, ushort>(0xFF01, 0xFF07),
            new Tuple<ushort, ushort>(0xFF0A, 0xFF0C)
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType15Ranges = new[]
        {
            new Tuple<ushort, ushort>(0xFF0E, 0xFF19),
            new Tuple<ushort, ushort>(0xFF1F, 0xFF3A),
            new Tuple<ushort, ushort>(0xFF3C, 0xFF3C),
            new Tuple<ushort, ushort>(0xFF3E, 0xFF3E),
            new Tuple<ushort, ushort>(0xFF40, 0xFF5A)
        };

        private static readonly Tuple<ushort, ushort>[] CommonUprightType16Ranges = new[]
        {
            new Tuple<ushort, ushort>(0xFFE0, 0xFFE2),
            new Tuple<ushort, ushort>(0xFFE4, 0xFFE7),
            new Tuple<ushort, ushort>(0xFFF0, 0xFFF8),
            new Tuple<ushort, ushort>(0xFFFC, 0xFFFD)
        };

        /// <summary>
        /// Lower bounds of groups 1 to 16, in ascending order. A character below entry 0 belongs to
        /// group 0, which is never upright. Changing a group's first range means updating its entry
        /// here too.
        /// </summary>
        private static readonly ushort[] CommonSeekList =
        {
            0x00A7, 0x00D7, 0x18B0, 0x2042, 0x20E2, 0x2116,
            0x212E, 0x221E, 0x232B, 0x23E2, 0x2B12, 0x3020,
            0xA960, 0xFE50, 0xFF0E, 0xFFE0
        };

        /// <summary>
        /// Indexed by the group number that CommonUprightType returns, so the order must stay 0 to
        /// 16.
        /// </summary>
        private static readonly IsCommonUprightTypeFunc[] CommonUprightTypeFunctions = new[]
        {
            (IsCommonUprightTypeFunc)IsCommonUprightType0,
            (IsCommonUprightTypeFunc)IsCommonUprightType1,
            (IsCommonUprightTypeFunc)IsCommonUprightType2,
            (IsCommonUprightTypeFunc)IsCommonUprightType3,
            (IsCommonUprightTypeFunc)IsCommonUprightType4,
            (IsCommonUprightTypeFunc)IsCommonUprightType5,
            (IsCommonUprightTypeFunc)IsCommonUprightType6,
            (IsCommonUprightTypeFunc)IsCommonUprightType7,
            (IsCommonUprightTypeFunc)IsCommonUprightType8,
            (IsCommonUprightTypeFunc)IsCommonUprightType9,
            (IsCommonUprightTypeFunc)IsCommonUprightType10,
            (IsCommonUprightTypeFunc)IsCommonUprightType11,
            (IsCommonUprightTypeFunc)IsCommonUprightType12,
            (IsCommonUprightTypeFunc)IsCommonUprightType13,
            (IsCommonUprightTypeFunc)IsCommonUprightType14,
            (IsCommonUprightTypeFunc)IsCommonUprightType15,
            (IsCommonUprightTypeFunc)IsCommonUprightType16,
        };

        #endregion Fields

        /// <summary>
        /// Distance from the top of a line to the baseline for this font and size, measured on a
        /// single space.
        /// </summary>
        public static double AscentOf(Typeface typeface, double fontSize)
        {
            var formattedText = FormattedTextOf(typeface, fontSize);
            return formattedText.Baseline;
        }
        public static double HeightOf(Typeface typeface, double fontSize)
        {
            var formattedText = FormattedTextOf(typeface, fontSize);
            return formattedText.Height;
        }
        /// <summary>
        /// Measures the box needed for horizontal text. Width is the widest laid-out line and
        /// height is the summed height from LayoutData. When wrapping is off, 0 is passed as the
        /// width, which disables line breaking.
        /// </summary>
        public static Size HorizontalTextRect(string text, Typeface typeface, double availableWidth,
            double fontSize, TextLayout textOption, bool isUnderline)
        {
            var fontMetrics = new FontMetrics(typeface, fontSize);
            var layoutData = LayoutData(text, fontMetrics, textOption.LineSpacing,
                                        textOption.Wrap ? availableWidth : 0, false, fontSize);
            return new Size(layoutData.Item2.Max(), layoutData.Item3);
        }
        /// <summary>
        /// Decides whether a character keeps its upright form in vertical text. Fonts are
        /// recognised by a substring of FontFamily.Source, so a renamed or differently-sourced
        /// family falls through to the common tables only.
        /// </summary>
        public static bool IsUprightInVertical(char c, Typeface typeface)
        {
            if (typeface.FontFamily.Source.Contains("AR MobileGothicE1JP Medium(TT"))
            {
                return JapaneseTransDictionary.Contains(c) || IsCommonUpright(c);
            }
            if (typeface.FontFamily.Source.Contains("#AR UDShuyuanheiE1B5 Medium(TT"))
            {
                return CnTraditionalTransDictionary.Contains(c) || IsCommonUpright(c);
            }
            if (typeface.FontFamily.Source.Contains("AR JingxizcuheiE1GB Demibold(TT") ||
                typeface.FontFamily.Source.Contains("AR JingxizcuheiE1GB18030 Demibold(TT"))
            {
                return CnSimplifiedTransDictionary.Contains(c) || IsCommonUpright(c);
            }
            return IsCommonUpright(c);
        }
        /// <summary>
        /// Splits text at '\n' and then wraps each piece to availableWidth. Returns the line
        /// strings, the width of each line, and the total height. The two lists always have the
        /// same count and are never empty, because Split yields at least one piece. text must not
        /// be null. An availableWidth of 0 or less means no wrapping.
        /// </summary>
        public static Tuple<IList<string>, IList<double>, double> LayoutData(string text, FontMetrics fontMetrics,
            double lineSpacing, double availableWidth, bool isVertical, double fontSize)
        {
            // In vertical mode the advance along a line for an upright character is the font
            // height rather than its glyph width.
            var lineHeight = fontMetrics.Height();
            // Height starts at the leading rather than 0, so even a single line reports leading
            // plus one line-spacing step.
            var height = fontMetrics.Leading();
            var lsp = fontMetrics.LineSpacing();
            var lines = new List<string>();
            var widths = new List<double>();
            foreach (var s in ToLines(text))
            {
                var lineStart = 0;
                var lineWidth = 0.0;
                // lastWordBreak is the index just after the last '-', space or CJK character.
                // lastWordWidth is the line width up to that point. A value of 0 means there is no
                // break point on the current line.
                var lastWordBreak = 0;
                var lastWordWidth = 0.0;
                for (var i = 0; i < s.Length; i++)
                {
                    var w = 0.0;
                    var c = s.ElementAt(i);
                    var isCjk = IsCJKOrSymbol(c);
                    if (isVertical)
                    {
                        w = IsUprightInVertical(c, fontMetrics.Typeface()) ? lineHeight : fontMetrics.Width(c);
                    }
                    else
                    {
                        w = fontMetrics.Width(c);
                    }
                    lineWidth += w;
                    // Example: with availableWidth 100, glyphs 10 wide and "abcd efghij", the
                    // overflow occurs at 'j' (width 110). The line is cut after the space at width
                    // 50, and "efghij" carries over at width 60.
                    if (availableWidth > 0 && lineWidth > availableWidth)
                    {
                        // Breaks at the last word boundary only when the overflowing character
                        // could itself continue a word. Spaces and CJK characters instead break
                        // right before themselves.
                        if (lastWordBreak != 0 && c != ' ' && !isCjk)
                        {
                            lines.Add(s.Substring(lineStart, (lastWordBreak - lineStart)));
                            widths.Add(lastWordWidth);
                            height += lineSpacing + lsp;
                            // The carried-over text keeps its measured width minus the part moved
                            // to the finished line.
                            lineWidth -= lastWordWidth;
                            lineStart = lastWordBreak;
                        }
                        else
                        {
                            // A single character wider than the whole line gets a line of its own,
                            // so the loop always moves forward.
                            if (i == lineStart)
                            {
                                lines.Add(s.Substring(lineStart, 1));
                                widths.Add(w);
                                lineStart = i + 1;
                                lineWidth = 0;
                            }
                            else
                            {
                                lines.Add(s.Substring(lineStart, i - lineStart));
                                widths.Add(lineWidth - w);
                                lineStart = i;
                                lineWidth = w;
                            }
                            height += lineSpacing + lsp;
                        }
                        // Break points are reset after any forced break. A hyphen that overflows
                        // still allows a break right after it.
                        if (c == '-')
                        {
                            lastWordBreak = i + 1;
                            lastWordWidth = lineWidth;
                        }
                        else
                        {
                            lastWordBreak = 0;
                            lastWordWidth = 0.0;
                        }
                    }
                    else if (c == '-' || c == ' ' || isCjk)
                    {
                        lastWordBreak = i + 1;
                        lastWordWidth = lineWidth;
                    }
                }
                // The remainder of each '\n' piece always becomes a line, even when it is empty.
                widths.Add(lineWidth);
                height += lineSpacing + lsp;
                lines.Add(s.Substring(lineStart));
            }
            return new Tuple<IList<string>, IList<double>, double>(lines, widths, height);
        }
        public static double LeadingOf(Typeface typeface, double fontSize)
        {
            var formattedText = FormattedTextOf(typeface, fontSize);
            return formattedText.LineHeight;
        }
        /// <summary>
        /// Returns LineHeight plus Height of a one-space FormattedText.
        /// </summary>
        public static double LineSpacingOf(Typeface typeface, double fontSize)
        {
            var formattedText = FormattedTextOf(typeface, fontSize);
            return (formattedText.LineHeight + formattedText.Height);
        }
        public static Size RichDocumentRect(string text, Typeface typeface, double availableWidth,
            double fontSize, TextLayout textOption, bool isUnderline)
        {
            return HorizontalTextRect(text, typeface, availableWidth, fontSize, textOption, isUnderline);
        }
        /// <summary>
        /// Vertical text runs along Y. The summed line height becomes the width and the longest
        /// line becomes the height of the returned size.
        /// </summary>
        public static Size VerticalTextRect(string text, Typeface typeface, double availableWidth, 
            double fontSize, TextLayout textOption, bool isUnderline)
        {
            var fontMetrics = new FontMetrics(typeface, fontSize);
            var layoutData = LayoutData(text, fontMetrics, textOption.LineSpacing,
                                        textOption.Wrap ? availableWidth : 0, true, fontSize);
            return new Size((layoutData.Item3), layoutData.Item2.Max());
        }
        /// <summary>
        /// The advance width is in em units, so multiplying by fontSize gives device-independent
        /// pixels. Example: 0.5 em at 20 gives 10. This assumes the typeface resolves to a
        /// GlyphTypeface.
        /// </summary>
        public static double WidthOf(char ch, Typeface typeface, double fontSize)
        {
            typeface.TryGetGlyphTypeface(out var glyphTypeface);
            var glyphIndex = GlyphIndex(ch, glyphTypeface);
            return glyphTypeface.AdvanceWidths[glyphIndex] * fontSize;
        }
        private static bool CheckRangeValue(ushort c, Tuple<ushort, ushort>[] areas)
        {
            foreach (var r in areas)
            {
                if (r.Item1 <= c && c <= r.Item2)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Finds the group whose lower bound is the largest CommonSeekList entry not above c. It
        /// first splits at entry 7 to halve the scan. Example: 0x2116 is below 0x221E, so the scan
        /// starts at 0 and stops at entry 6 (0x212E), giving group 6. Characters at or above 0xFFE0
        /// run off the end and give group 16.
        /// </summary>
        private static int CommonUprightType(ushort c)
        {
            int i = c < CommonSeekList[7] ? 0 : 8;
            for (; i < 16; i++)
            {
                if (c < CommonSeekList[i]) break;
            }
            return i;
        }
        /// <summary>
        /// A single space is enough to get font-wide metrics such as baseline and line height. The
        /// brush only satisfies the constructor.
        /// </summary>
        private static FormattedText FormattedTextOf(Typeface typeface, double fontSize)
        {
            return new FormattedText(" ", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                     typeface, fontSize, Brushes.White);
        }
        /// <summary>
        /// Characters missing from the font are measured as the space glyph (code 32), so unknown
        /// characters still get a width.
        /// </summary>
        private static ushort GlyphIndex(char ch, GlyphTypeface glyphTypeface)
        {
            if (!glyphTypeface.CharacterToGlyphMap.ContainsKey(ch))
            {
                return glyphTypeface.CharacterToGlyphMap[32];
            }
            return glyphTypeface.CharacterToGlyphMap[ch];
        }
        private static GlyphTypeface GlyphTypefaceOf(Typeface typeface)
        {
            typeface.TryGetGlyphTypeface(out var glyphTypeface);
            return glyphTypeface;
        }
        /// <summary>
        /// The early return relies on CJKSRangeDictionary being sorted. Once c is at or below a
        /// range's upper bound without being inside it, no later range can contain it.
        /// </summary>
        private static bool IsCJKOrSymbol(char c)
        {
            foreach (var r in CJKSRangeDictionary)
            {
                if (r.Item1 <= c && c <= r.Item2) return true;
                if (c <= r.Item2) return false;
            }
            return false;
        }
        /// <summary>
        /// Only the ranges of the selected group are checked. A range placed in the wrong group is
        /// never consulted.
        /// </summary>
        private static bool IsCommonUpright(ushort c)
        {
            var i = CommonUprightType(c);
            return CommonUprightTypeFunctions[i](c);
        }
        private static bool IsCommonUprightType0(ushort c)
        {
            return false;
        }
        private static bool IsCommonUprightType1(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType1Ranges);
        }
        private static bool IsCommonUprightType10(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType10Ranges);
        }
        private static bool IsCommonUprightType11(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType11Ranges);
        }
        private static bool IsCommonUprightType12(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType12Ranges);
        }
        private static bool IsCommonUprightType13(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType13Ranges);
        }
        private static bool IsCommonUprightType14(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType14Ranges);
        }
        private static bool IsCommonUprightType15(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType15Ranges);
        }
        private static bool IsCommonUprightType16(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType16Ranges);
        }
        private static bool IsCommonUprightType2(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType2Ranges);
        }
        private static bool IsCommonUprightType3(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType3Ranges);
        }
        private static bool IsCommonUprightType4(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType4Ranges);
        }
        private static bool IsCommonUprightType5(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType5Ranges);
        }
        private static bool IsCommonUprightType6(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType6Ranges);
        }
        private static bool IsCommonUprightType7(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType7Ranges);
        }
        private static bool IsCommonUprightType8(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType8Ranges);
        }
        private static bool IsCommonUprightType9(ushort c)
        {
            return CheckRangeValue(c, CommonUprightType9Ranges);
        }
        private static IEnumerable<string> ToLines(string text)
        {
            return text.Split('\n');
        }
        private delegate bool IsCommonUprightTypeFunc(ushort c);
    }
}
