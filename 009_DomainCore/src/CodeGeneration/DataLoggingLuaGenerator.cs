/*
 * Builds the content of DataLogging.lua as one ScreenOutput that collects scripts, actions,
 * bindings and variables across all logging groups. GetDataLoggingLuaAsync loads the groups and
 * dispatches on ConditionType. Periodic groups get a numbered PeriodicTrigger script, Timeout and
 * StartLog actions calling Logging.Record and Logging.Start, and an Interlock binding.
 * Value-change groups get a ValueChanged action calling Record and, when the trigger variable is
 * bound, a ConditionTrigger script watching it. A single Logging script entry is appended after
 * every group is handled.
 */
using Bellero.Shared;
using Bellero.Shared.Extensions;
using Domain.Core.Common;
using Domain.Core.DataLoggingManagement;
using Domain.Core.PropertySystem;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using static Domain.Core.CodeGeneration.CodeGeneratorHelper;
using Condition = Domain.Core.DataLoggingManagement.Condition;
using ObjectType = Domain.Core.Common.ObjectType;

namespace Domain.Core.CodeGeneration
{
	internal class DataLoggingLuaGenerator : LuaCodeGenerator
	{
		private readonly ILoggingService _loggingService;

		public DataLoggingLuaGenerator(IServiceFactory serviceFactory, CodeGenerationContext context)
			: base(serviceFactory, context)
		{
			ILoggingService? loggingService = serviceFactory?.GetService<ILoggingService>();
			// If the service is not registered, construction fails with an ArgumentNull exception
			// that names the field.
			_loggingService = loggingService ?? throw Exceptions.ArgumentNull(nameof(_loggingService));
		}

		public override async Task<GenerationOutput> GenerateAsync(CancellationToken cancellationToken)
		{
			this.CodeGenerationContext.ProgressReporter.ReportProgress(ProgressEventArgs.Create("MSG_GENERATE_LOGGING_INFO"));
			string outputFilePath = CreateDirectoryAndGetOutputFilePath("DataLogging.lua");
			await GenerateAsyncInternal(outputFilePath).ConfigureAwait(false);
			return GenerationOutput.Success;
		}

		protected override async Task<LuaCodeGenerator.LuaData> GenerateLuaDataAsync()
		{
			return LuaData.Create(await GetDataLoggingLuaAsync().ConfigureAwait(false));
		}

		private async Task<ScreenOutput> GetDataLoggingLuaAsync()
		{
			var screenOutput = new ScreenOutput();
			var loggingGroups = await _loggingService.GetByFilterAsync<LoggingGroup>().ToListAsync().ConfigureAwait(false);

			foreach (LoggingGroup loggingGroup in loggingGroups)
			{
				// Groups with ConditionType.None add nothing, while any value outside the three
				// handled cases throws and aborts generation of the whole file.
				switch (loggingGroup.ConditionType)
				{
					case ConditionType.PeriodicTrigger:
						await UpdateActionContentForPeriodicTriggerAsync(loggingGroup, screenOutput).ConfigureAwait(false);
						break;
					case ConditionType.ValueChangeTrigger:
						await UpdateActionContentForValueChangeTriggerAsync(loggingGroup, screenOutput).ConfigureAwait(false);
						break;
					case ConditionType.None:
						break;
					default:
						throw new InvalidOperationException("Invalid Condition type");
				}
			}
			// Added last, so it does not affect the periodic trigger numbering; its name matches
			// the ["Scripts", "Logging"] path the handlers call.
			screenOutput.Scripts.Add(new { Name = "Logging", Type = "Logging" });
			return screenOutput;
		}

		private async Task UpdateActionContentForPeriodicTriggerAsync(LoggingGroup loggingGroup, ScreenOutput screenOutput)
		{
			// The number comes from the current script count, which includes earlier
			// ConditionTrigger scripts. For example, with two scripts already present this yields
			// PeriodicTrigger3. UpdateScriptsSection adds exactly one script right after, so names
			// stay distinct.
			string periodicTriggerName = "PeriodicTrigger" + (screenOutput.Scripts.Count + 1).ToString();

			UpdateScriptsSection(loggingGroup, screenOutput, periodicTriggerName);

			// True only for Hour, Minute and Second; Millisecond and any other unit give false.
			bool isIgnoreMilliseconds = IsIgnoreMilliseconds(loggingGroup);

			screenOutput.Actions.Add(new
			{
				Event = new { Object = new[] { "Scripts", periodicTriggerName }, Name = "Timeout" },
				Handlers = new[]{
					new
					{
						Object = new []{"Scripts", "Logging"},
						Method = new { Name = "Record", Argument = loggingGroup.Name, IgnoreMilliseconds = isIgnoreMilliseconds }
					}
				}
			});

			await UpdateBindingDataAsync(periodicTriggerName, loggingGroup, screenOutput).ConfigureAwait(false);

			screenOutput.Actions.Add(new
			{
				Event = new { Object = new[] { "Scripts", periodicTriggerName }, Name = "StartLog" },
				Handlers = new[]{
					new
					{
						Object = new []{"Scripts", "Logging"},
						Method = new { Name = "Start", Argument = loggingGroup.Name, IgnoreMilliseconds = isIgnoreMilliseconds }
					}
				}
			});
		}
		private async Task UpdateActionContentForValueChangeTriggerAsync(LoggingGroup loggingGroup, ScreenOutput screenOutput)
		{
			// Named by the group's Id, so the name does not depend on how many scripts exist,
			// unlike periodic trigger names.
			string conditionalTriggerName = $"ConditionTrigger{loggingGroup.Id}";

			// This action is added before, and independent of, whether the ConditionTrigger script
			// below is added.
			screenOutput.Actions.Add(new
			{
				Event = new { Object = new[] { "Scripts", conditionalTriggerName }, Name = "ValueChanged" },
				Handlers = new[]{
					new
					{
						Object= new []{"Scripts","Logging"},
						Method = new { Name = "Record", Argument = loggingGroup.Name }
					}
				}
			});

			await UpdateScriptsContentForTriggerVariableAsync(loggingGroup, conditionalTriggerName, screenOutput).ConfigureAwait(false);
		}

		private async Task UpdateScriptsContentForTriggerVariableAsync(LoggingGroup loggingGroup, string conditionalTriggerName, ScreenOutput screenOutput)
		{
			var triggerVariableProp = loggingGroup.Properties.FirstOrDefault(p => p.Name == "TriggerVariable");
			var propValue = triggerVariableProp?.GetValue();

			// A missing TriggerVariable property, or one holding a plain value, ends here without
			// adding a script.
			if (propValue is not BindingValue bindingValue)
			{
				return;
			}

			// Besides returning the names, this registers the source variable on the screen
			// output.
			var (objName, propName) = await FetchBindingSourceInfoAsync(screenOutput, bindingValue).ConfigureAwait(false);

			// Without a converter the script watches the variable directly and checks the bound
			// property name. With a converter the binding generator adds a binding point, and the
			// script checks that point's ResultValue instead.
			if (string.IsNullOrEmpty(bindingValue.ConverterName))
			{
				screenOutput.Scripts.Add(new
				{
					Name = conditionalTriggerName,
					Type = "ConditionTrigger",
					Variables = new[]{
						"Variables",
						objName
					},
					VariableProperty = "ValueChanged",
					Condition = new[] { propName },
					CheckType = new { Value = ConditionNameMapping[loggingGroup.Condition] }
				});
			}
			else
			{
				var bindingPoint = await this.CodeGenerationContext.BindingGenerator.AddBindingToScreenOutputAsync(triggerVariableProp!, loggingGroup, screenOutput).ConfigureAwait(false);
				// When the binding generator returns no binding point, no trigger script is added.
				if (bindingPoint is not null)
				{
					screenOutput.Scripts.Add(new
					{
						Name = conditionalTriggerName,
						Type = "ConditionTrigger",
						Variables = bindingPoint.Object,
						VariableProperty = "ValueChanged",
						Condition = new[] { "ResultValue" },
						CheckType = new { Value = ConditionNameMapping[loggingGroup.Condition] }
					});
				}
			}
		}

		/// <summary>
		/// Only the first binding source is used. It must have an ObjectId and be a Variable, or a
		/// code-generation exception is thrown. The property name defaults to "Value" when the
		/// source has none.
		/// </summary>
		private async Task<(string objName, string propName)> FetchBindingSourceInfoAsync(ScreenOutput screenOutput, BindingValue bindingValue)
		{
			var bindingSource = bindingValue.BindingSources;

			if (bindingSource == null || bindingSource.Count == 0)
			{
				throw CodeGenerationExceptionHelper.CreateException("BindingSource cannot be null or empty", screenOutput);
			}

			var singleBindingSource = bindingSource.First();
			var variableId = singleBindingSource.ObjectId ?? throw CodeGenerationExceptionHelper.CreateException("ObjectId of BindingSource cannot be null in code generation", screenOutput);
			if (singleBindingSource.ObjectType != ObjectType.Variable)
			{
				throw CodeGenerationExceptionHelper.CreateException($"BindingSource Object Type is not Variable. Actual Object Type: {singleBindingSource.ObjectType}", screenOutput);
			}

			var objectName = singleBindingSource.ObjectFullName;
			var propertyFullName = singleBindingSource.PropertyFullName ?? "Value";

			// Properties come from the generation context's cache; a null result throws
			// ObjectNotFoundException.
			var variable = await this.CodeGenerationContext.PropertyValueCache.GetPropertiesAsync(objectType: ObjectType.Variable, objectId: singleBindingSource.ObjectId.Value).ConfigureAwait(false) ?? throw new ObjectNotFoundException(singleBindingSource.ObjectId.Value, singleBindingSource.ObjectType);

			// The Id read from the cached properties, not the binding's ObjectId, is what goes
			// into VariableInfo.
			if (!variable.TryGetPropertyValue("Id", out long variableIdFromProperties))
			{
				throw CodeGenerationExceptionHelper.CreateException("Variable Id is not found", screenOutput);
			}

			if (!variable.TryGetPropertyValue("DataType", out string? dataTypeValue))
			{
				throw CodeGenerationExceptionHelper.CreateException("Variable DataType key is not found", screenOutput);
			}

			string dataType;
			// Upper-casing with the invariant culture keeps the parse independent of the machine's
			// culture.
			if (!dataTypeValue.ToUpper(CultureInfo.InvariantCulture).TryParseToEnum(out VariableTypes parsedVariableType))
			{
				// ARRAY and STRUCTURE are not variable types of their own, so they are derived from IsArray
				if (!variable.TryGetPropertyValue("IsArray", out bool isArray))
				{
					// A type that fails to parse and has no readable IsArray flag cannot be
					// classified, so generation stops.
					throw CodeGenerationExceptionHelper.CreateException("Variable IsArray property is not present or is not of the required type", screenOutput);
				}
				dataType = isArray ? "ARRAY" : "STRUCTURE";
			}
			else
			{
				dataType = parsedVariableType.ToString();
			}

			// Both parsed enum names and ARRAY/STRUCTURE must have an entry in this mapper, or an
			// exception is thrown.
			if (!VariableTypeHexValueMapper.TryGetValue(dataType, out var dataTypeHexValue))
			{
				throw CodeGenerationExceptionHelper.CreateException("Variable type not found in the Variable type mapper", screenOutput);
			}

			screenOutput.AddVariable(new VariableInfo(objectName!, variableIdFromProperties, dataTypeHexValue));
			return (objectName, propertyFullName);
		}

		/// <summary>
		/// When Interlock is not bound, its literal value goes into the script. When it is bound,
		/// the key is left out and UpdateBindingDataAsync adds the binding instead; dictionaries
		/// are used so the key can be omitted.
		/// </summary>
		private static void UpdateScriptsSection(LoggingGroup loggingGroup, ScreenOutput screenOutput, string periodicTriggerName)
		{
			var interval = GetPeriodInterval(loggingGroup);

			if (loggingGroup.GetProperty("Interlock")?.GetValue() is not BindingValue)
			{
				screenOutput.Scripts.Add(new Dictionary<string, object>
				{
					{ "Name", periodicTriggerName },
					{ "Type", "PeriodicTrigger" },
					{ "Interval", interval },
					{ "Interlock", loggingGroup.Interlock }
				});
			}
			else
			{
				screenOutput.Scripts.Add(new Dictionary<string, object>
				{
					{ "Name", periodicTriggerName },
					{ "Type", "PeriodicTrigger" },
					{ "Interval", interval }
				});
			}
		}

		/// <summary>
		/// The indexer throws KeyNotFoundException for any Condition value not listed here.
		/// </summary>
		private static readonly IDictionary<Condition, string> ConditionNameMapping = new Dictionary<Condition, string>()
		{
			{ Condition.On, "ON" },
			{ Condition.Off, "OFF" },
			{ Condition.OnChange, "OnChange" },
		};
		/// <summary>
		/// The parameter receives the periodic trigger name. A bound Interlock goes through the
		/// binding generator. Otherwise a TwoWay binding links Logging.&lt;group name&gt;.Interlock
		/// to that trigger script's Interlock, the value UpdateScriptsSection wrote.
		/// </summary>
		private async Task UpdateBindingDataAsync(string luaLoggingGroupName, PropertyObject loggingGroup, ScreenOutput screenOutput)
		{
			var interlockProp = loggingGroup.GetProperty("Interlock");
			if (interlockProp?.GetValue() is BindingValue)
			{
				await this.CodeGenerationContext.BindingGenerator.AddBindingToScreenOutputAsync(interlockProp!, loggingGroup, screenOutput).ConfigureAwait(false);
			}
			else
			{
				screenOutput.Bindings.Add(new BindingInfoItem
				{
					Target = new BindingPointItem
					{
						Object = new[] { "Logging" },
						Property = new List<object> { loggingGroup.Name, "Interlock" }
					},
					Source = new BindingPointItem
					{
						Object = new[] { "Scripts", luaLoggingGroupName },
						Property = new List<object> { "Interlock" }
					},
					Mode = "TwoWay"
				});
			}
		}

		/// <summary>
		/// Interval in milliseconds is the unit's base times Frequency. For example, Minute with
		/// Frequency 5 gives 60000 × 5 = 300000, and Millisecond uses steps of 100, so Frequency 3
		/// gives 300. An unknown unit gives 0. In an unchecked context, Hour wraps once Frequency
		/// exceeds 596 (597 × 3600000 is past int.MaxValue).
		/// </summary>
		private static int GetPeriodInterval(LoggingGroup loggingGroup)
		{
			// The initial 0 is what the default arm of the switch returns.
			var maxMilliSeconds = 0;
			var frequency = loggingGroup.Frequency;
			maxMilliSeconds = loggingGroup.Units switch
			{
				Unit.Second => 1000,
				Unit.Minute => 1000 * 60,
				Unit.Hour => 1000 * 60 * 60,
				Unit.Millisecond => 100,
				_ => maxMilliSeconds
			};
			return maxMilliSeconds * frequency;
		}

		private static bool IsIgnoreMilliseconds(LoggingGroup loggingGroup) => loggingGroup.Units switch
		{
			Unit.Hour or Unit.Minute or Unit.Second => true,
			_ => false
		};
	}
}
