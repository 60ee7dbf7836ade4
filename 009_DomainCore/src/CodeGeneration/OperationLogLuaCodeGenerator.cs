/*
 * Writes OperationLog.lua from the project's global OperationLog properties. GenerateAsync checks
 * cancellation, reports progress, builds the output path and hands it to the base class's
 * GenerateAsyncInternal. The GenerateLuaDataAsync override supplies the data by mapping the
 * properties into an OperationLogOutput with a nested LogExportOutput. Each property is read by
 * fixed name through ConvertValue, which throws InvalidOperationException if the property is
 * absent or cannot be converted, so a single bad property stops the whole file.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.CodeGeneration
{
    internal class OperationLogLuaCodeGenerator : LuaCodeGenerator
    {
        /// <summary>
        /// Only the file name is given; CreateDirectoryAndGetOutputFilePath places it under the
        /// generator's output directory.
        /// </summary>
        private const string OperationLogLuaFileName = @"OperationLog.lua";

        public OperationLogLuaCodeGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
            : base(serviceFactory, context)
        {
        }

        public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
        {
            // Cancellation is checked once, before any work; the property reads and file writing
            // that follow do not observe the token.
            cancellationToken.ThrowIfCancellationRequested();
            CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_ALARMS"));

            var filePath = CreateDirectoryAndGetOutputFilePath(OperationLogLuaFileName);
            await GenerateAsyncInternal(filePath).ConfigureAwait(false);

            // Success is returned whenever no exception escapes, since every missing property
            // throws instead.
            return GenerationOutput.Success;
        }

        protected override async Task<LuaData> GenerateLuaDataAsync()
        {
            // The output is built directly from the properties, so the nullable result is always a
            // new object.
            var operationLogOutputValue = await GetOperationLogOutputAsync().ConfigureAwait(false);
            return LuaData.Create(operationLogOutputValue).IncludeDefaults();
        }

        private async Task<OperationLogOutput?> GetOperationLogOutputAsync()
        {
            var operationLogProperties = await CodeGenerationContext.PropertyValueCache.GetGlobalPropertiesAsync(ObjectType.OperationLog).ConfigureAwait(false);
            return GetOperationLogOutput(operationLogProperties);
        }

        /// <summary>
        /// Every member is mapped from a fixed property key; none is left at its default, because
        /// each ConvertValue call either succeeds or throws.
        /// </summary>
        private static OperationLogOutput? GetOperationLogOutput(PropertyInfoCollection operationLogProperties)
        {
            return new OperationLogOutput
            {
                Enable = ConvertValue<bool>(operationLogProperties, "OperationLog.Enabled"),
                TableName = ConvertValue<string>(operationLogProperties, "Name"),
                MaxRecord = ConvertValue<long>(operationLogProperties, "OperationLog.SRAMRecords"),
                Overwrite = ConvertValue<WhenExceedLimit>(operationLogProperties, "WhenExceedLimit") == WhenExceedLimit.OverwriteOldData,
                TouchFunction = ConvertValue<bool>(operationLogProperties, "OperationLog.GraphicalObjectsWithTouchFunction"),
                NavigationGesture = ConvertValue<bool>(operationLogProperties, "OperationLog.ScreenChange"),
                ChangeSecurityStatus = ConvertValue<bool>(operationLogProperties, "OperationLog.UserLoginStatus"),
                ChangeTargetDateTime = ConvertValue<bool>(operationLogProperties, "OperationLog.TargetDateTimeChange"),
                ChangeLanguage = ConvertValue<bool>(operationLogProperties, "OperationLog.RuntimeLanguageChange"),
                BootShutdownReboot = ConvertValue<bool>(operationLogProperties, "OperationLog.HMIBootShutdownReboot"),
                ConfigrationScreen = ConvertValue<bool>(operationLogProperties, "OperationLog.HardwareConfigurationChange"),
                TransferProject = ConvertValue<bool>(operationLogProperties, "OperationLog.TransferProject"),
                RemoteAccess = ConvertValue<bool>(operationLogProperties, "OperationLog.RemoteAccess"),
                MonopolizeOperation = ConvertValue<bool>(operationLogProperties, "OperationLog.MonopolizeOperation"),
                LogExport = GetLogExportData(operationLogProperties),
                EquipmentPropertyChanges = ConvertValue<bool>(operationLogProperties, "OperationLog.EquipmentPropertyChanges")
            };

            // Reads from the same OperationLog collection as the outer method; the export settings
            // have no separate object type.
            static LogExportOutput GetLogExportData(PropertyInfoCollection operationLogPropertyCollection)
            {
                return new LogExportOutput
                {
                    Enable = ConvertValue<bool>(operationLogPropertyCollection, "ExportData.Enabled"),
                    AddDateTime = ConvertValue<bool>(operationLogPropertyCollection, "ExportData.AppendDateTime"),
                    AddCheckCode = ConvertValue<bool>(operationLogPropertyCollection, "ExportData.DetectModification"),
                    Location = ConvertValue<WriteDataTo>(operationLogPropertyCollection, "ExportData.WriteDataTo").ToString(),
                    FolderName = ConvertValue<string>(operationLogPropertyCollection, "ExportData.FolderName"),
                    FileName = ConvertValue<string>(operationLogPropertyCollection, "ExportData.OutputFileName"),
                    WhenMemoryFull = ConvertValue<ExportOperationLogOperationType>(operationLogPropertyCollection, "ExportData.InternalMemoryFull").ToString(),
                    WhenNotEnoughSpace = ConvertValue<int>(operationLogPropertyCollection, "ExportData.ExternalStorageFull"),
                    SaveStatusVariable = ConvertValue<int>(operationLogPropertyCollection, "ExportStatus.SaveStatus"),
                    ErrorStatusVariable = ConvertValue<int>(operationLogPropertyCollection, "ExportStatus.ErrorStatus"),
                };
            }

        }

        /// <summary>
        /// Both failure paths report "property not found", including the case where the property
        /// exists but cannot be converted to T.
        /// </summary>
        private static T ConvertValue<T>(PropertyInfoCollection operationLogPropertyCollection, string propertyName)
        {
            if (!PrimitiveValueConverter.TryConvert<T>(
                    GetPropertyOrFallbackValue(operationLogPropertyCollection, propertyName),
                    out var value))
            {
                throw new InvalidOperationException($"{propertyName} property not found");
            }

            return value;
        }

        /// <summary>
        /// Throws rather than falling back when the key is absent; "fallback" refers only to the
        /// bound-value case.
        /// </summary>
        private static object GetPropertyOrFallbackValue(PropertyInfoCollection operationLogPropertyCollection, string propertyName)
        {
            if (!operationLogPropertyCollection.TryGetPropertyValue(propertyName, out var value))
            {
                throw new InvalidOperationException($"{propertyName} property not found");
            }

            // For a bound property the fallback value is used, since the bound source has no value
            // at bellero.
            return value is BindingValue bindingValue ? bindingValue.FallbackValue : value;
        }

        /// <summary>
        /// The value object passed to LuaData.Create, with one member per logged event kind plus
        /// the export settings.
        /// </summary>
        private sealed class OperationLogOutput
        {
            public bool Enable { get; set; }

            public string TableName { get; set; }

            public long MaxRecord { get; set; }

            public bool Overwrite { get; set; }

            public bool TouchFunction { get; set; }

            public bool NavigationGesture { get; set; }

            public bool ChangeSecurityStatus { get; set; }

            public bool ChangeTargetDateTime { get; set; }

            public bool ChangeLanguage { get; set; }

            public bool BootShutdownReboot { get; set; }

            public bool ConfigrationScreen { get; set; }

            public bool TransferProject { get; set; }

            public bool RemoteAccess { get; set; }

            public bool MonopolizeOperation { get; set; }

            /// <summary>
            /// Always set by GetLogExportData, so it is not null once built.
            /// </summary>
            public LogExportOutput LogExport { get; set; }

            public bool EquipmentPropertyChanges { get; set; }
        }

        /// <summary>
        /// Export settings nested inside OperationLogOutput; Location and WhenMemoryFull hold enum
        /// member names as text.
        /// </summary>
        private sealed class LogExportOutput
        {
            public bool Enable { get; set; }

            public string Location { get; set; }

            public bool AddDateTime { get; set; }

            public bool AddCheckCode { get; set; }

            public string FolderName { get; set; }

            public string FileName { get; set; }

            public string WhenMemoryFull { get; set; }

            public int WhenNotEnoughSpace { get; set; }

            /// <summary>
            /// Stores the converted SaveStatus property as an int; the status variables are carried
            /// as ints, not names.
            /// </summary>
            public int SaveStatusVariable { get; set; }

            public int ErrorStatusVariable { get; set; }
        }
    }
}
