-- A ZoomCanvas's script property values, by the names PropertyDefinition lists: a ZoomCanvas keeps the values of
-- its own definition.
return {}
