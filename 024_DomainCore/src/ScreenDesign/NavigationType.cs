namespace Domain.Core.ScreenDesign
{
    /// <summary>
    /// Kinds of navigation folder layout.
    /// </summary>
    public enum NavigationType
    {
        Left,
        Icon,
        Slide,
        Blank
    }
}
