namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// The shadow property of a graphic object: its name and its struct type are both "Shadow";
    /// the names of its members are in ShadowSystemPropertyNames.
    /// </summary>
    internal static class ShadowPropertyConstants
    {
        internal const string Shadow = ShadowSystemPropertyNames.Shadow;
        internal const string ShadowPropertyType = ShadowSystemPropertyNames.Shadow;
    }
}
