/*
 * Translates legacy stored property values into the member names of current enums, keyed by the
 * enum's name. Each static table maps an old numeric code or old string to a new name.
 * GetMatchingEnumNameOrDefault picks a table by comparing enumName against fixed strings, converts
 * the value to int where the table needs it, and looks it up. Values that match no table, fail
 * conversion or have no entry come back unchanged, so callers get either a replacement name or the
 * object they passed in. The tables are private and only read after static initialization.
 */
using System.Collections.Generic;

namespace Domain.Core.Common.Compatibility
{
    internal static class LegacyToEnumValueConverter
    {
        /// <summary>
        /// Legacy Interval codes 0 to 3; a stored value such as 4 has no entry and is returned as
        /// is.
        /// </summary>
        private static readonly IDictionary<int, string> PeriodicUnits = new Dictionary<int, string>
        {
            {0, "OneHundredMSecs"},
            {1, "Seconds"},
            {2, "Minutes"},
            {3, "Hours"}

        };

        /// <summary>
        /// Keyed by long although the lookup passes an int; the int widens implicitly, so a stored
        /// 2 still finds "Medium".
        /// </summary>
        private static readonly IDictionary<long, string> BlinkSpeeds = new Dictionary<long, string>
        {
            {0, "High"},
            {1, "HighMedium"},
            {2, "Medium"},
            {3, "MediumLow"},
            {4, "Low"}

        };

        private static readonly IDictionary<long, string> SelfDownloadMode = new Dictionary<long, string>
        {
            {0, "Active"},
            {1, "PASV"}
        };

        private static readonly IDictionary<long, string> StringInputFormat = new Dictionary<long, string>
        {
            { 0, "Decimal" },
            { 1, "Hex" },
            { 2, "Float" }
        };

        private static readonly IDictionary<long, string> BeepModes = new Dictionary<long, string>
        {
            { 0, "On" },
            { 1, "Off" },
            { 2, "OneShot" }
        };
 
        private static readonly IDictionary<int, string> RuntimeOperation = new Dictionary<int, string>
        {
            {0, "Shutdown"},
            {1, "Reboot"}
        };

        private static readonly IDictionary<int, string> ComparisonOperator = new Dictionary<int, string>
        {
            {0, "EqualTo"},
            {1, "NotEqualTo"},
            {2, "LessThan"},
            {3, "LessThanOrEqualTo"},
            {4, "GreaterThan"},
            {5, "GreaterThanOrEqualTo"},
            {6, "None"},

        };

        private static readonly IDictionary<int, string> AlarmAcknowledgementTypeMapping = new Dictionary<int, string>
        {
            {0, "Acknowledge"},
            {1, "Delete"},
            {2, "SetHideFlag"},
            {3, "ResetHideFlag"},
            {4, "DeleteHiddenLog"},
            {5, "ResetCounter"},

        };

        /// <summary>
        /// Maps to operator symbols rather than identifier-style names, so a stored 1 comes back as
        /// the string "||".
        /// </summary>
        private static readonly IDictionary<int, string> LogicalOperator = new Dictionary<int, string>
        {
            {0, "&&"  },
            {1, "||"  }
        };

        private static readonly IDictionary<int, string> NegationOperator = new Dictionary<int, string>
        {
            {0, "!"},
            {1, "~"  }
        };

        private static readonly IDictionary<int, string> ShowAlarmMode = new Dictionary<int, string>
        {
            {0, "Manual"},
            {1, "NextAlarm"}
        };

        /// <summary>
        /// Keyed by the old string value, matched exactly and case-sensitively against
        /// value.ToString(); "NewTime" becomes "MovePlotToNewTime".
        /// </summary>
        private static readonly IDictionary<string, string> TrendGraphActions = new Dictionary<string, string>
        {
            {"NewDataPoint", "MoveToNewDataPoint"},
            {"PastDataPoint", "MoveToPastDataPoint"},
            {"NewTime", "MovePlotToNewTime"},
            {"PastTime", "MovePlotToPastTime"},
            {"ModeChange", "ModeChange"}
        };

        /// <summary>
        /// Only "USB" gets a different name; the other two entries map to themselves, so a match
        /// returns an equal string.
        /// </summary>
        private static readonly IDictionary<string, string> Storage = new Dictionary<string, string>
        {
            { "USB", "USBStorage" },
            {"SDCard", "SDCard" },
            { "LocalStorage", "LocalStorage" }
        };

        private static readonly IDictionary<int, string> DriverTalviza = new Dictionary<int, string>
        {
            {0, "Backup"},
            {1, "Restore"}
        };

        private static readonly IDictionary<int, string> PortTypes = new Dictionary<int, string>
        {
            {0, "Ethernet1"},
            {1, "Ethernet2"}
        };

        private static readonly IDictionary<int, string> SecurityOperationType = new Dictionary<int, string>
        {
            { 0, "Login" },
            { 1, "Logout" },
            { 2, "PopupSystemLoginDialog" },
            { 3, "Export" },
            { 4, "Import" },
            { 5, "PopupAddUserDialog" },
            { 6, "PopupDeleteUserDialog" }
        };

        private static readonly IDictionary<int, string> SelectedOperation = new Dictionary<int, string>
        {
            {0, "Log" },
            {1, "Active" }
        };

        private static readonly IDictionary<int, string> ExportOption = new Dictionary<int, string>
        {
            {0, "New" },
            {1, "Append" }
        };

        /// <summary>
        /// Legacy values carry an "ExternalDevice." prefix that the mapping drops, so
        /// "ExternalDevice.Eject" gives "Eject".
        /// </summary>
        private static readonly IDictionary<string, string> ExternalDeviceOperation = new Dictionary<string, string>
        {
            { "ExternalDevice.Eject", "Eject" },
            { "ExternalDevice.Upload", "Upload" },
            { "ExternalDevice.Download", "Download" }
        };


        /// <summary>
        /// Returns object rather than string because the fallback hands back the caller's original
        /// value, which may be a number. At most one branch can match a given enumName, and a
        /// failed conversion or a missing key in that branch ends at the final return of the
        /// unchanged value.
        /// </summary>
        public static object GetMatchingEnumNameOrDefault(string enumName, object value)
        {
            // A null value short-circuits to null before any ToString call or table lookup is
            // reached.
            if (value == null)
            {
                return null;
            }

            // Handle cases where due to name change conversion by name rule is not possible
            if (enumName == "Interval" && value.TryConvert<int>(out var @int))
            {
                // Reached only when enumName is "Interval" and the value converts to int: 2 gives
                // "Minutes", while 7 misses here and, since this branch of the else-if chain was
                // already taken, drops to the final return of 7.
                if (PeriodicUnits.TryGetValue(@int, out string mapping))
                {
                    return mapping;
                }
            }
            else if (enumName == "AlarmStatus" && value.ToString() == "Change any status")
            {
                // The legacy text must match exactly, including case and spacing; any other
                // AlarmStatus value passes through untouched.
                return "Any"; 
            }
            else if (enumName == "TrendGraphAction" && TrendGraphActions.TryGetValue(value.ToString(), out var trendGraphActionName))
            {
                return trendGraphActionName;
            }
            else if (enumName == "DrawMode" && value.ToString() == "ClearDraw")
            {
                // Only this one old name is mapped; every other DrawMode value is returned
                // unchanged.
                return "ClearAndDraw";
            }
            else if (enumName == "ShowAlarmMode" && value.TryConvert<int>(out var showAlarmMode) && ShowAlarmMode.TryGetValue(showAlarmMode, out var showAlarmModeName))
            {
                return showAlarmModeName;
            }
            else if (enumName == "Storage" && Storage.TryGetValue(value.ToString(), out var storage))
            {
                return storage;
            }
            else if (enumName == "ComparisonOperator" && value.TryConvert<int>(out var comparisonOperator) && ComparisonOperator.TryGetValue(comparisonOperator, out var comparisonOperatorName))
            {
                // For example ("ComparisonOperator", 3) gives "LessThanOrEqualTo", while
                // ("ComparisonOperator", 9) finds no key and returns 9.
                return comparisonOperatorName;
            }
            else if (enumName == "LogicalOperator" && value.TryConvert<int>(out var logicalOperator) && LogicalOperator.TryGetValue(logicalOperator, out var logicalOperatorName))
            {
                return logicalOperatorName;
            }
            else if (enumName == "NegationOperator" && value.TryConvert<int>(out var negationOperator) && NegationOperator.TryGetValue(negationOperator, out var negationOperatorName))
            {
                return negationOperatorName;
            }
            else if (enumName == "DriverTalviza" && value.TryConvert<int>(out var driverTalvizaType) && DriverTalviza.TryGetValue(driverTalvizaType, out var driverTalvizaName))
            {
                return driverTalvizaName;
            }
            else if (enumName == "PortType" && value.TryConvert<int>(out var portType) && PortTypes.TryGetValue(portType, out var portTypeName))
            {
                return portTypeName;
            }
            else if (enumName == "AcknowledgementType" && value.TryConvert<int>(out var alarmAcknowledgementType) && AlarmAcknowledgementTypeMapping.TryGetValue(alarmAcknowledgementType, out var alarmAcknowledgementTypeName))
            {
                // The enumName "AcknowledgementType" selects the AlarmAcknowledgementTypeMapping
                // table; several branches test an enumName that differs from the field name of
                // their table, as with InputFormat and BeepType below.
                return alarmAcknowledgementTypeName;
            }
            else if (enumName == "SecurityOperation" && value.TryConvert<int>(out var securityOperation) && SecurityOperationType.TryGetValue(securityOperation, out var securityOperationName))
            {
                return securityOperationName;
            }
            else if (enumName == "SelectedOperation" && value.TryConvert<int>(out var selectedOperation) && SelectedOperation.TryGetValue(selectedOperation, out var selectedOperationName))
            {
                return selectedOperationName;
            }
            else if (enumName == "BlinkSpeed" && value.TryConvert<int>(out var blinkSpeed) && BlinkSpeeds.TryGetValue(blinkSpeed, out var blinkSpeedName))
            {
                return blinkSpeedName;

            }
            else if(enumName == "SelfDownloadMode" && value.TryConvert<int>(out var selfDownloadMode) && SelfDownloadMode.TryGetValue(selfDownloadMode, out var selfDownloadModeName))
            {
                return selfDownloadModeName;
            }
            else if (enumName == "InputFormat" && value.TryConvert<int>(out var inputFormateType) && StringInputFormat.TryGetValue(inputFormateType, out var stringInputFormat))
            {
                // "InputFormat" reads StringInputFormat, so a stored 1 yields "Hex".
                return stringInputFormat;
            }
            else if (enumName == "BeepType" && value.TryConvert<int>(out var beepType) && BeepModes.TryGetValue(beepType, out var beepTypeName))
            {
                // "BeepType" reads BeepModes, so a stored 2 yields "OneShot".
                return beepTypeName;
            }
            else if(enumName == "ExportOption" && value.TryConvert<int>(out var exportOption) && ExportOption.TryGetValue(exportOption, out var exportOptionName))
            {
                return exportOptionName;
            }

            else if (enumName == "ExternalDeviceOperation" && ExternalDeviceOperation.TryGetValue(value.ToString(), out var externalDeviceOperation))
            {
                return externalDeviceOperation;
            }
            else if (enumName == "RuntimeOperation" && value.TryConvert<int>(out var runtimeOperation) && RuntimeOperation.TryGetValue(runtimeOperation, out var runtimeOperationName))
            {
                return runtimeOperationName;
            }
            // Fallback for unknown enum names and unmapped values, returning the original object
            // itself rather than its string form.
            return value;
        }

         
    }

  

}
