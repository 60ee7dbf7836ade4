/*
 * Holds one internal name, equal to BindingGenerationConstants.CurrentValue.
 */
namespace Domain.Core.CodeGeneration
{
    internal static class AddressDisplayConstants
    {
        internal const string CurrentValue = "CurrentValue";
    }
}
