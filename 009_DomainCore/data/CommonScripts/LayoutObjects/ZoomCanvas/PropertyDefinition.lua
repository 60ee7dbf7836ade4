-- A ZoomCanvas's script property definitions: a function giving a list of { Name = ..., Type = ... }, whose values
-- PropertyValues gives by Name. A ZoomCanvas keeps the values of its property definition (.propDef), so none is
-- listed.
return function()
    return {}
end
