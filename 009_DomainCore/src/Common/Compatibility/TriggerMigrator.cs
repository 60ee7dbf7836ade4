/*
 * Converts a legacy trigger, given as a name-to-value dictionary, into properties of a
 * ScriptBlock. MigrateTriggerProperties chooses a branch from the last dot-separated segment of
 * the block's SubType. Each branch calls a helper that copies or reshapes values, mostly through
 * SetPropertyValueIfExist with an old and a new name. Connection renames are not applied here;
 * they are collected as (old, new) name pairs in an out list for the caller. The injected section
 * migrator is used only for alarm-occurrence bindings.
 */
using Domain.Core.BindingSystem;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Domain.Core.Common.Compatibility
{
    internal class TriggerMigrator
    {
        /// <summary>
        /// Read only by SetAlarmOccurrenceProperties, to build an alarm binding when the selected
        /// source is not "All".
        /// </summary>
        private readonly ISectionMigrator _sectionMigrator;
        /// <summary>
        /// Length of the abbreviated day name written to Day, e.g. "Monday" becomes "Mon".
        /// </summary>
        private const int ShortDayLength = 3;

        public TriggerMigrator(ISectionMigrator sectionMigrator)
        {
            _sectionMigrator = sectionMigrator;
        }

        /// <summary>
        /// Throws before changing anything when block or its SubType is null. The map is always
        /// assigned and stays empty for subtypes that add no connection renames. Subtypes not
        /// listed in the switch get only the comment fields.
        /// </summary>
        public void MigrateTriggerProperties(ScriptBlock block, IDictionary<string, object> triggerDictionary, out IList<(string, string)> connectionPropertyMap)
        {
            if (block == null)
            {
                throw new ArgumentNullException(nameof(block));
            }

            if (block.SubType == null)
            {
                throw new InvalidOperationException("SubType can not be null for Block");
            }

            // Only the last segment counts, so a SubType such as "A.B.Touch" selects the "Touch"
            // case.
            var subType = block.SubType.Split('.').Last();
            connectionPropertyMap = new List<(string, string)>();

            if (triggerDictionary.TryGetValue("Text", out var text))
            {
                block.Comment = text?.ToString();
            }

            if (triggerDictionary.TryGetValue("IsCommentOpen", out var isCommentOpen))
            {
                // The value is cast directly, so a stored value that is not a bool throws
                // InvalidCastException.
                block.ShowComment = (bool)isCommentOpen;
            }

            block.SetPropertyValueIfExist("Text", "Comment", triggerDictionary);
            block.SetPropertyValueIfExist("IsCommentOpen", "ShowComment", triggerDictionary);

            switch (subType)
            {
                case "PhysicalKey":
                    SetTouchProperties("GestureType", block, triggerDictionary, connectionPropertyMap);
                    break;
                case "Touch":
                    SetTouchProperties("TouchType", block, triggerDictionary, connectionPropertyMap);
                    break;
                case "MouseRightClick":
                    SetTouchProperties("ClickType", block, triggerDictionary, connectionPropertyMap);
                    break;
                case "MouseOver":
                    SetTouchProperties("MouseOverType", block, triggerDictionary, connectionPropertyMap);
                    break;
                case "ScheduleMonthly":
                case "Periodic":
                case "ScheduleYearly":
                case "ScheduleWeekly":
                case "ScheduleHourly":
                case "ScheduleDaily":
                    SetPeriodicTrigger(block, triggerDictionary);
                    break;
                case "ValueChange":
                case "Condition":
                    SetConditionProperties(block, triggerDictionary, connectionPropertyMap);
                    break;
                case "ScreenContentStatus":
                    block.SetPropertyValueIfExist("Condition", "Status", triggerDictionary);
                    break;
                case "AlarmOccurrence":
                    SetAlarmOccurrenceProperties(block, triggerDictionary);
                    break;
                case "AlarmStatusChange":
                    SetAlarmStatusChangeProperties(block, triggerDictionary, connectionPropertyMap);
                    break;
                case "InputVariableValue":
                    // Input-variable triggers copy no values; only their Target connection is
                    // renamed to Variable.
                    connectionPropertyMap.Add(("Target", "Variable"));
                    break;
                case "UserInput":
                    block.SetPropertyValueIfExist("EventType", "InputType", triggerDictionary);
                    break;
                case "Keypad":
                    block.SetPropertyValueIfExist("EventType", "KeypadVisibility", triggerDictionary);
                    break;
                case "RuntimeApplication":
                    block.SetPropertyValueIfExist("Condition", "RuntimeAction", triggerDictionary);
                    break;
                case "Inactivity":
                    block.SetPropertyValueIfExist("Time", "Duration", triggerDictionary);
                    break;
                case "LowSpace":
                    block.SetPropertyValueIfExist("Storage", "StorageType", triggerDictionary);
                    block.SetPropertyValueIfExist("Space", "FreeSpace", triggerDictionary);
                    break;
            }
        }

        /// <summary>
        /// Shared by the four input-style triggers. targetTypePropertyName is the block property
        /// that receives EventType, and it differs per subtype: GestureType, TouchType, ClickType
        /// or MouseOverType.
        /// </summary>
        private static void SetTouchProperties(string targetTypePropertyName, ScriptBlock block, IDictionary<string, object> triggerDictionary, IList<(string, string)> connectionPropertyMap)
        {
            block.SetPropertyValueIfExist("EventType", targetTypePropertyName, triggerDictionary);
            // EnableDelay is set only when the bool result reports that a DelayTime value was
            // copied; otherwise it is left as it was.
            if (block.SetPropertyValueIfExist("DelayTime", "Delay", triggerDictionary))
            {
                block.SetValue("EnableDelay", true);
            }
            block.SetPropertyValueIfExist("HoldTime", "HoldDelay", triggerDictionary);
            block.SetPropertyValueIfExist("PhysicalKey", "PhysicalKeyType", triggerDictionary);
            connectionPropertyMap.Add(("Target", "Source"));
        }

        /// <summary>
        /// Serves every schedule variant from hourly to yearly. The week and month helpers return
        /// without writing when their keys are absent or null.
        /// </summary>
        private static void SetPeriodicTrigger(ScriptBlock block, IDictionary<string, object> triggerDictionary)
        {
            block.SetPropertyValueIfExist("Period", "Interval", triggerDictionary);
            block.SetEnumPropertyValueIfExist("Unit", "Unit", triggerDictionary, "Interval");
            block.SetPropertyValueIfExist("Hour", "Hour", triggerDictionary);
            block.SetPropertyValueIfExist("Minutes", "Minute", triggerDictionary);
            MigrateWeekProperty(block, triggerDictionary);
            MigrateMonthsAndDatesProperty(block, triggerDictionary);
        }

        private static void MigrateWeekProperty(ScriptBlock block, IDictionary<string, object> triggerDictionary)
        {
            if (!triggerDictionary.TryGetValue("Weeks", out var weeksStr) || weeksStr is null)
            {
                return;
            }

            // "Monday, Tuesday" is split and trimmed, then shortened to "Mon" and "Tue". Entries
            // of three characters or fewer yield null and are filtered out, including blanks left
            // by a trailing comma and names already as short as "Mon".
            var days = weeksStr.ToString()
                    .Split(',')
                    .Select(m => DayToShortDay(m.Trim()))
                    .Where(m => m is not null)
                    .ToArray();

            // In the example Day becomes "Mon,Tue". If every entry was dropped, Day is set to an
            // empty string rather than left unchanged.
            block.SetValue("Day", days.Any() ? string.Join(",", days) : string.Empty);
        }

        private static string? DayToShortDay(string day)
        {
            return day.Length <= ShortDayLength ? null : day.Substring(0, ShortDayLength);
        }

        private static void MigrateMonthsAndDatesProperty(ScriptBlock block, IDictionary<string, object> triggerDictionary)
        {
            if (triggerDictionary.TryGetValue("Months", out var monthsStr) && monthsStr is not null)
            {
                var monthsStrArray = monthsStr.ToString().Split(',').Where(x => !string.IsNullOrWhiteSpace(x));
                // Blank entries are dropped first. Full English month names are then parsed with
                // the invariant culture, so "January, March" becomes "1,3". Abbreviated or
                // localized names make ParseExact throw a FormatException.
                var months = monthsStrArray.Select(x => DateTime.ParseExact(x.Trim(), "MMMM", CultureInfo.InvariantCulture).Month);
                block.SetValue("Month", string.Join(",", months));
            }

            if (triggerDictionary.TryGetValue("Dates", out var datesStr) && datesStr is not null)
            {
                // "End of Month" must be replaced first, because removing "th" would turn it into
                // "End of Mon" and it would no longer match. The ordinal suffixes are stripped
                // after that, so "1st, 22nd, End of Month" becomes "1, 22, -1". The spaces after
                // commas are kept.
                block.SetValue("Date", datesStr.ToString().Replace("End of Month", "-1").Replace("th", string.Empty).Replace("st", string.Empty).Replace("nd", string.Empty).Replace("rd", string.Empty));
            }
        }

        private static void SetConditionProperties(ScriptBlock block, IDictionary<string, object> triggerDictionary, IList<(string, string)> connectionPropertyMap)
        {
            block.SetPropertyValueIfExist("IsHoldDelay", "EnableDelay", triggerDictionary);
            // The delay value's target depends on the presence of a dead-band key: with
            // DeadBandValue it goes to HoldDelay, and without it to Delay.
            block.SetPropertyValueIfExist("HoldDelayValue", triggerDictionary.ContainsKey("DeadBandValue") ? "HoldDelay" : "Delay", triggerDictionary);
            block.SetPropertyValueIfExist("IsDeadBand", "EnableDeadBand", triggerDictionary);
            block.SetPropertyValueIfExist("DeadBandValue", "DeadBand", triggerDictionary);
            block.SetPropertyValueIfExist("LeftOperator", "LeftOperator", triggerDictionary);
            block.SetPropertyValueIfExist("RightOperator", "RightOperator", triggerDictionary);
            // Three connections are renamed: the monitored target and both comparison operands.
            connectionPropertyMap.Add(("Target", "Source"));
            connectionPropertyMap.Add(("LeftValue", "LeftObject"));
            connectionPropertyMap.Add(("RightValue", "RightObject"));
        }

        private void SetAlarmOccurrenceProperties(ScriptBlock block, IDictionary<string, object> triggerDictionary)
        {
            // An "All" selection, in any casing, is copied as a plain value into AlarmSourceType.
            // Any other selection, or a missing key, becomes an alarm binding built by the section
            // migrator.
            if (triggerDictionary.TryGetValue("SelectedObjectName", out var selectedObjectName) && string.Equals(selectedObjectName?.ToString(), "All", StringComparison.OrdinalIgnoreCase))
            {
                block.SetPropertyValueIfExist("SelectedObjectName", "AlarmSourceType", triggerDictionary);
            }
            else
            {
                _sectionMigrator.SetObjectBinding(block, "AlarmSourceType", BindingType.Alarm, triggerDictionary);
            }

            if (triggerDictionary.TryGetValue("Condition", out var condition))
            {
                // The legacy text "When Occur" is stored as "WhenOccur". Any other condition is
                // passed to Operator through SetPropertyValueIfExist.
                if (condition.ToString().Equals("When Occur", StringComparison.OrdinalIgnoreCase))
                {
                    block.SetValue("Operator", "WhenOccur");
                }
                else
                {
                    block.SetPropertyValueIfExist("Condition", "Operator", triggerDictionary);
                }
            }

            block.SetPropertyValueIfExist("Severity", "Severity", triggerDictionary);
        }

        private static void SetAlarmStatusChangeProperties(ScriptBlock block, IDictionary<string, object> triggerDictionary, IList<(string, string)> connectionPropertyMap)
        {
            block.SetEnumPropertyValueIfExist("Condition", "Status", triggerDictionary, "AlarmStatus");
            block.SetPropertyValueIfExist("AlarmCategory", "AlarmType", triggerDictionary);
            // As with input-variable triggers, the Target connection is renamed to Variable.
            connectionPropertyMap.Add(("Target", "Variable"));
        }
    }
}
