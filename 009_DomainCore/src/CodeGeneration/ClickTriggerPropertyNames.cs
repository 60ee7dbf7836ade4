/*
 * Public click-trigger property names. ClickTrigger and OperationType repeat values held in
 * ActionGeneratorConstants, and Operation, Source and Destination are spelled like keys in
 * TOAProperty.
 */
namespace Domain.Core.CodeGeneration
{
    public static class ClickTriggerPropertyNames
    {
        public const string ClickTrigger = "ClickTrigger";
        public const string Content = "Content";
        public const string Destination = "Destination";
        public const string Enable = "Enable";
        public const string Interlock = "Interlock";
        public const string MomentaryBitDelay = "MomentaryBitDelay";
        public const string MomentaryDelayCheckBox = "MomentaryDelayCheckBox";
        public const string Operation = "Operation";
        public const string OperationType = "OperationType";
        public const string Screen = "Screen";
        public const string Source = "Source";
    }
}
