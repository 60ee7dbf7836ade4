-- A Grid's script property values, by the names PropertyDefinition lists: a Grid keeps the values of its own
-- definition.
return {}
