/*
 * Migrates three single-instance settings files (all alarms, system error group and operation log)
 * through the file-to-file migrator base. Each migrator reports legacy id 1 and overwrites the
 * model's Name with a fixed string before the base builds the result item. The all-alarm and
 * operation-log migrators first let the base build the model, then apply the legacy export
 * write-target update, and then switch on database encryption when the data location is Database.
 * The system-error-group migrator copies Enable explicitly, and OperationLogSchemaConverter
 * renames legacy property names before the conventional converter sets them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Threading.Tasks;
using Bellero.Shared.Extensions;
using Domain.Core.AlarmManagement;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility.VersionMigration._3_4;
using Domain.Core.Extensions;
using Domain.Core.Internals;
using Domain.Core.PropertySystem;

namespace Domain.Core.Common.Compatibility;

internal class AllAlarmFileMigrator : FileToFileMigratorBase<AllAlarm>
{
        /// <summary>
        /// Creates its own ConventionalModelSchemaConverter, whereas SystemErrorGroupFileMigrator
        /// takes one from its caller.
        /// </summary>
        public AllAlarmFileMigrator(
            string srcFilePath,
            string destinationFilePath,
            MigrationContext migrationContext) : base(
            srcFilePath,
            destinationFilePath,
            migrationContext,
            new ConventionalModelSchemaConverter(migrationContext))
        {
        }

        /// <inheritdoc />
        protected override ObjectType GetObjectType() => ObjectType.AllAlarm;

        /// <inheritdoc />
        protected override LegacyId GetLegacyId(IDictionary<string, object> properties) => new(1);

        /// <inheritdoc />
        protected override MigratedItem CreateMigratedItem(AllAlarm model)
        {
                // The fixed name replaces whatever the source file held, so the result item always
                // reports "AllAlarm".
                model.Name = "AllAlarm";
                return base.CreateMigratedItem(model);
        }

        /// <inheritdoc />
        protected override async Task<(AllAlarm, LegacyId)> CreateModelAsync(IDictionary<string, object> properties)
        {
                var result = await base.CreateModelAsync(properties)
                                       .ConfigureAwait(false);

                // Runs only after the base has built the model, so it adjusts converted values
                // rather than raw properties.
                CompatibilityHelper.UpdateExportWriteDataToForLegacy(MigrationContext.AfterLoadContext, result.Item1);

                UpdateEncryptionValue(result.Item1);

                return result;
        }

        private static void UpdateEncryptionValue(AllAlarm allAlarm)
        {
                // Encryption is forced on only when a DataLocation value exists and equals
                // Database; otherwise the converted encryption setting is left unchanged.
                if (allAlarm.TryGetValue(nameof(DataLocation), out DataLocation dataLocation) && dataLocation == DataLocation.Database)
                {
                        allAlarm.SetValue(CodeGeneration.DataLocationConstants.EncryptDatabase, true);
                }
        }
}

internal class SystemErrorGroupFileMigrator : FileToFileMigratorBase<SystemErrorGroup>
{
        public SystemErrorGroupFileMigrator(
            string srcFilePath,
            string destinationFilePath,
            MigrationContext migrationContext,
            ConventionalModelSchemaConverter conventionalModelSchemaConverter) : base(
            srcFilePath,
            destinationFilePath,
            migrationContext,
            conventionalModelSchemaConverter)
        {
        }

        /// <inheritdoc />
        protected override async Task<(SystemErrorGroup, LegacyId)> CreateModelAsync(IDictionary<string, object> properties)
        {
                var result = await base.CreateModelAsync(properties).ConfigureAwait(false);
                // Enable is reapplied from the raw properties after base conversion; if the key is
                // absent, the model keeps whatever the base produced.
                if (properties.TryGetValue("Enable", out bool enable))
                {
                        result.Item1.SetValue("Enable", enable);
                }

                return result;
        }

        /// <inheritdoc />
        protected override ObjectType GetObjectType() => ObjectType.SystemErrorGroup;

        /// <inheritdoc />
        protected override LegacyId GetLegacyId(IDictionary<string, object> properties) => new(1);

        protected override MigratedItem CreateMigratedItem(SystemErrorGroup model)
        {
                // Fixes the migrated item's name to "SystemErrorGroup" regardless of the source.
                model.Name = "SystemErrorGroup";
                return base.CreateMigratedItem(model);
        }
}

internal class OperationLogFileMigrator : FileToFileMigratorBase<OperationLog>
{
        /// <summary>
        /// Uses the operation-log converter so that legacy property names are rewritten during
        /// conversion.
        /// </summary>
        public OperationLogFileMigrator(
            string srcFilePath,
            string destinationFilePath,
            MigrationContext migrationContext) : base(
            srcFilePath,
            destinationFilePath,
            migrationContext,
            new OperationLogSchemaConverter(migrationContext))
        {
        }

        /// <inheritdoc />
        protected override ObjectType GetObjectType() => ObjectType.OperationLog;

        /// <inheritdoc />
        protected override MigratedItem CreateMigratedItem(OperationLog model)
        {
                model.Name = "OperationLog";
                return base.CreateMigratedItem(model);
        }

        /// <inheritdoc />
        protected override LegacyId GetLegacyId(IDictionary<string, object> properties) => new(1);

        /// <inheritdoc />
        protected override async Task<(OperationLog, LegacyId)> CreateModelAsync(IDictionary<string, object> properties)
        {
                var result = await base.CreateModelAsync(properties).ConfigureAwait(false);

                // Same sequence as the all-alarm migrator: the model is built first, then the
                // export target is updated, then encryption is set.
                CompatibilityHelper.UpdateExportWriteDataToForLegacy(MigrationContext.AfterLoadContext, result.Item1);

                UpdateEncryptionValue(result.Item1);

                return result;
        }

        private static void UpdateEncryptionValue(OperationLog operationLog)
        {
                // Turns on database encryption only when a DataLocation value is present and
                // equals Database.
                if (operationLog.TryGetValue(nameof(DataLocation), out DataLocation dataLocation) && dataLocation == DataLocation.Database)
                {
                        operationLog.SetValue(CodeGeneration.DataLocationConstants.EncryptDatabase, true);
                }
        }
}

/// <summary>
/// Edits the Name and FullName entries of the incoming dictionary in place, then delegates to the
/// conventional converter. The fullName argument itself is never changed.
/// </summary>
internal class OperationLogSchemaConverter : ConventionalModelSchemaConverter
{
        private const string ExportDataWriteDataToInvalidPropertyName = "ExportData.WirteDataTo";
        private const string OldValue = "WirteDataTo";
        private const string NewValue = "WriteDataTo";

        public OperationLogSchemaConverter(MigrationContext migrationContext) : base(migrationContext)
        {
        }

        /// <inheritdoc />
        protected override SetValueResult TrySetPropertyValueOverride(
            PropertyObject propertyObject,
            string fullName,
            IDictionary<string, object> originalValue)
        {
                // An exact match on the legacy "ExportData.WirteDataTo" path rewrites
                // "WirteDataTo" to "WriteDataTo" in both stored names.
                if (fullName == ExportDataWriteDataToInvalidPropertyName)
                {
                        if (originalValue.ContainsKey(Constants.Name))
                        {
                                originalValue[Constants.Name] = originalValue[Constants.Name]?.ToString()?.Replace(OldValue, NewValue);
                        }

                        if (originalValue.ContainsKey(Constants.FullName))
                        {
                                originalValue[Constants.FullName] = originalValue[Constants.FullName]?.ToString()?.Replace(OldValue, NewValue);
                        }
                }

                // A prefix match on "Operation Log" removes that space, so "Operation Log.Path"
                // becomes "OperationLog.Path". Both rules are checked independently and may both
                // apply.
                if (fullName.StartsWith("Operation Log", StringComparison.Ordinal))
                {
                        if (originalValue.ContainsKey(Constants.Name))
                        {
                                originalValue[Constants.Name] = originalValue[Constants.Name]
                                    ?.ToString()?.Replace("Operation Log", "OperationLog");
                        }

                        if (originalValue.ContainsKey(Constants.FullName))
                        {
                                originalValue[Constants.FullName] = originalValue[Constants.FullName]
                                    ?.ToString()?.Replace("Operation Log", "OperationLog");
                        }
                }

                // The base then receives the dictionary with its renamed values.
                return base.TrySetPropertyValueOverride(
                    propertyObject,
                    fullName,
                    originalValue);
        }
}
