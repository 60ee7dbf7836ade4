/*
 * Brush kinds and brush property names; BrushType members take 0 to 5 in order.
 */
namespace Domain.Core.CodeGeneration
{
    internal enum BrushType
    {
        None,
        Solid,
        Pattern,
        RadialGradient,
        LinearGradient,
        Blink,
    }

    /// <summary>
    /// nameof gives each constant its own identifier text, so nameof(Angle) is "Angle". Renaming a
    /// member therefore changes its string value too.
    /// </summary>
    internal static class BrushConstants
    {
        internal const string Angle = nameof(Angle);
        internal const string BackColor = nameof(BackColor);
        internal const string Color = nameof(Color);
        internal const string Color1 = nameof(Color1);
        internal const string Color2 = nameof(Color2);
        internal const string ColorStops = nameof(ColorStops);
        internal const string ForeColor = nameof(ForeColor);
        internal const string HorizontalCenter = nameof(HorizontalCenter);
        internal const string Offset = nameof(Offset);
        internal const string Pattern = nameof(Pattern);
        internal const string Speed = nameof(Speed);
        internal const string Type = nameof(Type);
        internal const string VerticalCenter = nameof(VerticalCenter);
    }
}
