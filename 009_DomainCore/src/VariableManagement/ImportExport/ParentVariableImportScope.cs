/*
 * Collects the changes for one parent variable being imported: the scan rates, alarm groups,
 * alarms, logging groups and logging records to add or update. It also resolves child variable
 * names read from a file to that variable's existing children. The constructor records whether the
 * name in the file differs from the variable's current name, so that child names can be rebased
 * onto the current name. Child lookups build a name-keyed dictionary of the variable's descendants
 * on first use and reuse it on later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;

#nullable disable

namespace Domain.Core.VariableManagement.ImportExport
{
    internal class ParentVariableImportScope
    {
        internal Dictionary<string, ScanRate> ScanRatesToAdd { get; set; } = new Dictionary<string, ScanRate>();
        internal Dictionary<string, ValueTuple<ScanRate, int>> ScanRatesToUpdate { get; set; } = new Dictionary<string, ValueTuple<ScanRate, int>>();
        internal Dictionary<string, AlarmGroup> AlarmGroupsToAdd { get; set; } = new Dictionary<string, AlarmGroup>();
        internal List<AlarmObject> AlarmsToAdd { get; set; } = new List<AlarmObject>();
        internal List<AlarmObject> AlarmsToUpdate { get; set; } = new List<AlarmObject>();
        internal Dictionary<string, LoggingGroup> LoggingGroupsToAdd { get; set; } = new Dictionary<string, LoggingGroup>();
        internal List<LoggingRecord> LoggingRecordsToAdd { get; set; } = new List<LoggingRecord>();
        internal List<LoggingRecord> LoggingRecordsToUpdate { get; set; } = new List<LoggingRecord>();

        /// <summary>
        /// A name containing '.' or '[' is treated as a child path; a name with neither is never
        /// looked up.
        /// </summary>
        private static readonly char[] ChildVariableIndicators = new[] { '.', '[' };

        private readonly bool _isNameChanged;
        private Dictionary<string, Variable> _childVariablesByName;

        public ParentVariableImportScope(Variable variable, string nameFromFile, bool isAdd)
        {
            if (string.IsNullOrEmpty(nameFromFile))
            {
                throw new ArgumentNullException(nameof(nameFromFile));
            }

            Variable = variable ?? throw new ArgumentNullException(nameof(variable));
            // Ordinal comparison is case-sensitive, so 'Tank' in the file against 'tank' on the
            // variable counts as a rename.
            _isNameChanged = !nameFromFile.Equals(Variable.Name, StringComparison.Ordinal);
            IsAdd = isAdd;
        }


        public bool IsAdd { get; }
        internal Variable Variable { get; }

        internal Variable GetChildVariableByName(string childVariableNameFromFile)
        {
            if (string.IsNullOrEmpty(childVariableNameFromFile))
            {
                throw new ArgumentNullException(nameof(childVariableNameFromFile));
            }

            // valueObjects don't have child variables so no children
            var variableIndexOfAnyVariableChildDetectorSymbols = childVariableNameFromFile.IndexOfAny(ChildVariableIndicators);
            if (variableIndexOfAnyVariableChildDetectorSymbols == -1)
            {
                return null;
            }

            // When renamed, the part before the first '.' or '[' is replaced by the current name.
            // For example, variable Pump2 and file row 'Pump1.Speed': the index of '.' is 5, which
            // gives 'Pump2.Speed'.
            var normalizedVariableName = _isNameChanged
                ? Variable.Name + childVariableNameFromFile.Substring(variableIndexOfAnyVariableChildDetectorSymbols)
                : childVariableNameFromFile;

            if (_childVariablesByName == null)
            {
                // Built once and cached, so children added to the variable afterward are not
                // found. ToDictionary throws if two descendants share a name.
                _childVariablesByName = Variable
                    .EnumerateSelfAndAllChildren()
                    .OfType<Variable>()
                    .Skip(1) // first one is itself
                    .ToDictionary(x => x.Name, x => x);
            }

            if (!_childVariablesByName.TryGetValue(normalizedVariableName, out Variable childVariable))
            {
                return null;
            }

            return childVariable;
        }
    }
}
