/*
 * Turns an HMI function script block into two descriptor objects: a script-info object naming the
 * runtime script and its type, and an action-info object made of a Chain path, a Function
 * description and a ProcessImage label. The function kind is fixed at construction, and both
 * public methods switch on it. The action builders read properties from the script block with
 * TryGetValue and throw code-generation exceptions when a required one is missing. Some builders
 * ask the property value cache, scoped to the screen id, whether an optional property applies, and
 * others resolve attached blocks through the script service and generator factory. The recipe path
 * also registers a recipe control on the screen output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;
using Domain.Core.ValidationSystem;

namespace Domain.Core.CodeGeneration
{
	/// <summary>
	/// To Generate HMI Functions Operation
	/// </summary>
	internal class HmiFunctionsOperationGenerator : IScriptGenerator
	{
		#region Private Fields

		/// <summary>
		/// The script service and generator factory are passed to CodeGeneratorHelper to resolve
		/// values supplied by blocks attached to a property (LanguageTableId, Message).
		/// </summary>
		private readonly IScriptService _scriptService;
		private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
		/// <summary>
		/// Read only by IsPropertyAvailableAsync, which decides whether optional properties such as
		/// ShowAlarmMode or RecipeExportImportOption are read.
		/// </summary>
		private readonly IPropertyValueCache _propertyValueCache;
		/// <summary>
		/// Part of the key for the available-property lookup, together with the block's SubType and
		/// UniqueId.
		/// </summary>
		private readonly Guid _screenId;
		/// <summary>
		/// Selects the branch in both switches. It is not checked here, so an unknown or null value
		/// shows up only later: GetScriptInfoAsync yields null and GetActionInfoAsync throws.
		/// </summary>
		private readonly string _hmiFunctionType;
		#endregion

		#region Constructors

		/// <summary>
		/// Only PropertyValueCache is kept from the context, and the cache is required.
		/// </summary>
		public HmiFunctionsOperationGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory,
			CodeGenerationContext codeGenerationContext, Guid screenId, string hmiFunctionType)
		{
			_scriptService = scriptService ?? throw Bellero.Shared.Exceptions.ArgumentNull(nameof(scriptService));
			_scriptGeneratorFactory = scriptGeneratorFactory ?? throw Bellero.Shared.Exceptions.ArgumentNull(nameof(scriptGeneratorFactory));
			// The context is checked on its own first so that reading its PropertyValueCache
			// cannot throw a NullReferenceException.
			if (codeGenerationContext == null)
				throw Bellero.Shared.Exceptions.ArgumentNull(nameof(codeGenerationContext));
			_propertyValueCache = codeGenerationContext.PropertyValueCache ?? throw Bellero.Shared.Exceptions.ArgumentNull(nameof(codeGenerationContext.PropertyValueCache));
			_screenId = screenId;
			_hmiFunctionType = hmiFunctionType;
		}
		#endregion

		#region IScriptGenerator members
		/// <inheritdoc />
		public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			// Arguments are validated here even though no branch below reads them.
			if (scriptBlock == null) throw new ArgumentNullException(nameof(scriptBlock));
			if (screenOutput == null) throw new ArgumentNullException(nameof(screenOutput));
			Task<object> scriptInfo;
			// Maps the function kind to a runtime script, and several kinds share one script. For
			// example, LogCustomMessage and ClearOperationLog both give OperationLog, and
			// ExportOperationLog and ExportLogData both give Export. Kinds handled by the action
			// switch but absent here (PerformRecipeOperation, ChangeLanguage, SaveEquipment), and
			// a null kind, fall to default and produce a completed task with a null result.
			switch (_hmiFunctionType)
			{
				case "AcknowledgeAlarmsInAlarmSummary":
					scriptInfo = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("Alarm"));
					break;
				case "AcknowledgeAlarmsInAlarmGroup":
					scriptInfo = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("Alarm"));
					break;
				case "ExportOperationLog":
					scriptInfo = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("Export"));
					break;
				case "LogCustomMessage":
					scriptInfo = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("OperationLog"));
					break;
				case "ClearOperationLog":
					scriptInfo = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("OperationLog"));
					break;
				case "ExportLogData":
					scriptInfo = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("Export"));
					break;
				case "RecordLoggingGroup":
					scriptInfo = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("Logging"));
					break;
				case "PerformSecurityOperation":
					scriptInfo = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("UserManagement"));
					break;
				case "ExportAlarmData":
					// This is the only case where script name and type differ: ScriptName
					// "Export1" with Type "Export", matching the Export1 chain built by
					// GetExportAlarmDataInfo.
					scriptInfo = Task.FromResult(GetScriptInfoBasedOnHmiFunctionType("Export1", "Export"));
					break;
				default:
					scriptInfo = Task.FromResult<object>(null);
					break;
			}
			return scriptInfo;
		}

		/// <summary>
		/// When type is omitted it copies name, so ("Alarm") gives { ScriptName = "Alarm", Type =
		/// "Alarm" }.
		/// </summary>
		private static object GetScriptInfoBasedOnHmiFunctionType(string name, string type = null)
		{
			if (type == null)
				type = name;
			var result = new
			{
				ScriptName = name,
				Type = type
			};
			return result;
		}
		/// <inheritdoc />
		public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			// Null checks run before the async helper starts, so bad arguments throw at call time
			// instead of being stored in the returned task.
			if (scriptBlock == null) throw new ArgumentNullException(nameof(scriptBlock));
			if (screenOutput == null) throw new ArgumentNullException(nameof(screenOutput));
			return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
		}

		/// <summary>
		/// Gets script info.
		/// </summary>
		/// <param name="scriptBlock">Script block.</param>
		/// <param name="scriptName">Script name.</param>
		/// <param name="screenOutput">Screen output.</param>
		/// <returns>Script info.</returns>
		private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			object actionInfo;
			// Dispatches to one builder per kind, and this switch accepts three kinds that
			// GetScriptInfoAsync does not. Any other value, including null, throws a
			// code-generation exception carrying the block and screen output.
			switch (_hmiFunctionType)
			{
				case "AcknowledgeAlarmsInAlarmSummary":
					actionInfo = await GetAlarmSummaryOperationInfoAsync(scriptBlock, screenOutput).ConfigureAwait(false);
					break;
				case "AcknowledgeAlarmsInAlarmGroup":
					actionInfo = await GetAlarmGroupOperationInfoAsync(scriptBlock, screenOutput).ConfigureAwait(false);
					break;
				case "ExportOperationLog":
					actionInfo = GetExportOperationLogInfo(scriptBlock, screenOutput);
					break;
				case "LogCustomMessage":
					actionInfo = await GetLogCustomMessageInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
					break;
				case "ClearOperationLog":
					actionInfo = GetClearOperationLogInfo();
					break;
				case "ExportLogData":
					actionInfo = GetExportLogDataInfo(scriptBlock, screenOutput);
					break;
				case "RecordLoggingGroup":
					actionInfo = GetRecordLoggingGroupInfo(scriptBlock, screenOutput);
					break;
				case "PerformRecipeOperation":
					actionInfo = await GetRecipeOperationInfoAsync(scriptBlock, screenOutput).ConfigureAwait(false);
					break;
				case "PerformSecurityOperation":
					actionInfo = GetSecurityOperationInfo(scriptBlock, screenOutput);
					break;
				case "ChangeLanguage":
					actionInfo = await GetLanguageChangeInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
					break;
				case "ExportAlarmData":
					actionInfo = GetExportAlarmDataInfo(scriptBlock, screenOutput);
					break;
				case "SaveEquipment":
					actionInfo = GetEquipmentSaveInfo(scriptBlock, screenOutput);
					break;
				default:
					throw CodeGenerationExceptionHelper.CreateException(" " + _hmiFunctionType + " is not a valid HMI Function Operation", scriptBlock, screenOutput);
			}
			return actionInfo;
		}

		/// <summary>
		/// Uses only the first binding source and drops everything up to and including the first
		/// dot of its full name. For example, "Equipment.Motor1.Settings" becomes
		/// "Motor1.Settings", while "Motor1" has no dot and stays unchanged.
		/// </summary>
		private static object GetEquipmentSaveInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			// The parameter is typed PropertyObject, so the exception helpers receive it through
			// an as-cast, which gives null if the object is not a ScriptBlock.
			if (!scriptBlock.TryGetValue("Equipment", out BindingValue equipmentBindingValue))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "Equipment", screenOutput);
			var bindingSources = equipmentBindingValue.BindingSources;
			if (bindingSources == null || bindingSources.Count == 0)
				throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);
			var equipmentBindingPath = bindingSources.First().ObjectFullName;
			var valueDotIndex = equipmentBindingPath.IndexOf('.');
			equipmentBindingPath = (valueDotIndex == -1) ? equipmentBindingPath : equipmentBindingPath.Substring(valueDotIndex + 1);
			var result = new
			{
				Chain = new string[] { "Equipments", equipmentBindingPath },
				Function = new { Name = "save" },
				ProcessImage = "Equipment"
			};
			return result;
		}
		/// <summary>
		/// All three properties are required, and they are checked in this order.
		/// </summary>
		private static object GetExportAlarmDataInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			if (!scriptBlock.TryGetValue("ExportLatestData", out bool exportLatestData))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "ExportLatestData", screenOutput);
			if (!scriptBlock.TryGetValue("AppendToExistingFile", out bool appendToExistingFile))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "AppendToExistingFile", screenOutput);
			if (!scriptBlock.TryGetValue("AlarmMode", out string alarmMode))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "AlarmMode", screenOutput);
			var result = new
			{
				Chain = new[] { "Scripts", "Export1" },
				Function = new { Name = "Start", alarmOrLog = "Alarm", appendToExistingFile, pLatest = exportLatestData, IsHistoricalAlarm = alarmMode == "Log" ? 0 : 1 },
				ProcessImage = "ExportAlarmData"
			};
			return result;
		}
		/// <summary>
		/// Gets the info for language change.
		/// </summary>
		/// <param name="scriptBlock">Script Block.</param>
		/// <param name="scriptName">Script Name.</param>
		/// <param name="screenOutput">Screen Output.</param>
		/// <returns>Language Change Info.</returns>
		private async Task<object> GetLanguageChangeInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			// The language table id comes from the block attached to LanguageTableId. Its value
			// info becomes the Value written to the LanguageID parameter through setValue on
			// TargetConfigurations/Preferences.
			var platformTypeValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
					_scriptGeneratorFactory, scriptBlock, scriptName, "LanguageTableId", screenOutput)
				.ConfigureAwait(false));
			var result = new
			{
				Chain = new[] { "TargetConfigurations", "Preferences" },
				Function = new { Name = "setValue", parameterPts = new[] { "LanguageID" }, Value = platformTypeValueInfo },
				ProcessImage = "LanguageIDChange"
			};
			return result;
		}
		/// <summary>
		/// Gets the info for security operation.
		/// </summary>
		/// <param name="scriptBlock">Script Block.</param>
		/// <param name="screenOutput">Screen Output.</param>
		/// <returns>Security Info.</returns>
		private static object GetSecurityOperationInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			// The Operation string is used unchanged as the function name on the UserManagement
			// script, and its content is not checked.
			if (!scriptBlock.TryGetValue("Operation", out string operation))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "Operation", screenOutput);
			var result = new
			{
				Chain = new[] { "Scripts", "UserManagement" },
				Function = new { Name = operation },
				ProcessImage = "Security"
			};
			return result;
		}

		/// <summary>
		/// Gets the info for recipe operation.
		/// </summary>
		/// <param name="scriptBlock">Script Block.</param>
		/// <param name="screenOutput">Screen Output.</param>
		/// <returns>Recipe Operation Info.</returns>
		private async Task<object> GetRecipeOperationInfoAsync(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			// Operation is required before the cache is consulted or anything is registered.
			if (!scriptBlock.TryGetValue("Operation", out string recipeOperation))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "Operation", screenOutput);

			var isRecipeExportImportOptionsAvailable = await IsPropertyAvailableAsync(scriptBlock, "RecipeExportImportOption").ConfigureAwait(false);
			// The recipe control is registered on every call, before the optional option is read.
			// A later missing-property exception therefore still leaves RecipeControl1 added to
			// the screen output.
			screenOutput.AddRecipe(new RecipeControlInfo("RecipeControl1", ObjectType.RecipeControl.ToString(), 1));
			// The export/import option is read only when the cache lists it for this block. If it
			// is listed but cannot be read as a string, the method throws instead of falling back.
			if (!isRecipeExportImportOptionsAvailable)
			{
				var withoutRecipeExportImportOption = new
				{
					Chain = new[] { "Recipes", "RecipeControl1" },
					Function = new { Name = recipeOperation },
					ProcessImage = "Recipe"
				};
				return withoutRecipeExportImportOption;
			}

			if (!scriptBlock.TryGetValue("RecipeExportImportOption", out string recipeExportImportOption))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "RecipeExportImportOption", screenOutput);
			var withRecipeExportImportOptions = new
			{
				Chain = new[] { "Recipes", "RecipeControl1" },
				Function = new { Name = recipeOperation, ExportImportOption = recipeExportImportOption },
				ProcessImage = "Recipe"
			};
			return withRecipeExportImportOptions;
		}

		/// <summary>
		/// Gets the info for record logging group operation.
		/// </summary>
		/// <param name="scriptBlock">Script block.</param>
		/// <param name="screenOutput">Screen output.</param>
		/// <returns>Record logging group info.</returns>
		private static object GetRecordLoggingGroupInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			// Unlike the equipment save, the first binding source's full name is passed through
			// without trimming. Further binding sources are ignored.
			if (!scriptBlock.TryGetValue("LoggingGroup", out BindingValue loggingGroupBindingValue))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "LoggingGroup", screenOutput);
			var bindingSources = loggingGroupBindingValue.BindingSources;

			if (bindingSources == null || bindingSources.Count == 0)
				throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);

			var loggingGroupBindingPath = bindingSources.First();
			var result = new
			{
				Chain = new[] { "Scripts", "Logging" },
				Function = new { Name = "Record", objectFullName = loggingGroupBindingPath.ObjectFullName },
				ProcessImage = "DataLogging"
			};
			return result;
		}
		/// <summary>
		/// Gets the info for export log data operation.
		/// </summary>
		/// <param name="scriptBlock">Propert object.</param>
		/// <param name="screenOutput">Screen output object.</param>
		/// <returns>Export log data operation info.</returns>
		private static object GetExportLogDataInfo(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			// Checks run in this order: LoggingGroup, ExportLatestData, AppendToExistingFile, then
			// the binding sources. The first failure decides which exception is thrown.
			if (!scriptBlock.TryGetValue("LoggingGroup", out BindingValue loggingGroupBindingValue))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "LoggingGroup", screenOutput);

			if (!scriptBlock.TryGetValue("ExportLatestData", out bool exportLatestData))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "ExportLatestData", screenOutput);

			if (!scriptBlock.TryGetValue("AppendToExistingFile", out bool appendToExistingFile))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "AppendToExistingFile", screenOutput);

			var bindingSources = loggingGroupBindingValue.BindingSources;
			if (bindingSources == null || bindingSources.Count == 0)
				throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);

			var loggingGroupBindingPath = bindingSources.First();
			var result = new
			{
				Chain = new[] { "Scripts", "Export" },
				Function = new
				{
					Name = "Start",
					orgName = "Logging",
					orgObjectFullName = loggingGroupBindingPath.ObjectFullName,
					appendToExistingFile,
					pLatest = exportLatestData
				},
				ProcessImage = "ExportLogdata"
			};
			return result;
		}

		/// <summary>
		/// Gets the info for clear opertation log operation.
		/// </summary>
		/// <returns>Clear operation log info.</returns>
		private static object GetClearOperationLogInfo()
		{
			// Reads no block properties, so every call yields the same constant descriptor.
			var result = new
			{
				Chain = new[] { "Scripts", "OperationLog" },
				Function = new { Name = "clearLog" },
				ProcessImage = "OperationLogData"
			};
			return result;
		}

		/// <summary>
		/// Gets the info for log custom message operation.
		/// </summary>
		/// <param name="scriptBlock">Property object.</param>
		/// <param name="scriptName">Script name.</param>
		/// <param name="screenOutput">Screen output object.</param>
		/// <returns>Log custom message operation info.</returns>
		private async Task<object> GetLogCustomMessageInfoAsync(ScriptBlock scriptBlock, string scriptName,
			ScreenOutput screenOutput)
		{
			// The message text is whatever value info the block attached to Message resolves to,
			// and it is passed as the addCustomLog value.
			var messageValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
				_scriptGeneratorFactory, scriptBlock, scriptName, "Message", screenOutput).ConfigureAwait(false));
			var result = new
			{
				Chain = new[] { "Scripts", "OperationLog" },
				Function = new { Name = "addCustomLog", value = messageValueInfo },
				ProcessImage = "OperationLogData"
			};
			return result;
		}

		/// <summary>
		/// Gets the info for export operation log operation.
		/// </summary>
		/// <param name="scriptBlock">Script block.</param>
		/// <param name="screenOutput">Screen output.</param>
		/// <returns>Export operation log operation info.</returns>
		private static object GetExportOperationLogInfo(ScriptBlock scriptBlock, ScreenOutput screenOutput)
		{
			if (!scriptBlock.TryGetValue("ExportOption", out string exportOption))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "ExportOption", screenOutput);

			// Only the exact string "Append" turns on appending. Any other ExportOption gives
			// false.
			var appendToExistingFile = exportOption == "Append";

			var result = new
			{
				Chain = new[] { "Scripts", "Export" },
				Function = new { Name = "Start", orgName = "OperationLog", appendToExistingFile },
				ProcessImage = "OperationLogData"
			};
			return result;
		}

		/// <summary>
		/// Gets the info for alarm group operation.
		/// </summary>
		/// <param name="scriptBlock">Script block.</param>
		/// <param name="screenOutput">Screen output.</param>
		/// <returns>Alarm group operation info.</returns>
		private async Task<object> GetAlarmGroupOperationInfoAsync(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			// AlarmGroup may be a binding, whose first source's full name is used, or a plain
			// string. The binding form is tried first, and only when neither form is present does
			// the method throw.
			string alarmGroup;
			if (scriptBlock.TryGetValue("AlarmGroup", out BindingValue alarmGroupBindingValue))
			{
				var bindingSources = alarmGroupBindingValue.BindingSources;
				if (bindingSources == null || bindingSources.Count == 0)
					throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);

				alarmGroup = bindingSources.First().ObjectFullName;
			}
			else if (scriptBlock.TryGetValue("AlarmGroup", out string textValue))
				alarmGroup = textValue;
			else
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "AlarmGroup", screenOutput);

			if (!scriptBlock.TryGetValue("AcknowledgementType", out string ackType))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "AcknowledgementType", screenOutput);

			// "Acknowledge" is shortened to "Ack", and every other acknowledgement type is passed
			// through unchanged.
			if (ackType == "Acknowledge")
				ackType = "Ack";

			// A dictionary is used instead of an anonymous type because the Group and ShowAgain
			// entries are added only in some cases.
			var methodDictionary = new Dictionary<string, object>
			{
				{ "Name", ackType }
			};

			// Ordinal, case-sensitive comparisons. "SystemErrorGroup" is renamed to "SystemError",
			// and "All" adds no Group entry. For example, group "All" with type "Acknowledge"
			// gives Function { Name = "Ack" }.
			if (alarmGroup.Equals("SystemErrorGroup", StringComparison.Ordinal))
				alarmGroup = "SystemError";

			if (!alarmGroup.Equals("All", StringComparison.Ordinal))
				methodDictionary.Add("Group", alarmGroup);

			// ShowAgain is added only when the cache lists ShowAlarmMode for this block. If it is
			// listed but unreadable, the method throws.
			var showAgainAvailable = await IsPropertyAvailableAsync(scriptBlock, "ShowAlarmMode").ConfigureAwait(false);
			if (!showAgainAvailable)
			{
				var noShowAgain = new
				{
					Chain = new[] { "Scripts", "Alarm" },
					Function = methodDictionary,
					ProcessImage = "Alarm Group"
				};
				return noShowAgain;
			}

			if (!scriptBlock.TryGetValue("ShowAlarmMode", out string showAlarmMode))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "ShowAlarmMode", screenOutput);
			methodDictionary.Add("ShowAgain", showAlarmMode);
			var function = new
			{
				Chain = new[] { "Scripts", "Alarm" },
				Function = methodDictionary,
				ProcessImage = "Alarm Group"
			};
			return function;
		}

		/// <summary>
		/// Gets the info for alarm summary operation.
		/// </summary>
		/// <param name="scriptBlock">Script Block.</param>
		/// <param name="screenOutput">Screen Output.</param>
		/// <returns>Alarm summary operation info.</returns>
		private async Task<object> GetAlarmSummaryOperationInfoAsync(PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			// Both properties are required before the binding sources are inspected. The chain
			// targets the container named by the first binding source's full name.
			if (!scriptBlock.TryGetValue("AlarmSummary", out BindingValue alarmSummaryBindingValue))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "AlarmSummary", screenOutput);
			if (!scriptBlock.TryGetValue("AcknowledgementType", out string ackType))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "AcknowledgementType", screenOutput);

			var bindingSources = alarmSummaryBindingValue.BindingSources;
			if (bindingSources == null || bindingSources.Count == 0)
				throw CodeGenerationExceptionHelper.CreateBindingSourceCannotBeNullOrEmptyException(scriptBlock as ScriptBlock, screenOutput);

			var bindingSource = bindingSources.First();

			var showAgainAvailable = await IsPropertyAvailableAsync(scriptBlock, "ShowAlarmMode").ConfigureAwait(false);
			// The same "Acknowledge" to "Ack" rename as the alarm group path.
			if (ackType == "Acknowledge")
				ackType = "Ack";
			if (!showAgainAvailable)
			{
				var noShowAgain = new
				{
					Chain = new[] { "Container", bindingSource.ObjectFullName },
					Function = new { Name = ackType },
					ProcessImage = "Alarm Summary"
				};
				return noShowAgain;
			}

			// Reached only when the cache lists ShowAlarmMode, so an unreadable value here throws
			// instead of omitting ShowAgain.
			if (!scriptBlock.TryGetValue("ShowAlarmMode", out string showAlarmMode))
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "ShowAlarmMode", screenOutput);

			var showAgain = new
			{
				Chain = new[] { "Container", bindingSource.ObjectFullName },
				Function = new { Name = ackType, ShowAgain = showAlarmMode },
				ProcessImage = "Alarm Summary"
			};
			return showAgain;
		}

		/// <summary>
		/// Checks whether the property is available.
		/// </summary>
		/// <param name="scriptBlock">Property object.</param>
		/// <param name="propertyName">Property name to be checked for.</param>
		/// <returns>True if property is available else false.</returns>
		private async Task<bool> IsPropertyAvailableAsync(PropertyObject scriptBlock, string propertyName)
		{
			// Every call queries the cache again, keyed by the HmiFunctionsOperation object type,
			// the block's SubType and UniqueId, and the screen id. The answer is true only if the
			// returned names contain propertyName.
			var availablePropertyNames = await _propertyValueCache
				.GetAvailablePropertyNamesAsync(ObjectType.HmiFunctionsOperation, scriptBlock.SubType, scriptBlock.UniqueId, _screenId)
				.ConfigureAwait(false);
			return availablePropertyNames.Contains(propertyName);
		}

		#endregion
	}
}
