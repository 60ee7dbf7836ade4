-- A Rectangle's script property definitions: a function giving a list of { Name = ..., Type = ... }, whose values the
-- theme's PropertyValues gives by Name. A Rectangle keeps the values of its property definition (.propDef), so none is
-- listed.
return function()
    return {}
end
