-- A ScrollGrid's script property values, by the names PropertyDefinition lists: a ScrollGrid keeps the values of
-- its own definition.
return {}
