/*
 * Plain settable options for property-object deserialization, with no logic; all three flags start
 * false.
 */
namespace Domain.Core.Serialization;

public class PropertyObjectDeserializationOptions
{
    public string TypeName { get; set; }

    public string SubTypeName { get; set; }

    public bool ChangeType { get; set; }

    public bool UseSameOptionsForChildren { get; set; }

    public bool GenerateUniqueId { get; set; }
}
