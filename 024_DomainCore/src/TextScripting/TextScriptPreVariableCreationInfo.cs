/*
 * Plain holder of a single type name string.
 */
namespace Domain.Core.TextScripting;

public class TextScriptPreVariableCreationInfo
{
    public string Type { get; set; }
}
