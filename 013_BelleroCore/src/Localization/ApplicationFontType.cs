namespace Bellero.Core.Localization
{
    /// <summary>
    /// The application fonts of the "FontNameList" font types: the generic one and one per
    /// application language; a font type property defaults to the font of the current language.
    /// </summary>
    public enum ApplicationFontType
    {
        BelleRoFont,
        BelleRoFontEn,
        BelleRoFontFr,
        BelleRoFontDe,
        BelleRoFontIt,
        BelleRoFontPt,
        BelleRoFontEs,
        BelleRoFontChSimp,
        BelleRoFontChTrad,
        BelleRoFontKor,
        BelleRoFontJp
    }
}
