/*
 * Holds the property-name keys used by alarm code to read and write alarm and group properties,
 * including count, message and severity keys.
 */
using System.Diagnostics.CodeAnalysis;

namespace Domain.Core.AlarmManagement
{
    [ExcludeFromCodeCoverage]
    public static class AlarmServiceConstants
    {
        public static readonly string UniqueIdProperty = "UniqueId";
        public static readonly string GroupNameProperty = "GroupName";
        public static readonly string Order = "Order";
        public static readonly string Parameter = "Parameter";
        public static readonly string Enable = "Enable";
        public static readonly string CurrentActiveCount = "CurrentActiveCount";
        public static readonly string CurrentRtnCount = "CurrentRTNCount";
        public static readonly string CurrentAckCount = "CurrentACKCount";
        public static readonly string CurrentUnAckCount = "CurrentUNACKCount";
        public static readonly string CurrentLogCount = "CurrentLogCount";
        public static readonly string CumulativeActiveCount = "CumulativeActiveCount";
        public static readonly string VariableName = "VariableName";
        public static readonly string Type = "Type";
        public static readonly string Message = "Message";
        public static readonly string IsOnTrigger = "IsOnTrigger";
        public static readonly string Severity = "Severity";
        public static readonly string Deadband = "Deadband";
        public static readonly string Level = "Level";

        /// <summary>
        /// These are const, so their values are compiled into callers, unlike the readonly fields
        /// above. The four state-label names and the four level-label names match the label
        /// properties converted in AlarmDbContext.
        /// </summary>
        public const string ActiveLabel = nameof(ActiveLabel);
        public const string AckLabel = "ACKLabel";
        public const string RtnLabel = "RTNLabel";
        public const string UnAckLabel = "UNACKLabel";
        public const string HiHiLabel = nameof(HiHiLabel);
        public const string HiLabel = nameof(HiLabel);
        public const string LoLabel = nameof(LoLabel);
        public const string LoLoLabel = nameof(LoLoLabel);
    }
}
