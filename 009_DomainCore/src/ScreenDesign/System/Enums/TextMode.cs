namespace Domain.Core.ScreenDesign.System.Enums
{
    /// <summary>
    /// Values of a text box's TextMode property.
    /// </summary>
    internal enum TextMode
    {
        SingleLine,
        MultiLine
    }
}
