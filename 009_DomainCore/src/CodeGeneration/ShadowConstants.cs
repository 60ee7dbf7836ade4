/*
 * Holds the property keys for a shadow setting, in short and dotted full forms, and a nine-value
 * location enum that covers a three-by-three grid.
 */
namespace Domain.Core.CodeGeneration;

internal static class ShadowSystemPropertyNames
{
    internal const string Shadow = "Shadow";
    internal const string EnabledFullName = "Shadow.Enabled";
    internal const string ShadowPreset = "Shadow.Shadow";
    internal const string HorizontalThickness = nameof(HorizontalThickness);
    internal const string VerticalThickness = nameof(VerticalThickness);
    internal const string HorizontalThicknessFullName = "Shadow.HorizontalThickness";
    internal const string VerticalThicknessFullName = "Shadow.VerticalThickness";
}

/// <summary>
/// The values run from 0 to 8 with the left column first, so CenterTop is 3 and RightBottom is 8.
/// </summary>
internal enum ShadowLocation
{
    LeftTop,
    LeftCenter,
    LeftBottom,
    CenterTop,
    CenterCenter,
    CenterBottom,
    RightTop,
    RightCenter,
    RightBottom
}
