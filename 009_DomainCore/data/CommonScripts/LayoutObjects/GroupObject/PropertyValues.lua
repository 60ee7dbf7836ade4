-- A GroupObject's script property values, by the names PropertyDefinition lists: a GroupObject keeps the values of
-- its own definition.
return {}
