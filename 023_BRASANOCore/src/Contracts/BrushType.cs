namespace BRASANO.Core.Contracts
{
    public enum BrushType
    {
        /// <summary>
        /// None is 0, so an unset value means no brush.
        /// </summary>
        None = 0,
        Solid = 1,
        Pattern = 2,
        RadialGradient = 3,
        LinearGradient = 4,
        Blink = 5,
        LinePattern = 6,
        // The editor's brush kinds: an image fill, edited with the pattern's properties, and a blinking pattern.
        Image = 7,
        BlinkingPattern = 8
    }
}
