/*
 * Computes WPF font metrics scaled by a font size. Ascent, height, line spacing and underline
 * thickness multiply em-relative values from the GlyphTypeface or Typeface by the size, and
 * descent and overline position are derived from them. Character widths take one of two paths.
 * Families whose source contains one of the listed names get the plain advance width times the
 * size. All others pass through an integer conversion whose result is always a multiple of 1/64.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace BRASANO.Core.Internals
{
    internal class FontMetrics
    {
        /// <summary>
        /// Matched by substring against FontFamily.Source, so any family name that merely contains
        /// one of these also takes the plain-scaling path.
        /// </summary>
        private static readonly List<string> ttfFonts =
            new List<string>
            {
                "AR Hebe Sans Th",
                "AR Hebe Sans Hi",
                "AR Droid Sans Hebrew",
                "AR Hebe Sans Ar"
            };

        private double _fontSize;
        private GlyphTypeface glyphTypeface;
        private Typeface typeface;

        public FontMetrics(Typeface tf, double size)
        {
            _fontSize = size;
            typeface = tf;
            // Ascent, Height, Descent and Width all read glyphTypeface, so they need this lookup
            // to have succeeded.
            typeface.TryGetGlyphTypeface(out glyphTypeface);
        }

        public double Ascent()
        {
            return glyphTypeface.Baseline*_fontSize;
        }

        public double Descent()
        {
            return Height() - Ascent();
        }

        public double Height()
        {
            return glyphTypeface.Height*_fontSize;
        }

        public double Leading()
        {
            return 0;
        }

        public double LineSpacing()
        {
            return typeface.FontFamily.LineSpacing*_fontSize;
        }

        public double OverlinePos()
        {
            return (Ascent() + 1);
        }

        public Typeface Typeface()
        {
            return typeface;
        }

        public double UnderlinePos()
        {
            // Fixed value, independent of both font size and typeface.
            return 1.546875;
        }

        public double UnderlineThickness()
        {
            return typeface.UnderlineThickness*_fontSize;
        }

        public double Width(char c)
        {
            // Characters missing from the font are measured with the space glyph; see GlyphIndex.
            if (IsUseTrueTypeFont(typeface.FontFamily.Source))
            {
                return glyphTypeface.AdvanceWidths[GlyphIndex(c)]*_fontSize;
            }
            return TrueTypeWidthToMobileWidth(glyphTypeface.AdvanceWidths[GlyphIndex(c)], _fontSize);
        }

        private static int BITAND(int value, int digit)
        {
            return value & digit;
        }

        private static int BITLSHIFT(int value, int amount)
        {
            return value << amount;
        }

        private static int BITRSHIFT(int value, int amount)
        {
            return value >> amount;
        }

        private static int BITRSHIFT(double value, int amount)
        {
            return (int) value >> amount;
        }

        private static double FLOOR(double value)
        {
            return Math.Floor(value);
        }

        private static bool IsUseTrueTypeFont(string source)
        {
            return ttfFonts.Any(x=>source.Contains(x));
        }

        private static int ROUND(double value, int decimals)
        {
            return (int) Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Traced for advanceWidth 0.5 and fontSize 20: aw = 10 and aw64 = 640, and (640 &lt;&lt;
        /// 16) - 32 = 41943008. Divided by 81920 and floored this gives 511, times 81920 over 64
        /// gives 654080, and shifted right by 10 gives valuef = 638. Then 638 &gt;&gt; 6 = 9 plus a
        /// fraction of 0.96875 returns 9.96875 instead of the plain 10.
        /// </summary>
        private static double TrueTypeWidthToMobileWidth(double advanceWidth, double fontSize)
        {
            var aw = advanceWidth * fontSize;
            var fs = fontSize;
            var aw64 = BITLSHIFT(ROUND(aw, 0), 6);
            var fs4096 = fs*4096;
            var valuef = BITRSHIFT(FLOOR((BITLSHIFT(aw64, 16) - 32)/fs4096)*fs4096/64, 10);
            var bit32 = BITAND(valuef, 32)/32d;
            var half = 0.5;
            var bit16 = BITAND(valuef, 16)/16d;
            var quarter = half/2;
            var bit8 = BITAND(valuef, 8)/8d;
            var eighth = quarter/2;
            var bit4 = BITAND(valuef, 4)/4d;
            var sixteenth = eighth/2;
            var bit2 = BITAND(valuef, 2)/2d;
            var thirtySecond = sixteenth/2;
            var bit1 = BITAND(valuef, 1);
            var sixtyFourth = thirtySecond/2;
            // The six bit terms add up to (valuef & 63) / 64, so together with the shift below the
            // result equals valuef / 64.
            var fraction = bit1*sixtyFourth + bit2*thirtySecond + bit4*sixteenth + bit8*eighth + bit16*quarter + bit32*half;
            return BITRSHIFT(valuef, 6) + fraction;
        }

        private ushort GlyphIndex(char c)
        {
            // Key 32 is the space character. The dictionary lookup throws KeyNotFoundException if
            // the font maps neither c nor a space.
            if(!glyphTypeface.CharacterToGlyphMap.ContainsKey((int)c))
                return glyphTypeface.CharacterToGlyphMap[32];
            return glyphTypeface.CharacterToGlyphMap[c];
        }
    }
}
