/*
 * Internal action-generation names; ClickTrigger and OperationType equal the public
 * ClickTriggerPropertyNames values.
 */
namespace Domain.Core.CodeGeneration
{
    internal static class ActionGeneratorConstants
    {
        internal const string ClickTrigger = "ClickTrigger";
        internal const string OperationType = "OperationType";
        internal const string MomentaryGesture = "MomentaryGesture";
        internal const string Momentary = "Momentary";
    }
}
