-- The script definitions of the properties every screen, content, master screen and graphic object shares, read by
-- the editor's default values (after the type's own PropertyDefinition and PropertyValues scripts): a function giving
-- a list of { Name = ..., Type = ..., Default = ... }. Their property definitions (Global.globaldef and each type's
-- .propDef) give them their values, so none is listed here.
function GlobalPropertyDefinition()
    return {}
end
