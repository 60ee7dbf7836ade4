/*
 * Internal binding-generation names. CurrentValue equals AddressDisplayConstants.CurrentValue, and
 * LocalVariable and LocalVariables differ only by the final s, so exact spelling matters.
 */
namespace Domain.Core.CodeGeneration
{
    internal static class BindingGenerationConstants
    {
        internal const string Alarm = "Alarm";
        internal const string Variables = "Variables";
        internal const string OneWay = "OneWay";
        internal const string Message = "Message";
        internal const string AlarmMessage = "AlarmMessage";
        internal const string Container = "Container";
        internal const string Recipes = "Recipes";
        internal const string LocalVariable = "LocalVariable";
        internal const string LocalVariables = "LocalVariables";
        internal const string Logging = "Logging";
        internal const string OperationLog = "OperationLog";
        internal const string Equipments = "Equipments";
        internal const string TargetConfigurations = "TargetConfigurations";
        internal const string CurrentValue = "CurrentValue";
    }
}
