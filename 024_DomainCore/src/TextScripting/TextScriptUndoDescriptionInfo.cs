/*
 * Plain holder of a type string and its string parameters.
 */
using System;

namespace Domain.Core.TextScripting;

public class TextScriptUndoDescriptionInfo
{
    public string[] Params { get; set; }

    public string Type { get; set; }
}
