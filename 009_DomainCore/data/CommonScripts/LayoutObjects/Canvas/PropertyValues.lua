-- A Canvas's script property values, by the names PropertyDefinition lists: a Canvas keeps the values of its own
-- definition.
return {}
