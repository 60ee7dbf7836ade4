/*
 * Plain pairing of object and property information with an invalid flag.
 */
namespace Domain.Core.TextScripting;

public class TextScriptObjectDetails
{
    public TextScriptObjectInfo ObjectInfo { get; set; }

    public TextScriptPropertyInfo PropertyInfo { get; set; }

    public bool IsInvalid { get; set; }
}
