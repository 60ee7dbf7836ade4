namespace Domain.Core.Common
{
    /// <summary>
    /// Names of the type properties that variable and block property collections carry, e.g.
    /// properties.TryGetPropertyValue&lt;bool&gt;(TypeConstants.IsArray, out var isArray).
    /// </summary>
    internal static class TypeConstants
    {
        public const string DataType = nameof(DataType);
        public const string IsArray = nameof(IsArray);
        public const string IsPrimitiveType = nameof(IsPrimitiveType);
        public const string IsUdtArray = nameof(IsUdtArray);
        public const string ParentId = nameof(ParentId);
    }
}
