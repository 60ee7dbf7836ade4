/*
 * Mutable pair of Type and Name strings, both settable freely.
 */
namespace Domain.Core.Scripting
{
#pragma warning disable CA2227
    public class ScriptBindingInfo
    {
        public string Type { get; set; }

        public string Name { get; set; }
    }
#pragma warning restore CA2227
}
