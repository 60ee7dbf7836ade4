/*
 * Plain property description for text scripts. PropertyType starts empty rather than null, and the
 * brush subclass adds color-index and solid flags.
 */
using Domain.Core.BindingSystem;

namespace Domain.Core.TextScripting;

public class TextScriptPropertyInfo
{
    public string PropertyFullName { get; set; }

    public bool IsUndefined { get; set; }

    public string Bindable { get; set; }

    public string PropertyType { get; set; } = string.Empty;
}

public class BrushPropertyInfo : TextScriptPropertyInfo
{
    public bool IsColorIndex { get; set; }

    public bool IsSolidBrush { get; set; }
}
