-- A MasterScreen's script property values, by the names PropertyDefinition lists: a MasterScreen keeps the values of
-- its own definition.
return {}
