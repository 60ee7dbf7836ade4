-- Variables.lua: copied as it stands into the project's application folder by the code generation.
-- The variables themselves are in data/SharedBT/Variables.db, which the code generation writes.
return {}
