namespace Bellero.ThemesShared.Controls
{
    /// <summary>
    /// The base a number box shows its value in.
    /// </summary>
    public enum NumericFormatType
    {
        Dec,
        Hex,
        Oct
    }
}
