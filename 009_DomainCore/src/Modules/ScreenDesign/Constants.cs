/*
 * Shared property names and numeric codes for screen design objects. It holds number-format and
 * input property names, text display settings, the font type child path, text mode values and font
 * type codes.
 */
namespace Domain.Core.Modules.ScreenDesign
{
    internal static class Constants
    {
        internal const string Format = "Format";
        internal const string CurrentValue = "CurrentValue";
        internal const string InputMin = "InputMin";
        /// <summary>
        /// FloatFixed, FloatAuto and FloatScientific match the names of NumberFormat members.
        /// </summary>
        internal const string FloatFixed = "FloatFixed";
        internal const string FloatAuto = "FloatAuto";
        internal const string IntegerDigits = "IntegerDigits";
        internal const string FloatDigits = "FloatDigits";
        internal const string IsInputModeEnabled = "IsInputModeEnabled";
        internal const string FloatScientific = "FloatScientific";

        internal const string DisplayTextAsAsterisk = "DisplayTextAsAsterisk";
        internal const string TextMode = "TextMode";
        internal const string FontTypeChildName = "Font.Type";

        /// <summary>
        /// DirectTextMode is 0 and LanguageTextMode is 1.
        /// </summary>
        internal const int DirectTextMode = 0;
        internal const int LanguageTextMode = 1;

        /// <summary>
        /// Font type codes are not consecutive, so use these constants rather than computing the
        /// values.
        /// </summary>
        internal const int JapaneseGothic = 352;
        internal const int ChineseSimplifiedGb2312Gothic = 288;
        internal const int ChineseSimplifiedGb18030Gothic = 304;
        internal const int ChineseTraditionalGothic = 320;
    }
}
