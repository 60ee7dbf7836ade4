/*
 * Collects as string constants the names of properties declared on Variable, VariableBase and
 * VariableType. Each constant is taken with nameof, so renaming one of those properties changes
 * its constant as well.
 */
namespace Domain.Core.VariableManagement
{
    /// <summary>
    /// Names of the variable and variable type properties that the validation functions read from a
    /// property collection.
    /// </summary>
    internal static class VariablePropertyName
    {
        /// <summary>
        /// nameof yields only the member name, such as "BaseAddress", and not the class name. The
        /// constants from all three classes therefore share one flat set of keys.
        /// </summary>
        public const string BaseAddress = nameof(Variable.BaseAddress);
        public const string DeviceAddress = nameof(Variable.DeviceAddress);
        public const string Dimension = nameof(VariableBase.Dimension);
        public const string ElementTypeName = nameof(VariableType.ElementTypeName);
        public const string EnableVariableLength = nameof(VariableBase.EnableVariableLength);
        public const string InitialValue = nameof(VariableBase.InitialValue);
        public const string IsArray = nameof(VariableBase.IsArray);
        public const string IsSymbolType = nameof(VariableType.IsSymbolType);
        public const string IsSymbolVariable = nameof(Variable.IsSymbolVariable);
        public const string IsUdtArray = nameof(Variable.IsUdtArray);
        public const string IsUdtStructure = nameof(Variable.IsUdtStructure);
        public const string NoOfElements = nameof(Variable.NoOfElements);
        public const string ParentId = nameof(VariableBase.ParentId);
        public const string RootParentId = nameof(Variable.RootParentId);
        public const string Size = nameof(VariableBase.Size);
        public const string Source = nameof(Variable.Source);
    }
}
