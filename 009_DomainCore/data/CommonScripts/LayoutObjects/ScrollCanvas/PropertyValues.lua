-- A ScrollCanvas's script property values, by the names PropertyDefinition lists: a ScrollCanvas keeps the values of
-- its own definition.
return {}
