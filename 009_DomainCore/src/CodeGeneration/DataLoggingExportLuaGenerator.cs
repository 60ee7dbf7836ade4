/*
 * Produces the data for DataLoggingExport.lua. GenerateAsync checks for cancellation, reports
 * progress and passes the output path to the inherited GenerateAsyncInternal.
 * GenerateLuaDataAsync, the base-class override, loads every logging group from the logging
 * service. It maps each group's name to a dictionary of its export settings and wraps the result
 * with IncludeDefaults.
 */
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Domain.Core.CodeGeneration
{
	internal class DataLoggingExportLuaGenerator : LuaCodeGenerator
	{
		private readonly ILoggingService _loggingService;

		public DataLoggingExportLuaGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
			: base(serviceFactory, context)
		{
			// The service is resolved once, here, so a missing ILoggingService fails when the
			// generator is built rather than when it runs.
			_loggingService = ServiceFactory.GetService<ILoggingService>() ??
				throw Bellero.Shared.Exceptions.InvalidOperation("LoggingService is not initialized");
		}

		public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			this.CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_LOGGING_INFO"));

			string outputFilePath = CreateDirectoryAndGetOutputFilePath("DataLoggingExport.lua");
			await GenerateAsyncInternal(outputFilePath).ConfigureAwait(false);
			return GenerationOutput.Success;
		}

		protected override async Task<LuaData> GenerateLuaDataAsync()
		{
			var loggingGroupsContents = new Dictionary<string, object>();
			var loggingGroups = await _loggingService.GetByFilterAsync<LoggingGroup>().ToListAsync().ConfigureAwait(false);
			// Dictionary.Add throws ArgumentException on a repeated key, so two logging groups
			// sharing a name stop the whole export generation.
			loggingGroups.ForEach(group => loggingGroupsContents.Add(group.Name, GetLoggingGroupDictionary(group)));

			return LuaData.Create(loggingGroupsContents).IncludeDefaults();
		}

		private static IDictionary<string, object> GetLoggingGroupDictionary(PropertyObject loggingGroup)
		{
			// The WriteDataTo property must convert to the enum, or generation fails; Location is
			// then written as the member's name, not its number.
			if (!loggingGroup.GetValue("ExportData.WriteDataTo").TryConvert<WriteDataTo>(out var dataTo))
			{
				throw new InvalidOperationException("Invalid enum type");
			}
			object? folderName = loggingGroup.GetValue("ExportData.FolderName");
			object? fileName = loggingGroup.GetValue("ExportData.FileName");
			object? saveStatus = loggingGroup.GetValue("ExportStatus.SaveStatus");
			object? errorStatus = loggingGroup.GetValue("ExportStatus.ErrorStatus");
			// A bound property (BindingValue) is not written as-is: folder and file name fall back
			// to fixed placeholder strings, and both statuses fall back to 0.
			return new Dictionary<string, object>()
			{
				{ "Enable", loggingGroup.GetValue("ExportData.Enabled") },
				{ "Location" ,Enum.GetName(typeof(WriteDataTo),dataTo) },
				{ "AppendDateTime", loggingGroup.GetValue("ExportData.AppendDateTime") },
				{ "DetectModification", loggingGroup.GetValue("ExportData.DetectModification") },
				{ "FolderName", folderName is BindingValue ? @"\LoggingGroup1" : folderName },
				{ "FileName", fileName is BindingValue ? "LoggingGroup1" : fileName },
				{ "SaveStatus", saveStatus is BindingValue ? 0 : saveStatus  },
				{ "ErrorStatus", errorStatus is BindingValue ? 0 : errorStatus }
			};
		}
	}
}
