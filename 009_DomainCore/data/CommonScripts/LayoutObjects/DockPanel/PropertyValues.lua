-- A DockPanel's script property values, by the names PropertyDefinition lists: a DockPanel keeps the values of
-- its own definition.
return {}
