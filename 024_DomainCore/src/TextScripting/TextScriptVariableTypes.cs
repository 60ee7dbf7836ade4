/*
 * Holds a list of variable type names, initialized empty rather than null.
 */
using System.Collections;
using System.Collections.Generic;

namespace Domain.Core.TextScripting;

public class TextScriptVariableTypes
{
    public IList<string> VariableTypes { get; set; } = new List<string>();
}
