/*
 * Lists the property-type strings that count as brushes and tells whether a given type is one of
 * them. IsBrush checks membership in PropertyTypes, which holds the eight Brush-prefixed names.
 * The public Color, ColorIndexEnabled and BrushType constants are exposed to callers but are not
 * in that set.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.PropertySystem;

public static class BrushTypes
{
    private const string BrushPropertyType = "Brush";
    private const string BrushAllPropertyType = "Brush_All";
    private const string BrushNoneSolidPatternPropertyType = "Brush_NoneSolidPattern";
    private const string BrushSolidPatternPropertyType = "Brush_SolidPattern";
    private const string BrushSolidBlinkPropertyType = "Brush_SolidBlink";
    private const string BrushNoneSolidPropertyType = "Brush_NoneSolid";
    private const string BrushSolidPropertyType = "Brush_Solid";
    private const string BrushNoneSolidBlinkPropertyType = "Brush_NoneSolidBlink";
    public const string ColorPropertyType = "Color";
    public const string ColorIndexEnabled = "ColorIndexEnabled";
    public const string BrushTypePropertyType = "BrushType";

    public static readonly ICollection<string> PropertyTypes = new HashSet<string>
        {
            BrushPropertyType,
            BrushAllPropertyType,
            BrushNoneSolidBlinkPropertyType,
            BrushNoneSolidPatternPropertyType,
            BrushNoneSolidPropertyType,
            BrushSolidBlinkPropertyType,
            BrushSolidPatternPropertyType,
            BrushSolidPropertyType
        };

    public static bool IsBrush(string propertyType)
    {
        // The set uses the default string comparer, so matching is exact and case-sensitive:
        // "Brush_Solid" returns true, while "brush_solid" returns false.
        return propertyType != null && PropertyTypes.Contains(propertyType);
    }
}
