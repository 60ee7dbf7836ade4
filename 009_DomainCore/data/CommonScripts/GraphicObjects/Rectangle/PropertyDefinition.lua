-- Property definitions of the Rectangle graphic object, as the screen default-value provider reads them with the
-- theme's PropertyValues.lua: each names a property and its type, a Struct's Default lists its members and any other
-- Default is the value. They are the properties of PropertyDefinitions/ScreenDesign/GraphicObjects/Rectangle.propDef:
-- the place on a canvas (Location.Left, Top) or in a grid cell (Location.Row, Column), and what View.lua draws.
local function Brush(color)
    return {
        { Name = "Type", Type = "Int32", Default = 1 },
        { Name = "Color", Type = "Struct", Default = {
            { Name = "Value", Type = "Int32", Default = color },
            { Name = "ColorIndexEnabled", Type = "Boolean", Default = false },
            { Name = "Transparency", Type = "Int32", Default = 0 },
        } },
    }
end

return {
    { Name = "Location", Type = "Struct", Default = {
        { Name = "Left", Type = "Int32", Default = 0 },
        { Name = "Top", Type = "Int32", Default = 0 },
        { Name = "Row", Type = "Int32", Default = 0 },
        { Name = "Column", Type = "Int32", Default = 0 },
    } },
    { Name = "Fill", Type = "Struct", Default = Brush(16777215) },
    { Name = "Border", Type = "Struct", Default = Brush(0) },
    { Name = "Thickness", Type = "Int32", Default = 1 },
    { Name = "CornerRadius", Type = "Struct", Default = {
        { Name = "TopLeft", Type = "Int32", Default = 0 },
        { Name = "TopRight", Type = "Int32", Default = 0 },
        { Name = "BottomRight", Type = "Int32", Default = 0 },
        { Name = "BottomLeft", Type = "Int32", Default = 0 },
        { Name = "Style", Type = "Int32", Default = 0 },
    } },
}
