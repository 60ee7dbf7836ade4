namespace Bellero.Core.ScreenDesign
{
    /// <summary>
    /// The line patterns of a pattern brush's pens (its "Pattern" value as a stroke): the fore pen
    /// draws the dashes and the back pen fills their gaps.
    /// </summary>
    public enum PatternType
    {
        Solid,
        Horizontal,
        Vertical,
        Grid,
        Waffle
    }
}
