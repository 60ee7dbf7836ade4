-- A ViewBox's script property definitions: a function giving a list of { Name = ..., Type = ... }, whose values
-- PropertyValues gives by Name. A ViewBox keeps the values of its property definition (.propDef), so none is
-- listed.
return function()
    return {}
end
