namespace Bellero.Core.ScreenDesign
{
    /// <summary>
    /// The fill patterns of a pattern brush (its "Pattern" value as a fill), each drawn as a tile
    /// of fore-color geometry over the back color.
    /// </summary>
    public enum HatchStyle
    {
        Solid,
        Horizontal,
        Vertical,
        UpwardDiagonal,
        DiagonalCross,
        DottedGrid,
        DottedDiamond,
        Percent20,
        Percent50,
        Percent80
    }
}
