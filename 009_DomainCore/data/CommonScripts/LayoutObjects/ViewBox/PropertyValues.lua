-- A ViewBox's script property values, by the names PropertyDefinition lists: a ViewBox keeps the values of
-- its own definition.
return {}
