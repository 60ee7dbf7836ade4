namespace JaldeMex.SymbolSharing.SDKHelpers
{
    /// <summary>
    /// The engine's module interface under the name the module SDK gives it: a module implementing it is an
    /// engine module.
    /// </summary>
    public interface IModuleExtension : global::JaldeMex.SymbolSharing.IModuleExtension
    {
    }

    /// <summary>
    /// Error codes of the engine under their SDK names.
    /// </summary>
    public static class ErrorCodes
    {
        public const global::JaldeMex.SymbolSharing.ErrorCodes ConnectionNotValid = global::JaldeMex.SymbolSharing.ErrorCodes.InvalideModuleConnection;
    }

    /// <summary>
    /// Read and update results of the engine under their SDK names.
    /// </summary>
    public static class SubscribeResult
    {
        public const global::JaldeMex.SymbolSharing.SubscribeResult NotSupported = global::JaldeMex.SymbolSharing.SubscribeResult.NotSupported;
    }
}
