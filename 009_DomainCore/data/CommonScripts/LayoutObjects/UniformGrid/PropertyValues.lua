-- A UniformGrid's script property values, by the names PropertyDefinition lists: a UniformGrid keeps the values of its
-- own definition.
return {}
