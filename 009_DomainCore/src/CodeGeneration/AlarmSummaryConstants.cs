/*
 * Numbers the alarm modes Log, Active and Historical as 0, 1 and 2 in declaration order. Names the
 * strings used for column lists per mode, row colouring, statuses, severities, filter criteria and
 * sorting.
 */
namespace Domain.Core.CodeGeneration
{
    internal enum AlarmMode
    {
        Log,
        Active,
        Historical,
    }

    internal static class AlarmSummaryConstants
    {
        /// <summary>
        /// Only the Available column names start with "$". The Active and Historical suffixes spell
        /// the same words as the AlarmMode members.
        /// </summary>
        internal const string AvailableColumns = "$AvailableColumns";
        internal const string AvailableColumnsActive = "$AvailableColumnsActive";
        internal const string AvailableColumnsHistorical = "$AvailableColumnsHistorical";
        internal const string RowBackgroundConverter = "RowBackgroundConverter";
        internal const string RowForegroundConverter = "RowForegroundConverter";
        internal const string Columns = "Columns";
        internal const string ColumnsActive = "ColumnsActive";
        internal const string ColumnsHistorical = "ColumnsHistorical";
        internal const string AlarmGroups = "AlarmGroups";
        internal const string ColumnFilter = "ColumnFilter";
        internal const string Key = "Key";
        internal const string Values = "Values";
        /// <summary>
        /// Id and RowColor are lowercase, unlike their neighbours. AlarmSeverity and GroupName
        /// contain spaces, and ReturnStatus and Return are both "Return".
        /// </summary>
        internal const string Id = "id";
        internal const string RowColor = "rowcolor";
        internal const string FillColor = "FillColor";
        internal const string TextColor = "TextColor";
        internal const string Status = "Status";
        internal const string AlarmSeverity = "Alarm Severity";
        internal const string ActiveStatus = "Active";
        internal const string AckStatus = "Ack";
        internal const string ReturnStatus = "Return";
        internal const string UnAckStatus = "UnAck";
        internal const string Severity1 = "Severity1";
        internal const string Severity2 = "Severity2";
        internal const string Severity3 = "Severity3";
        internal const string ColorModeSeverity = "Severity";
        /// <summary>
        /// Inside this class the simple name AlarmMode binds to this string, not the enum, so code
        /// here must qualify the enum's name.
        /// </summary>
        internal const string AlarmMode = "AlarmMode";
        internal const string ExceptRTN = "ExceptRTN";
        internal const string Type = "Type";
        internal const string Column = "Column";
        internal const string Condition = "Condition";
        internal const string Data = "Data";
        internal const string Criteria = "Criteria";
        internal const string AndCriteria = "AndCriteria";
        internal const string OrCriteria = "OrCriteria";
        internal const string Criterias = "Criterias";
        internal const string NEQ = "NEQ";
        internal const string EQ = "EQ";
        internal const string Return = "Return";
        internal const string GroupName = "Group Name";
        internal const string SystemErrorGroup = "SystemErrorGroup";
        internal const string Sort = "Sort";
        internal const string Order = "Order";
        /// <summary>
        /// This evaluates at compile time to "Sort.ColumnName".
        /// </summary>
        internal const string AlarmSortColumn = AlarmSummaryConstants.Sort + "." + "ColumnName";
    }
}
