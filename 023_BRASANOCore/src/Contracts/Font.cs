using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Bellero.ScriptServices;
using Domain.Core.Common;
using BRASANO.Core.Internals;

namespace BRASANO.Core.Contracts
{
    /// <summary>
    /// Represents a font and text rendering properties.
    /// </summary>
    /// <seealso cref="Domain.Core.Common.FreezableBase" />
    public sealed class Font : FreezableBase
    {
        /// <summary>
        /// The default font.
        /// </summary>
        public static readonly Font DefaultFont = new Font();

        /// <summary>
        /// Contains font supporting glyph information.
        /// </summary>
        private static readonly FontFileInfo[] FontList =
        {
            new FontFileInfo { FamilyName = "#AR Verdure Sans ISO-1(TT)", SupportTypeCode = new[] { 0x00000000, 0x00000010, 0x00000020, 0x00000030, 0x00000040, 0x00000050 } },
            new FontFileInfo { FamilyName = "#AR Verdure Sans ISO-2(TT)", SupportTypeCode = new[] { 0x00000060, 0x00000070, 0x00000080, 0x00000090, 0x000000C0, 0x000000D0, 0x000000E0 } },
            new FontFileInfo { FamilyName = "#AR Verdure Sans ISO-16(TT)", SupportTypeCode = new[] { 0x000000A0 } },
            new FontFileInfo { FamilyName = "#AR Verdure Sans ISO-5(TT)", SupportTypeCode = new[] { 0x000000B0, 0x000000F0 } },
            new FontFileInfo { FamilyName = "#AR Verdure Sans ISO-7(TT)", SupportTypeCode = new[] { 0x00000100 } },
            new FontFileInfo { FamilyName = "#AR Verdure Sans ISO-9(TT)", SupportTypeCode = new[] { 0x00000110 } },
            new FontFileInfo { FamilyName = "#AR JingxizcuheiE1GB Demibold(TT)", VerticalFamilyName = "#AR JingxizcuheiE1GB Demibold(TT-V)", SupportTypeCode = new[] { 0x00000120 } },
            new FontFileInfo { FamilyName = "#AR JingxizcuheiE1GB18030 Demibold(TT)", VerticalFamilyName = "#AR JingxizcuheiE1GB18030 Demibold(TT-V)", SupportTypeCode = new[] { 0x00000130 } },
            new FontFileInfo { FamilyName = "#AR UDShuyuanheiE1B5 Medium(TT)", VerticalFamilyName = "#AR UDShuyuanheiE1B5 Medium(TT-V)", SupportTypeCode = new[] { 0x00000140 } },
            new FontFileInfo { FamilyName = "#AR MobileGothicE1KR Medium(TT)", SupportTypeCode = new[] { 0x00000150 } },
            new FontFileInfo { FamilyName = "#AR MobileGothicE1JP Medium(TT)", VerticalFamilyName = "#AR MobileGothicE1JP Medium(TT-V)", SupportTypeCode = new[] { 0x00000160 } },
            new FontFileInfo { FamilyName = "#AR Hebe Sans Th", SupportTypeCode = new[] { 0x00000170 } },
            new FontFileInfo { FamilyName = "#AR Hebe Sans Hi", SupportTypeCode = new[] { 0x00000180 } },
            new FontFileInfo { FamilyName = "#AR Droid Sans Hebrew", SupportTypeCode = new[] { 0x00000190 } },
            new FontFileInfo { FamilyName = "#AR Hebe Sans Ar", SupportTypeCode = new[] { 0x000001A0 } }
        };

        /// <summary>
        /// bold
        /// </summary>
        private bool _bold;

        /// <summary>
        /// font family name
        /// </summary>
        private FontFamily _fontFamily;

        /// <summary>
        /// font size
        /// </summary>
        private int _size = 14;

        /// <summary>
        /// font type
        /// </summary>
        private int _type;

        /// <summary>
        /// italic
        /// </summary>
        private bool _italic;

        /// <summary>
        /// shadow scale
        /// </summary>
        private bool _shadow;

        /// <summary>
        /// shadow color
        /// </summary>
        private object _shadowColor;

        /// <summary>
        /// underline
        /// </summary>
        private bool _underline;

        /// <summary>
        /// vertical string
        /// </summary>
        private bool _vertical;
        
        /// <summary>
        /// Attribute value
        /// </summary>
        private object _attribute;

        /// <summary>
        /// Initializes a new instance of the <see cref="Font"/> class.
        /// </summary>
        public Font()
        {
            // Every default font starts on the first listed family and carries the script
            // attribute dictionary.
            InitFamily();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Font"/> class.
        /// </summary>
        /// <param name="fontFamily">The font family.</param>
        /// <exception cref="System.ArgumentNullException">fontFamily</exception>
        public Font(FontFamily fontFamily)
        {
            // A null family is rejected at once instead of failing later when text is measured.
            FontFamily = fontFamily ?? throw new ArgumentNullException("fontFamily");
            SetScriptCompatibleProperties();
        }

        /// <summary>
        /// Creates Font from one of the following inputs: <see cref="Font"/>, <see cref="IDictionary{String,Object}"/>
        /// </summary>
        /// <param name="props">The props.</param>
        /// <returns>Font.</returns>
        public static Font Create(object props)
        {
            var font = props as Font;
            // An existing Font is returned as is and not copied; any other input is read through a
            // property accessor.
            return font ?? new Font((object)PropertyAccessor.Create(props));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Font"/> class.
        /// </summary>
        /// <param name="props">The font properties.</param>
        private Font(object props) : this()
        {
            var accessor = PropertyAccessor.Create(props);
            // Size is taken as given, with no clamp to the FontSize limits.
            Size = accessor.GetValue<int>(FontPropertyKey.Size);

            var typeValue = accessor[FontPropertyKey.Type];
            // A resource value is replaced by its display value before it is converted.
            typeValue = (typeValue as ResourceValue)?.DisplayValue ?? typeValue;
            // A type that cannot be converted falls back to 0 and does not throw.
            Type = PrimitiveValueConverter.TryConvert<int>(typeValue, out var type) ? type : 0;

            var attributeValue = accessor[FontPropertyKey.Attribute];

            // Apply vertical
            Vertical = accessor.GetValue<bool>(FontPropertyKey.Vertical);

            // Select the family that supports the type code, keeping the default otherwise.
            var familyInfo = FontList.FirstOrDefault(i => i.IsSupportTypeCode(Type));
            if (familyInfo != null)
                SetFamily(familyInfo.GetFontFamilyName(Vertical));

            // A missing attribute entry is still wrapped, and its flags read as false.
            var attributes = PropertyAccessor.Create(attributeValue);
            Bold = attributes.GetValue<bool>(AttributePropertyKey.Bold);
            Italic = attributes.GetValue<bool>(AttributePropertyKey.Italic);
            Underline = attributes.GetValue<bool>(AttributePropertyKey.Underline);

            // Apply shadow
            var shadow = PropertyAccessor.Create(attributes[AttributePropertyKey.Shadow]);
            // Shadow settings sit one level deeper, under the attribute's Shadow entry.
            Shadow = shadow.GetValue<bool>(AttributePropertyKey.ShadowEnabled);
            var shadowColorValue = shadow[AttributePropertyKey.ShadowColor];
            // With no shadow color given, the shared default shadow brush is used.
            ShadowColor = shadowColorValue ?? BRASANOBrush.DefaultShadowBrush;
        }

        /// <summary>
        /// Initializes the family property.
        /// </summary>
        private void InitFamily()
        {
            // This throws if the fonts directory is missing, so constructing a Font depends on it.
            SetFamily("#AR Verdure Sans ISO-1(TT)");
            SetScriptCompatibleProperties();
        }

        /// <summary>
        /// Sets the script compatible properties.
        /// </summary>
        private void SetScriptCompatibleProperties()
        {
            // Scripts expect Attribute to hold a Shadow entry whose Enabled flag is false. This
            // replaces any earlier Attribute value.
            Attribute = new Dictionary<string, object>
            {
                {
                    AttributePropertyKey.Shadow,
                    new Dictionary<string, bool>
                    {
                        {AttributePropertyKey.ShadowEnabled, false}
                    }
                }
            };
        }

        /// <summary>
        /// Gets or sets a value indicating whether this font is bold.
        /// </summary>
        /// <value><c>true</c> if bold; otherwise, <c>false</c>.</value>
        public bool Bold
        {
            get { return _bold; }
            // Every setter calls CheckFrozen first, so a frozen font cannot be changed.
            set { CheckFrozen(); _bold = value; }
        }

        /// <summary>
        /// Gets or sets the font family.
        /// </summary>
        /// <value>The font family.</value>
        public FontFamily FontFamily
        {
            get { return _fontFamily; }
            set { CheckFrozen(); _fontFamily = value; }
        }

        /// <summary>
        /// Gets or sets the type of the font.
        /// <para>
        /// The most significant byte is reserved for custom usage.
        /// The least significant 3 bytes uses the code defined in the offical reference.
        /// </para>
        /// </summary>
        /// <value>The type.</value>
        public int Type
        {
            get { return _type; }
            set { CheckFrozen(); _type = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this font is italic.
        /// </summary>
        /// <value><c>true</c> if italic; otherwise, <c>false</c>.</value>
        public bool Italic
        {
            get { return _italic; }
            set { CheckFrozen(); _italic = value; }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this font has a shadow.
        /// </summary>
        /// <value><c>true</c> if shadow; otherwise, <c>false</c>.</value>
        public bool Shadow
        {
            get { return _shadow; }
            set { CheckFrozen(); _shadow = value; }
        }

        /// <summary>
        /// Gets or sets the color of the shadow.
        /// </summary>
        /// <value>The color of the shadow.</value>
        public object ShadowColor
        {
            get { return _shadowColor; }
            set { CheckFrozen(); _shadowColor = value; }
        }

        /// <summary>
        /// Gets or sets the size value of this font.
        /// </summary>
        /// <value>The size.</value>
        public int Size
        {
            get { return _size; }
            set { CheckFrozen(); _size = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this font is underlined.
        /// </summary>
        /// <value><c>true</c> if underlined; otherwise, <c>false</c>.</value>
        public bool Underline
        {
            get { return _underline; }
            set { CheckFrozen(); _underline = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this font is vertical.
        /// </summary>
        /// <value><c>true</c> if vertical; otherwise, <c>false</c>.</value>
        public bool Vertical
        {
            get { return _vertical; }
            set { CheckFrozen(); _vertical = value; }
        }

        /// <summary>
        /// Gets or sets the attribute. Reserved for script compatibility.
        /// </summary>
        /// <value>The attribute.</value>
        public object Attribute
        {
            get { return _attribute; }
            set { CheckFrozen(); _attribute = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Object"/> with the specified property name.
        /// </summary>
        /// <value>The <see cref="System.Object"/>.</value>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>System.Object.</returns>
        /// <exception cref="System.NotSupportedException">Property not supported.</exception>
        public object this[string propertyName]
        {
            get
            {
                // The getter accepts "FontFamily" and "ShadowColor" by member name; any other
                // unknown key throws.
                switch (propertyName)
                {
                    case FontPropertyKey.Attribute:
                        return Attribute;
                    case FontPropertyKey.Size:
                        return Size;
                    case FontPropertyKey.Type:
                        return Type;
                    case FontPropertyKey.Vertical:
                        return Vertical;
                    case nameof(FontFamily):
                        return FontFamily;
                    case AttributePropertyKey.Bold:
                        return Bold;
                    case AttributePropertyKey.Italic:
                        return Italic;
                    case AttributePropertyKey.Underline:
                        return Underline;
                    case AttributePropertyKey.Shadow:
                        // Shadow returns the on/off flag, not the attribute dictionary.
                        return Shadow;
                    case nameof(ShadowColor):
                        return ShadowColor;
                    default:
                        throw new NotSupportedException("Property not supported.");
                }
            }
            set
            {
                // Checked once here, before the switch; the property setters check again.
                CheckFrozen();

                // Unknown keys are ignored on set, although the getter throws for them. Attribute
                // cannot be set through here.
                switch (propertyName)
                {
                    case AttributePropertyKey.Bold:
                        Bold = (bool)value;
                        break;
                    case nameof(FontFamily):
                        FontFamily = (FontFamily)value;
                        break;
                    case FontPropertyKey.Type:
                        // Uses the invariant culture so parsing does not depend on the machine's
                        // locale.
                        if (value is ResourceValue resourceValue)
                            Type = Convert.ToInt32(resourceValue.DisplayValue, CultureInfo.InvariantCulture);
                        else Type = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                        break;
                    case AttributePropertyKey.Italic:
                        Italic = (bool)value;
                        break;
                    case AttributePropertyKey.Underline:
                        Underline = (bool)value;
                        break;
                    case FontPropertyKey.Vertical:
                        Vertical = (bool)value;
                        break;
                    case FontPropertyKey.Size:
                        Size = (int)value;
                        break;
                    case AttributePropertyKey.Shadow:
                        Shadow = (bool)value;
                        break;
                    case nameof(ShadowColor):
                        // The cast fails with an exception unless the value is an IBrush.
                        ShadowColor = (IBrush)value;
                        break;
                }
            }
        }

        /// <summary>
        /// Gets the size of the text given by the width and height param.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="txtOption">The TXT option.</param>
        /// <param name="availableWidth">Width of the available.</param>
        /// <returns>Size.</returns>
        public System.Drawing.Size GetTextSize(string text, int width, int height, TextLayout txtOption, int availableWidth = 0)
        {
            // The typeface takes only italic and bold into account; underline is passed on
            // separately.
            var typeface = new Typeface(
                FontFamily,
                Italic ? FontStyles.Italic : FontStyles.Normal,
                Bold ? FontWeights.Bold : FontWeights.Normal,
                FontStretches.Normal);

            Size textSize;
            // Rich text takes precedence over direction; vertical layout applies only to plain
            // text.
            if (txtOption.RichText)
            {
                textSize = TextHelper.RichDocumentRect(text, typeface, availableWidth, Size, txtOption, Underline);
            }
            else if (txtOption.Direction == TextDirection.Vertical)
            {
                textSize = TextHelper.VerticalTextRect(text, typeface, availableWidth, Size, txtOption, Underline);
            }
            else
            {
                textSize = TextHelper.HorizontalTextRect(text, typeface, availableWidth, Size, txtOption, Underline);
            }

            // Fractions are cut off, not rounded; for example 12.9 becomes 12.
            return new System.Drawing.Size((int)textSize.Width, (int)textSize.Height);
        }

        /// <summary>
        /// Gets the size of the text with equal interval given by the width and height param.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="format">The format.</param>
        /// <param name="txtOption">The TXT option.</param>
        /// <param name="availableWidth">Width of the available.</param>
        /// <returns>Size.</returns>
        public System.Drawing.Size GetTextSizeEqualinterval(string text, int width, int height, int format, TextLayout txtOption, int availableWidth = 0)
        {
            // The format argument has no effect, so this gives the same result as GetTextSize.
            return GetTextSize(text, width, height, txtOption, availableWidth);
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int GetType()
        {
            // This hides object.GetType, so scripts receive the font type code instead of the
            // runtime type.
            return Type;
        }

        /// <summary>
        /// Sets the attribute. Reserved for future use.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public void SetAttribute(object attribute)
        {
        }

        /// <summary>
        /// Sets a value indicating whether this font is bold.
        /// </summary>
        /// <param name="isBold">if set to <c>true</c> [is bold].</param>
        public void SetBold(bool isBold)
        {
            Bold = isBold;
        }

        /// <summary>
        /// Sets the font family.
        /// </summary>
        /// <param name="family">The family.</param>
        /// <exception cref="System.IO.DirectoryNotFoundException">Unable to load fonts. Directory does not exist.</exception>
        public void SetFamily(string family)
        {
            // The directory check comes before the empty check, so even an empty name throws when
            // the folder is missing.
            if (!Directory.Exists(FilePaths.FontsPath))
                throw new DirectoryNotFoundException("Unable to load fonts. Directory does not exist.");

            // An empty or null name keeps the current family.
            if (!string.IsNullOrEmpty(family))
                FontFamily = new FontFamily(Path.Combine(FilePaths.FontsPath, family));
        }

        /// <summary>
        /// Sets a value indicating whether this font is italic.
        /// </summary>
        /// <param name="isItalic">if set to <c>true</c> [is italic].</param>
        public void SetItalic(bool isItalic)
        {
            Italic = isItalic;
        }

        /// <summary>
        /// Sets the size of the font.
        /// </summary>
        /// <param name="size">The size.</param>
        public void SetSize(int size)
        {
            Size = size;
        }

        /// <summary>
        /// Sets the type of the font.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="isVertical">if set to <c>true</c> [is vertical].</param>
        public void SetType(int type, bool isVertical = false)
        {
            // Set default
            string familyName = FontList.ElementAt(0x00000000).FamilyName;

            // Try find support code
            var info = FontList.FirstOrDefault(i => i.IsSupportTypeCode(type));
            // An unknown code resets Type to 0 and selects the first family in the list.
            if (info != null)
            {
                // Set new font family name & type
                familyName = info.GetFontFamilyName(isVertical);
                Type = type;
            }
            else
            {
                Type = 0x00000000;
            }

            // Set fields
            Vertical = isVertical;
            // The family is set after Vertical, and for an unknown code it is the default family.
            SetFamily(familyName);
        }

        /// <summary>
        /// Sets a value indicating whether this font is underlined.
        /// </summary>
        /// <param name="isUnderline">if set to <c>true</c> [is underline].</param>
        public void SetUnderline(bool isUnderline)
        {
            Underline = isUnderline;
        }

        /// <summary>
        /// Will freeze nested objects.
        /// </summary>
        protected override void FreezeOverride()
        {
        }

        /// <summary>
        /// Describes public font file properties.
        /// </summary>
        private class FontFileInfo
        {
            public string FamilyName { get; set; }
            public int[] SupportTypeCode { get; set; }
            public string VerticalFamilyName { get; set; }

            /// <summary>
            /// Gets the font family name.
            /// </summary>
            /// <param name="vertical">if set to <c>true</c> [vertical].</param>
            /// <returns>System.String.</returns>
            public string GetFontFamilyName(bool vertical)
            {
                // Only some families have a vertical variant; the others return the horizontal
                // name even when vertical is requested.
                if (vertical && !string.IsNullOrEmpty(VerticalFamilyName))
                    return VerticalFamilyName;

                return FamilyName;
            }

            /// <summary>
            /// Determines whether the instance supports the supplied <see cref="System.Int32"/> value code.
            /// </summary>
            /// <param name="code">The code.</param>
            /// <returns><c>true</c> if supports, <c>false</c> otherwise.</returns>
            public bool IsSupportTypeCode(int code)
            {
                // This is an exact match on the whole code, so a code with extra bits set does not
                // match.
                return SupportTypeCode.Any(c => c == code);
            }
        }
    }
}
