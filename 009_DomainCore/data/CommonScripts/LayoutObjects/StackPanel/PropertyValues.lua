-- A StackPanel's script property values, by the names PropertyDefinition lists: a StackPanel keeps the values of its
-- own definition.
return {}
