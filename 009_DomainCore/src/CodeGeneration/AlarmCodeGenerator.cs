/*
 * Builds the alarm part of the generated output. The aggregator hands out four generators: one
 * that writes the alarm database from its template and the alarm group table, two that render Lua
 * files from the alarm settings, and one for the operation log. The database generator decides its
 * location, and whether to encrypt, from the DataLocation and EncryptDatabase properties of the
 * all-alarm settings. The Lua generators each report progress, build a LuaData from those settings
 * and write it through the shared LuaCodeGenerator path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading;
using System.Runtime.CompilerServices;
using System.IO;
using System.Threading.Tasks;
using Domain.Core.AlarmManagement;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.ValidationSystem;
using EfCore.Extensions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Bellero.Shared;

namespace Domain.Core.CodeGeneration
{
    internal class AlarmCodeGeneratorAggregator : CodeGeneratorAggregatorBase
    {
        internal AlarmCodeGeneratorAggregator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
        {
        }

        /// <summary>
        /// Returns a new list on each call, completed synchronously. The database generator is
        /// created with the fixed name Alarm.db and comes first.
        /// </summary>
        internal Task<IList<IComponentCodeGenerator>> GetGeneratorsAsync(CancellationToken token)
        {
            IList<IComponentCodeGenerator> generators = new List<IComponentCodeGenerator>
            {
                new AlarmDbCodeGenerator(ServiceFactory, CodeGenerationContext, "Alarm.db"),
                new AlarmExportLuaCodeGenerator(ServiceFactory, CodeGenerationContext),
                new AlarmLuaCodeGenerator(ServiceFactory, CodeGenerationContext),
                new OperationLogLuaCodeGenerator(ServiceFactory, CodeGenerationContext),
            };
            return Task.FromResult(generators);
        }
    }

    /// <summary>
    /// Code generator class that genarate alarm db it self defined
    /// </summary>
    internal class AlarmDbCodeGenerator : DbCodeGeneratorBase
    {
        private readonly string _dbName;
        protected override string CodeGeneratorStatusKey => "MSG_GENERATE_ALARMS";
        protected override bool HasDbTemplate { get; set; } = true;

        public AlarmDbCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext codeGenerationContext, string dbName)
            : base(serviceFactory, codeGenerationContext, dbName)
        {
            _dbName = (dbName ?? throw new ArgumentNullException(nameof(dbName)));
        }

        /// <summary>
        /// Only the alarm group table is written here. Its writer shares one
        /// TableWriterSupportingInfo built on the database output path.
        /// </summary>
        protected override IEnumerable<ITableWriter> GetTableGenerators(string dbOutputPath)
        {
            var supportingInfo = new TableWriterSupportingInfo(dbOutputPath);
            IEnumerable<ITableWriter> generators = new List<ITableWriter>
            {
                new AlarmGroupTableWriter(ServiceFactory, CodeGenerationContext, supportingInfo),
            };
            return generators;
        }

        protected override async Task<(string, bool)> GetOutputPathAndEncryptionInfoAsync(CodeGenerationContext context)
        {
            // Fails with a distinct exception when the alarm service is not registered or returns
            // no settings, before any path is computed.
            var allAlarmInstrument = (await (ServiceFactory.GetService<IAlarmService>() ?? throw Exceptions.InvalidOperation("Alarm service is not initialized", null)).GetAllAlarmAsync(CancellationToken.None).ConfigureAwait(false)) ?? throw new ArgumentException("All Alarm should not be null");
            // DataLocation must be present and typed as DataLocation, because it chooses the
            // folder through CodeGenerationUtils.GetOutputDbLocation.
            if (!allAlarmInstrument.TryGetValue("DataLocation", out DataLocation dataLocation))
            {
                throw new InvalidOperationException("Invalid DataLocation");
            }

            // EncryptDatabase must convert to a bool. A missing or unconvertible value stops
            // generation instead of defaulting to unencrypted.
            if (!PrimitiveValueConverter.TryConvert(allAlarmInstrument.GetValue("EncryptDatabase"), out bool encryptionStatus))
            {
                throw new InvalidOperationException("Invalid encryption database property value");
            }
            // Encryption is never applied when the data lives in the internal storage, even if
            // EncryptDatabase is true. For example, EncryptDatabase true with Internal gives an
            // unencrypted database.
            var (outputDbName, isEncrypted) = (CodeGenerationUtils.GetOutputDbLocation(CodeGenerationContext, dataLocation, _dbName), encryptionStatus && dataLocation != DataLocation.Internal);

            return (outputDbName, isEncrypted);
        }
    }

    internal class AlarmExportLuaCodeGenerator : LuaCodeGenerator
    {
        public AlarmExportLuaCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
        {
        }

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            // Progress is reported before the cancellation check, so the message appears even when
            // generation is cancelled at once.
            this.CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_ALARMS"));
            cancellationToken.ThrowIfCancellationRequested();
            var outputFilePath = CreateDirectoryAndGetOutputFilePath("AlarmExport.lua");
            await this.GenerateAsyncInternal(outputFilePath).ConfigureAwait(false);
            return GenerationOutput.Success;
        }

        protected override async Task<LuaData> GenerateLuaDataAsync()
        {
            // Settings come from the static DomainServiceProvider rather than the injected service
            // factory, and the null-forgiving operator assumes the alarm service is registered.
            var allAlarmInstrument = await DomainServiceProvider.Instance.GetService<IAlarmService>()!.GetAllAlarmAsync(default).ConfigureAwait(false);
            // The WriteDataTo setting must convert to the enum, and its enum string becomes
            // Location. Any other value aborts with InvalidOperationException.
            var permissionGroup = PrimitiveValueConverter.TryConvert(allAlarmInstrument.GetValue("ExportData.WriteDataTo"), out WriteDataTo writeToFile) ? writeToFile : throw new InvalidOperationException("Invalid enum type");
            // Enabled, AppendDateTime and DetectModification are passed on as stored, while the
            // folder, file name and status entries go through GetValueOrFallbackValue.
            var exportData = new Dictionary<string, object?>()
            {
                { "Enabled", allAlarmInstrument.GetValue("ExportData.Enabled") },
                { "Location", permissionGroup.GetEnumString(typeof(WriteDataTo)) },
                { "AppendDateTime", allAlarmInstrument.GetValue("ExportData.AppendDateTime") },
                { "DetectModification", allAlarmInstrument.GetValue("ExportData.DetectModification") },
                { "FolderName", GetValueOrFallbackValue(allAlarmInstrument, "ExportData.FolderName") },
                { "OutputFileName", GetValueOrFallbackValue(allAlarmInstrument, "ExportData.OutputFileName") },
                { "SaveStatus", GetValueOrFallbackValue(allAlarmInstrument, "ExportStatus.SaveStatus") },
                { "ErrorStatus", GetValueOrFallbackValue(allAlarmInstrument, "ExportStatus.ErrorStatus") },
            };
            // The table is nested under a single ExportData key, and IncludeDefaults is applied to
            // the result.
            return LuaData.Create(new Dictionary<string, object?>()
            {
                { "ExportData", exportData }
            })
            .IncludeDefaults();
        }
        /// <summary>
        /// A bound property is reduced to its FallbackValue, so only a static value is written to
        /// the file. For example, a FolderName bound to a variable emits the binding's fallback,
        /// while a plain string passes through unchanged.
        /// </summary>
        private static object? GetValueOrFallbackValue(AllAlarm allAlarm, string propertyName)
        {
            var value = allAlarm.GetValue(propertyName);
            return value is BindingValue bindingValue ? bindingValue.FallbackValue : value;
        }
    }

    internal class AlarmLuaCodeGenerator : LuaCodeGenerator
    {
        internal AlarmLuaCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context) : base(serviceFactory, context)
        {
        }

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            this.CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_ALARMS"));
            cancellationToken.ThrowIfCancellationRequested();
            var outputFilePath = CreateDirectoryAndGetOutputFilePath("Alarm.lua");
            await this.GenerateAsyncInternal(outputFilePath).ConfigureAwait(false);
            return GenerationOutput.Success;
        }
        protected override async Task<LuaData> GenerateLuaDataAsync()
        {
            var alarmService = DomainServiceProvider.Instance.GetService<IAlarmService>();
            var systemErrorGroup = await alarmService.GetSystemErrorGroupAsync().ConfigureAwait(false);
            // Both settings are read before the template is filled, and only the Enable flag of
            // the system error group is used.
            var allAlarm = await alarmService.GetAllAlarmAsync().ConfigureAwait(false);
            // When the setting is absent the default is OverwriteOldData, so the Overwrite flag below
            // becomes true.
            var whenExceedMaximum = allAlarm.GetValueOrDefault<WhenExceedLimit>("WhenExceedLimit", WhenExceedLimit.OverwriteOldData);
            // MaxRecord is later formatted with InvariantCulture, so its text is the same under
            // any culture. HiLoStatusBehavior is likewise written as the integer value of its
            // enum.
            var maxRecord = allAlarm.MaxRecord;
            // The values fill the placeholders in AlarmLuaHelper.GeneratedContentsTemplate:
            // SystemError, MaxRecord, OverwriteOldData, then HiLoStatusBehavior; the group name
            // and the model type are fixed in the template, which carries its own return.
            return LuaData.Create(new LuaString(AlarmLuaHelper.GeneratedContentsTemplate
                    .Replace("#*SystemError*#", systemErrorGroup.Enable ? "true" : "false")
                    .Replace("#*MaxRecord*#", maxRecord.ToString(System.Globalization.CultureInfo.InvariantCulture))
                    .Replace("#*OverwriteOldData*#", whenExceedMaximum == WhenExceedLimit.OverwriteOldData ? "true" : "false")
                    .Replace("#*HiLoStatusBehavior*#", ((int)allAlarm.HiLoStatusBehavior).ToString(System.Globalization.CultureInfo.InvariantCulture)), false))
                .ExcludeReturnStatement();
        }
    }

    internal class AlarmLuaHelper
    {
        #region Member Variables

        /// <summary>
        /// Each token written as #* and *# around a name is replaced by plain string replacement,
        /// so any token that is not replaced stays in the output as written.
        /// </summary>
        internal static readonly string GeneratedContentsTemplate = " return {\n                systemerrEnable = #*SystemError*#,\n                syserrGroupName = \"'SystemErrorGroup'\",\n                ModelType = \"permanent\",\n                MaxRecord = #*MaxRecord*#,\n                Overwrite = #*OverwriteOldData*#,\n                HiLoStatusBehavior = #*HiLoStatusBehavior*#,\n             }";
        #endregion

    }
}
