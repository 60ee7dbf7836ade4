/*
 * Brings the alarm data up to the group-behaviour format, using the missing group_alarm_behavior
 * column of alarm_group as the sign that this step has not run yet. When the column is missing,
 * MigrateAsync adds a HiLoStatusBehavior property to AllAlarm.dat, then adds the new columns and
 * an UnAck state label for each group. It also shifts every AlarmSummary sort index and column
 * binding at or above UNACKCOUNTINDEX up by one in the Screens and Contents files.
 * _isMigrationRequired links the two phases: MigrateAsync sets it, and
 * PerformAfterLoadMigrationAsync reads it later to report a compatibility status.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Domain.Core.Common.Compatibility.VersionMigration
{
    internal class AlarmMigrator_To_3_3_120_0 : LegacyMigrationItemBase, IAfterLoadMigrationItem
    {
        private readonly string _currentProjectCachePath;
        /// <summary>
        /// The index from which existing AlarmSummary column positions move up by one: 17 stays 17,
        /// 18 becomes 19 and 20 becomes 21.
        /// </summary>
        private const int UNACKCOUNTINDEX = 18;
        /// <summary>
        /// Starts true and is cleared only by MigrateAsync when the column already exists. If
        /// MigrateAsync has not run, PerformAfterLoadMigrationAsync still reports the status.
        /// </summary>
        private bool _isMigrationRequired = true;

        public override string ProgressKey { get; protected set; } = "MSG_CONVERTING_ALARM";

        public AlarmMigrator_To_3_3_120_0(IMigrationDependency migrationDependency) : base(migrationDependency)
        {
            _currentProjectCachePath = migrationDependency.CurrentProjectCachePath;
        }

        public override ObjectType ObjectType => ObjectType.Alarm;

        protected override Task MigrateAsync()
        {
            using (var dbMigrator = GeLegacyDbMigrator())
            {
                // AddAlarmGroupingColumns creates this column, so its presence means the step
                // already ran and none of the changes below are repeated.
                _isMigrationRequired = !dbMigrator.IsColumnExists("alarm_group", "group_alarm_behavior");
                if (!_isMigrationRequired)
                {
                    return Task.CompletedTask;
                }

                // The property file is updated before the database, and both happen only inside
                // this branch.
                AddHiLoStatusBehaviorProperty();
                AddAlarmGroupingColumns(dbMigrator);
                return Task.CompletedTask;
            }
        }

        private void AddHiLoStatusBehaviorProperty()
        {
            string alarmPath = Path.Combine(_currentProjectCachePath, "AllAlarm.dat");
            if (!File.Exists(alarmPath))
            {
                return;
            }

            // Read is null-checked, and the property is added only when the document holds a
            // Properties list.
            var properties = LegacyFileMigrator.Read(alarmPath);
            if (properties is not null && properties.TryGetValue("Properties", out List<object> allAlarmsProperties))
            {
                var property = new Dictionary<string, object>
                                               {
                                                   { "Name", "HiLoStatusBehavior" },
                                                   { "FullName", "HiLoStatusBehavior" },
                                                   { "Type", "Enum" },
                                                   { "Value", 1 }
                                               };
                // The property is appended with enum value 1 and no check for an existing
                // HiLoStatusBehavior entry; the column guard in MigrateAsync keeps this from
                // running twice.
                allAlarmsProperties.Add(property);
            }

            LegacyFileMigrator.Write(alarmPath, properties, IsLastStep);
        }

        private void AddAlarmGroupingColumns(ILegacyDbMigrator dbMigrator)
        {
            // Add new columns to support the new features of grouping in alarm summary
            dbMigrator.ExecuteNonQuery("ALTER TABLE alarm_group ADD COLUMN group_alarm_behavior INTEGER NOT NULL DEFAULT 0;");
            // NOT NULL DEFAULT 0 gives existing rows the value 0 in both new columns.
            dbMigrator.ExecuteNonQuery("ALTER TABLE alarm_active_org ADD COLUMN unack_count INTEGER NOT NULL DEFAULT 0;");
            // Adds one state_label row per alarm_group row, with state_id 4, label 'UnAck' and a
            // NULL index; three groups yield three new rows.
            dbMigrator
                .ExecuteNonQuery(@"INSERT INTO state_label ('group_id', 'state_id', 'state_label', 'state_label_index')  
                                                               SELECT group_id,4 as state_id, 'UnAck' as state_label, NULL as state_label_index FROM alarm_group");

            //Re-index AlarmSummary columns.
            UpdateAlarmSummarySortColumnName(Path.Combine(_currentProjectCachePath, "Screens"));
            // Content files can hold AlarmSummary controls too, so they are re-indexed the same
            // way as screens.
            UpdateAlarmSummarySortColumnName(Path.Combine(_currentProjectCachePath, "Contents"));
        }

        private void UpdateAlarmSummarySortColumnName(string directory)
        {
            if (!Directory.Exists(directory))
            {
                return;
            }

            // Files whose path contains "binding" are excluded, so only the screen documents
            // remain.
            var screenFileNames = Directory
                                  .GetFiles(directory, "*.dat")
                                  .Where(f => !f.Contains("binding"))
                                  .ToArray();

            foreach (var screenFile in screenFileNames)
            {
                var isModified = false;
                if (File.Exists(screenFile))
                {
                    var document = LegacyFileMigrator.Read(screenFile);
                    if (document is null)
                    {
                        return;
                    }

                    // Only the top-level GraphicalObjects.Children list is taken here; each child
                    // goes to the recursive walker, which descends through nested Children lists.
                    if (document.TryGetValue("GraphicalObjects", out IDictionary<string, object> graphics) && graphics.TryGetValue("Children", out List<object> children))
                    {
                        foreach (var item in children)
                        {
                            IterateChildrenRecursive((IDictionary<string, object>)item, ref isModified);
                        }
                    }

                    // A file is rewritten only when some index was shifted, and the third Write
                    // argument is always true here.
                    if (isModified)
                    {
                        LegacyFileMigrator.Write(screenFile, document, true);
                    }
                }

            }
        }

        /// <summary>
        /// A node with a Children list counts as a container, and any node without one is checked
        /// as a possible AlarmSummary. Containers recurse into children that have their own
        /// Children list. isModified is passed by ref, so a change anywhere in the tree reaches the
        /// file loop.
        /// </summary>
        private static void IterateChildrenRecursive(IDictionary<string, object> alarmSummaryProp, ref bool isModified)
        {
            if (alarmSummaryProp.TryGetValue("Children", out IList<object> properties))
            {
                foreach (IDictionary<string, object> childProp in properties)
                {
                    if (childProp.TryGetValue("Children", out IList<object> _))
                    {
                        IterateChildrenRecursive(childProp, ref isModified);
                    }
                    else
                    {
                        IterateAlarmSummaryProperties(childProp, ref isModified);
                    }
                }
            }
            else
            {
                IterateAlarmSummaryProperties(alarmSummaryProp, ref isModified);
            }
        }

        private static void IterateAlarmSummaryProperties(IDictionary<string, object> childProp, ref bool isModified)
        {
            // Processing continues only for a node whose Type is exactly "AlarmSummary" and that
            // carries a Constants.Properties list.
            if (!childProp.TryGetValue("Type", out string type) ||
                !type.Equals("AlarmSummary") ||
                !childProp.TryGetValue(Constants.Properties, out IList<object> childProperties))
            {
                return;
            }

            foreach (IDictionary<string, object> property in childProperties)
            {
                // Only the ColumnsActive property holds the Sort list and the column bindings that
                // get re-indexed.
                if (property.TryGetValue("Name", out string name) &&
                    name.Equals("ColumnsActive") &&
                    property.TryGetValue("Name", out string sortFullName) &&
                    sortFullName.Equals("ColumnsActive"))
                {
                    // The Sort list is rebuilt. Each entry that parses as an int is kept and
                    // shifted when it is 18 or more, and entries that do not parse are dropped.
                    // For example, [2, 18, 20] becomes [2, 19, 21] and sets isModified.
                    var sort = new List<object>();
                    if (property.TryGetValue("Sort", out IList<object> sortProperty))
                    {
                        foreach (var item in sortProperty)
                        {
                            if (int.TryParse(item.ToString(), out int value))
                            {
                                if (value >= UNACKCOUNTINDEX)
                                {
                                    value++;
                                    isModified = true;
                                }

                                sort.Add(value);
                            }
                        }

                        // Sort is replaced even when nothing shifted; only isModified decides
                        // whether the file is saved.
                        property["Sort"] = sort;
                        UpdateBindingValue(property, ref isModified);
                    }
                }
            }
        }

        private static void UpdateBindingValue(IDictionary<string, object> property, ref bool isModified)
        {
            foreach (var item in (List<object>)property["Value"])
            {
                if (item is IDictionary<string, object> itemDictionary)
                {
                    foreach (var binding in (List<object>)itemDictionary["Value"])
                    {
                        if (binding is IDictionary<string, object> bindingDictionary &&
                            bindingDictionary.TryGetValue("FullName", out string value))
                        {
                            // FullName is split on '.', and only names with at least three parts
                            // are changed, with the second part read as the column index.
                            var arrValue = value.Split('.');
                            // If it has modifier (HiLo) then continue checking.
                            if (arrValue.Length > 2 &&
                                int.TryParse(arrValue[1], out int index) &&
                                index >= UNACKCOUNTINDEX)
                            {
                                // The new name is rebuilt from the first three parts only, so
                                // "A.18.B" becomes "A.19.B".
                                var newValue = arrValue[0] + "." + (index + 1) + "." + arrValue[2];
                                bindingDictionary["FullName"] = newValue;
                                isModified = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called after the project has loaded; it reports Is3_3_120OrLess only when MigrateAsync
        /// found the column missing.
        /// </summary>
        public Task PerformAfterLoadMigrationAsync()
        {
            if (_isMigrationRequired)
            {
                MigrationDependency
                    .ProgressReporter
                    .ReportProgress(new CompatibilityStatusEventArgs(CompatibilityStatusKeys.Is3_3_120OrLess));
            }

            return Task.CompletedTask;
        }
    }
}
