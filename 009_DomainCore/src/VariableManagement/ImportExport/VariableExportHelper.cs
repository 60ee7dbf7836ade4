/*
 * Turns one variable and its alarms into a flat array of strings, one cell for each header in
 * VariableExportColumns, for a tabular export. The caller supplies the alarms already wrapped with
 * their group name and id, plus the target name, the logging group names string and the scan rate
 * list used to look up a bound scan rate's interval. GenerateVariableExportRow sorts the alarms
 * into four limit slots and one threshold slot, then fills each slot's block of columns, leaving a
 * block blank when its slot is empty. The private helpers derive the message mode, threshold state
 * and condition, the binding object/field split and the byte count, and nothing is kept between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Domain.Core.AlarmManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common;
using Domain.Core.ImportExport;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;

namespace Domain.Core.VariableManagement.ImportExport
{
    /// <summary>
    /// Helper class to map Import/Export related methods
    /// </summary>
    internal static class VariableExportHelper
    {
        /// <summary>
        /// Header row for the export: the cell at each index of a row from
        /// GenerateVariableExportRow belongs under the name at the same index. Both arrays hold 78
        /// entries, so a new column must be inserted at the same position in each, or every later
        /// cell shifts under the wrong header.
        /// </summary>
        public static string[] VariableExportColumns { get; } = new[]
        {
            "RowType", "Name", "Type", "ElementType", "Dimensions", "InitialValue", "RetentiveEnabled", "FolderName", "BindType", "BindObject", "BindField", "BindIsArray",
            "BindValue", "BindDirection", "BindConverter", "HasInputRange", "MinValue", "MaxValue", "Target", "Source", "ScanRate","ScanRateInterval", "AddressEnabled", "Address",
            "HasBinding", "VariableLength", "NumberOfBytes", "StringEncode", "HasAlarm", "AlarmType", "HiHiThresholdState",
            "HiHiThreshold", "HiHiThresholdValue", "HiHiThresholdDeadBand", "HiHiThresholdAlarmGroup", "HiHiThresholdMessageMode", "HiHiThresholdMessage", "HiHiThresholdSeverity", "HiHiThresholdParameter",
            "HiThresholdState", "HiThreshold", "HiThresholdValue", "HiThresholdDeadBand", "HiThresholdAlarmGroup", "HiThresholdMessageMode", "HiThresholdMessage", "HiThresholdSeverity", "HiThresholdParameter",
            "LoThresholdState", "LoThreshold", "LoThresholdValue", "LoThresholdDeadBand", "LoThresholdAlarmGroup", "LoThresholdMessageMode", "LoThresholdMessage", "LoThresholdSeverity", "LoThresholdParameter", 
            "LoloThresholdState", "LoloThreshold", "LoloThresholdValue", "LoloThresholdDeadBand", "LoloThresholdAlarmGroup", "LoloThresholdMessageMode", "LoloThresholdMessage", "LoloThresholdSeverity", "LoloThresholdParameter",
            "ThresholdState", "ThresholdType", "ThresholdCondition", "ThresholdAlarmGroup", "ThresholdMessageMode", "ThresholdMessage", "ThresholdSeverity", "ThresholdParameter",
            "DataSharing", "LoggingGroup", "Comments", "AlarmGroupId"
        };

        /// <summary>
        /// Throws ArgumentNullException when alarmObjects is null; an empty list is accepted and
        /// yields HasAlarm FALSE, blank alarm blocks and a null AlarmGroupId cell. scanRates is
        /// searched only when the variable's ScanRate is a binding. Some cells end up null rather
        /// than empty, because null-conditional reads on a missing alarm or binding pass null
        /// through.
        /// </summary>
        public static string[] GenerateVariableExportRow(Variable variable, IList<AlarmRowInformation> alarmObjects,
            string targetName, string loggingGroupNames, IList<ScanRate> scanRates)
        {
            if (alarmObjects == null)
            {
                throw new ArgumentNullException(nameof(alarmObjects));
            }

            #region Collecting Alarm Objects

            // One slot for each limit type plus one for the threshold record; when the list holds
            // several alarms for the same slot, each later one overwrites the earlier, so only the
            // last reaches the row.
            AlarmRowInformation hiHiAlarm = null;
            AlarmRowInformation hiAlarm = null;
            AlarmRowInformation loAlarm = null;
            AlarmRowInformation loLoAlarm = null;
            AlarmRowInformation thresholdAlarm = null;

            foreach (var alarmRow in alarmObjects)
            {
                // Threshold records take the threshold slot whatever their AlarmType and skip the
                // switch. Other alarms whose type matches none of the four cases fill no block but
                // still count toward the HasAlarm cell.
                if (alarmRow.Alarm.AlarmRecordType == AlarmRecordType.Threshold)
                {
                    thresholdAlarm = alarmRow;
                    continue;
                }

                switch (alarmRow.Alarm.AlarmType)
                {
                    case AlarmType.HiHiThreshold:
                        hiHiAlarm = alarmRow;
                        break;
                    case AlarmType.HiThreshold:
                        hiAlarm = alarmRow;
                        break;
                    case AlarmType.LoThreshold:
                        loAlarm = alarmRow;
                        break;
                    case AlarmType.LoLoThreshold:
                        loLoAlarm = alarmRow;
                        break;
                }
            }
            #endregion

            // Computed once and shared by the BindObject and BindField cells; it is null when
            // Value is not a BindingValue, and then both cells get GetExportableString of null.
            var bindObjectAndField = GetBindingObjectAndField(variable.Value as BindingValue);
            // Cells follow VariableExportColumns in order. A child variable (ParentId set) gets
            // RowType ChildVariable and a blank Type. Min and Max are written only when InputRange
            // is on. For a bound Source, only the first binding source is written, with its
            // equipment name trimmed. ScanRateInterval matches the binding text against scan rate
            // names: a scan rate bound to "Fast" exports the invariant-formatted Interval of the
            // entry named "Fast", or null if no entry matches. AlarmType reads Limit when any
            // Limit record exists. The threshold block's group cell reads the alarm object's own
            // AlarmGroupName, not the wrapper's. AlarmGroupId comes from the first alarm in the
            // list.
            var row = new[]
            {
                variable.ParentId.HasValue ? "ChildVariable" : ObjectType.Variable.ToString(),
                variable.Name.GetExportableString(),
                variable.ParentId.HasValue ? string.Empty : VariableHelper.GetDataTypeName(variable.DataType, variable.Dimension).GetExportableString(),
                string.Empty,
                variable.Dimension,
                (variable.InitialValue?.ToString()).GetExportableString(),
                variable.Retentive ? bool.TrueString : bool.FalseString,
                variable.FolderName.GetExportableString(),
                (variable.Value as BindingValue)?.BindingType.ToString(),
                (bindObjectAndField?.Item1).GetExportableString(),
                (bindObjectAndField?.Item2).GetExportableString(),
                String.Empty, // BindIsArray will always be blank as even a single variable binding is by default added inside an array element
                string.Empty,
                (variable.Value as BindingValue)?.BindingMode.ToString(),
                ((variable.Value as BindingValue)?.ConverterName).GetExportableString(),
                variable.InputRange ? bool.TrueString : bool.FalseString,
                variable.InputRange ? (variable.Properties.GetValue("Min")?.ToString()).GetExportableString() : string.Empty,
                variable.InputRange ? (variable.Properties.GetValue("Max")?.ToString()).GetExportableString() : string.Empty,
                targetName.GetExportableString(),
                variable.Source is BindingValue ? 
                    ((BindingValue)variable.Source).BindingSources.First().ObjectFullName.TrimEquipmentNameFromBinding().GetExportableString() : 
                    variable.Source.ToString().GetExportableString(),
                (variable.ScanRate as BindingValue) != null ? ((BindingValue) variable.ScanRate).BindingText.GetExportableString() : string.Empty,
                (variable.ScanRate is BindingValue scanRate2 ? scanRates.FirstOrDefault(x => x.Name == scanRate2.BindingText)?.Interval.ToString(CultureInfo.InvariantCulture) : string.Empty),
                variable.BaseAddress ? bool.TrueString : bool.FalseString,
                variable.DeviceAddress.GetExportableString(),
                bool.FalseString, // HasBinding will be a calculated column on every import/export, thus initialized to false
                variable.EnableVariableLength ? bool.TrueString : bool.FalseString,
                variable.GetNoOfBytes(),
                string.Empty,

                alarmObjects.Any() ? "TRUE" : "FALSE",
                alarmObjects.Any(x => x.Alarm.AlarmRecordType == AlarmRecordType.Limit) ? "Limit" : string.Empty,

                hiHiAlarm != null ? "Enabled" : string.Empty,
                hiHiAlarm?.Alarm.AlarmType.ToString(),
                hiHiAlarm?.Alarm.Value.ToString(CultureInfo.InvariantCulture),
                hiHiAlarm?.Alarm.Deadband.ToString(CultureInfo.InvariantCulture),
                (hiHiAlarm?.AlarmGroupName).GetExportableString(),
                GetThresholdModeForAlarm(hiHiAlarm),
                hiHiAlarm?.Alarm.GetValue(nameof(AlarmObject.Message)) is BindingValue hiHiMessage ? hiHiMessage.BindingText.GetExportableString() : (hiHiAlarm?.Alarm.Message).GetExportableString(),
                hiHiAlarm?.Alarm.Severity.ToString(CultureInfo.InvariantCulture),
                hiHiAlarm?.Alarm.Parameter.ToString(CultureInfo.InvariantCulture),

                hiAlarm != null ? "Enabled" : string.Empty,
                hiAlarm?.Alarm.AlarmType.ToString(),
                hiAlarm?.Alarm.Value.ToString(CultureInfo.InvariantCulture),
                hiAlarm?.Alarm.Deadband.ToString(CultureInfo.InvariantCulture),
                (hiAlarm?.AlarmGroupName).GetExportableString(),
                GetThresholdModeForAlarm(hiAlarm),
                hiAlarm?.Alarm.GetValue(nameof(AlarmObject.Message)) is BindingValue hiMessage ? hiMessage.BindingText.GetExportableString() : (hiAlarm?.Alarm.Message).GetExportableString(),
                hiAlarm?.Alarm.Severity.ToString(CultureInfo.InvariantCulture),
                hiAlarm?.Alarm.Parameter.ToString(CultureInfo.InvariantCulture),

                loAlarm != null ? "Enabled" : string.Empty,
                loAlarm?.Alarm.AlarmType.ToString(),
                loAlarm?.Alarm.Value.ToString(CultureInfo.InvariantCulture),
                loAlarm?.Alarm.Deadband.ToString(CultureInfo.InvariantCulture),
                (loAlarm?.AlarmGroupName).GetExportableString(),
                GetThresholdModeForAlarm(loAlarm),
                loAlarm?.Alarm.GetValue(nameof(AlarmObject.Message)) is BindingValue loMessage ? loMessage.BindingText.GetExportableString() : (loAlarm?.Alarm.Message).GetExportableString(),
                loAlarm?.Alarm.Severity.ToString(CultureInfo.InvariantCulture),
                loAlarm?.Alarm.Parameter.ToString(CultureInfo.InvariantCulture),

                loLoAlarm != null ? "Enabled" : string.Empty,
                loLoAlarm?.Alarm.AlarmType.ToString(),
                loLoAlarm?.Alarm.Value.ToString(CultureInfo.InvariantCulture),
                loLoAlarm?.Alarm.Deadband.ToString(CultureInfo.InvariantCulture),
                (loLoAlarm?.AlarmGroupName).GetExportableString(),
                GetThresholdModeForAlarm(loLoAlarm),
                loLoAlarm?.Alarm.GetValue(nameof(AlarmObject.Message)) is BindingValue loLoMessage ? loLoMessage.BindingText.GetExportableString() : (loLoAlarm?.Alarm.Message).GetExportableString(),
                loLoAlarm?.Alarm.Severity.ToString(CultureInfo.InvariantCulture),
                loLoAlarm?.Alarm.Parameter.ToString(CultureInfo.InvariantCulture),

                GetThresholdState(thresholdAlarm),
                thresholdAlarm?.Alarm.AlarmType.ToString(),
                GetThresholdCondition(thresholdAlarm),
                (thresholdAlarm?.Alarm.AlarmGroupName).GetExportableString(),
                GetThresholdModeForAlarm(thresholdAlarm),
                thresholdAlarm?.Alarm.GetValue(nameof(AlarmObject.Message)) is BindingValue thresholdMessage ? thresholdMessage.BindingText.GetExportableString() : (thresholdAlarm?.Alarm.Message).GetExportableString(),
                thresholdAlarm?.Alarm?.Severity.ToString(CultureInfo.InvariantCulture),
                thresholdAlarm?.Alarm?.Parameter.ToString(CultureInfo.InvariantCulture),

                variable.DataSharing.ToString(),
                loggingGroupNames.GetExportableString(),
                variable.Comments.GetExportableString(),
                alarmObjects.FirstOrDefault()?.AlarmGroupId.ToString(CultureInfo.InvariantCulture)

            };

            return row;
        }

        /// <summary>
        /// Used by all five alarm blocks: a bound Message is exported as its binding text and
        /// marked Language Text, a plain one as the literal message and marked Direct, and a
        /// missing alarm gives an empty cell.
        /// </summary>
        private static string GetThresholdModeForAlarm(AlarmRowInformation alarmRow) =>
            alarmRow == null ? string.Empty :
            alarmRow.Alarm.GetValue(nameof(AlarmObject.Message)) is BindingValue ? "Language Text" : "Direct";

        /// <summary>
        /// Enabled when the threshold alarm triggers on, Disable otherwise, and Disable is the
        /// exact text written to the cell.
        /// </summary>
        private static string GetThresholdState(AlarmRowInformation alarmRow) =>
            alarmRow == null ? string.Empty : alarmRow.Alarm.IsOnTrigger ? "Enabled" : "Disable";

        /// <summary>
        /// Reads the same IsOnTrigger flag as GetThresholdState, so the two cells always pair up:
        /// Enabled with WhenHigh, Disable with WhenLow.
        /// </summary>
        private static string GetThresholdCondition(AlarmRowInformation alarmRow) =>
            alarmRow == null ? string.Empty : alarmRow.Alarm.IsOnTrigger ? "WhenHigh" : "WhenLow";

        #region Export Helpers for Bind, NoOfBytes columns

        /// <summary>
        /// Splits a binding's text into the object path and the property name of its primary
        /// source.
        /// </summary>
        private static Tuple<string, string> GetBindingObjectAndField(BindingValue bindingValue)
        {
            // The caller's null-conditional access turns this null into null for both the object
            // and the field.
            if(bindingValue == null)
            {
                return null;
            }

            var bindingProperty = BindingValidationHelper.TryGetPrimarySource(bindingValue).PropertyFullName;
            // Keeps the text before the last case-insensitive occurrence of the property name and
            // drops one more character for the separator. Example: BindingText "Tank1.Level" with
            // property "Level" finds index 6 and keeps the first 5 characters, "Tank1". If the
            // property name is absent, LastIndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            string bindObject = bindingValue.BindingText.Substring(0, bindingValue.BindingText.LastIndexOf(bindingProperty, StringComparison.OrdinalIgnoreCase)-1);
            return new Tuple<string, string>(bindObject, bindingProperty);
        }

        /// <summary>
        /// Returns NoOfBytes for the variable based on its type and size.
        /// </summary>
        private static string GetNoOfBytes(this Variable variable)
        {
            // && binds tighter than ||, so a STRING variable returns its Size without the null
            // check, while a WSTRING needs a non-null Size; every other type gets an empty
            // NumberOfBytes cell.
            if (variable.DataType == VariableTypes.STRING.ToString()
                || variable.DataType == VariableTypes.WSTRING.ToString() && variable.Size != null)
                return variable.Size.ToString();
            else
                return string.Empty;
        }
        #endregion
    }
}
