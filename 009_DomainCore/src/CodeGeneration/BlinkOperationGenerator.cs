/*
 * Builds the code-generation model for a blink script block. It returns a fixed script and file
 * name pair, plus an action that either starts a two-color blink or stops one on a target value.
 * The action path resolves the block's "Target" attachment through CodeGeneratorHelper into a
 * ValueBlockActionItem. The blink type given at construction then picks which builder shapes the
 * anonymous result. Both builders append "Color" and "Value" to the target item's property names
 * before asking CodeGeneratorHelper for its value-block info, so that info points at the target's
 * color value.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
	[SuppressMessage("ReSharper", "CA1812", Justification = "Instantiated by the Autofac Configuration")]
	internal class BlinkOperationGenerator : IScriptGenerator
	{
		private readonly IScriptService _scriptService;
		private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
		/// <summary>
		/// Chooses the action builder. Only "SetColorBlink" and "CancelBlink" are accepted; any
		/// other value, null included, is not rejected here but throws when GetActionInfoAsync
		/// runs.
		/// </summary>
		private readonly string _blinkType;

		public BlinkOperationGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory, string blinkType)
		{
			_scriptService = scriptService ?? throw new ArgumentNullException(nameof(scriptService));
			_scriptGeneratorFactory = scriptGeneratorFactory ?? throw new ArgumentNullException(nameof(scriptGeneratorFactory));
			_blinkType = blinkType;
		}

		public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			if (scriptBlock == null)
			{
				throw new ArgumentNullException(nameof(scriptBlock));
			}

			if (screenOutput == null)
			{
				throw new ArgumentNullException(nameof(screenOutput));
			}

			// Once both arguments are non-null, the same class and file name come back for every
			// block.
			return Task.FromResult((object)new { ClassName = "Blink", FileName = "Blink" });
		}

		/// <summary>
		/// The arguments are checked in this non-async method, so a null throws straight to the
		/// caller instead of faulting the returned task; the work then continues in the async
		/// helper.
		/// </summary>
		public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			if (scriptBlock == null)
			{
				throw new ArgumentNullException(nameof(scriptBlock));
			}

			if (screenOutput == null)
			{
				throw new ArgumentNullException(nameof(screenOutput));
			}

			return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
		}

		private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			// The `as` cast turns both a null result and an item of another type into null, which
			// the next check reports as a code-generation error against this block.
			var targetValueActionItem = await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService, _scriptGeneratorFactory, scriptBlock, scriptName, "Target", screenOutput).ConfigureAwait(false) as ValueBlockActionItem;

			if (targetValueActionItem == null)
			{
				throw CodeGenerationExceptionHelper.CreateException("targetObjectActionInfo is not of the expected type", scriptBlock, screenOutput);
			}

			switch (_blinkType)
			{
				case "SetColorBlink":
					return GetColorBlinkOperationInfo(targetValueActionItem, scriptBlock, screenOutput);

				case "CancelBlink":
					return GetCancelBlinkOperationInfo(targetValueActionItem, scriptBlock, screenOutput);

				default:
					throw CodeGenerationExceptionHelper.CreateException("Not a valid Blink Operation. Blink Type: " + _blinkType, scriptBlock, screenOutput);
			}
		}

		private static object GetColorBlinkOperationInfo(ValueBlockActionItem targetValueActionItem, PropertyObject scriptBlock, ScreenOutput screenOutput)
		{
			// A missing colour falls back to 0, whereas Speed is required. For example, a block
			// with Color1 and Speed "Low" but no Color2 yields SecondColor 0 and the IntLow
			// constant.
			var firstColor = PropertyObjectExtensions.GetValueOrDefault<int>(scriptBlock, "Color1.Value", 0);
			var secondColor = PropertyObjectExtensions.GetValueOrDefault<int>(scriptBlock, "Color2.Value", 0);

			if (!scriptBlock.TryGetValue("Speed", out string speed))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock as ScriptBlock, "Speed", screenOutput);
			}

			var intSpeed = GetIntegerColorBlinkSpeedEquivalent(speed);

			if (targetValueActionItem.PropertyNames == null)
			{
				throw CodeGenerationExceptionHelper.CreateException("PropertyNames collection cannot be null", scriptBlock as ScriptBlock, screenOutput);
			}

			// These names must be added before GetValueBlockInfo reads the item below, since the
			// value-block info is built from this list on the shared target item.
			targetValueActionItem.PropertyNames.Add("Color");
			targetValueActionItem.PropertyNames.Add("Value");

			return new
			{
				PathParts = new[] { "Scripts", "Blink" },
				Action = new { FunctionName = "Start", ValueBlockInfo = CodeGeneratorHelper.GetValueBlockInfo(targetValueActionItem), FirstColor = firstColor, SecondColor = secondColor, Speed = intSpeed },
				OperationType = "Color Blink"
			};
		}

		/// <summary>
		/// Maps the block's speed name to its ScriptBlockConstants integer. The match is exact and
		/// case-sensitive, and any other name throws InvalidOperationException rather than a
		/// code-generation exception.
		/// </summary>
		private static int GetIntegerColorBlinkSpeedEquivalent(string speedType)
		{
			switch (speedType)
			{
				case "High":
					return ScriptBlockConstants.BlinkOperation.IntHigh;

				case "HighMedium":
					return ScriptBlockConstants.BlinkOperation.IntHighMedium;

				case "Medium":
					return ScriptBlockConstants.BlinkOperation.IntMedium;

				case "MediumLow":
					return ScriptBlockConstants.BlinkOperation.IntMediumLow;

				case "Low":
					return ScriptBlockConstants.BlinkOperation.IntLow;

				default:
					throw new InvalidOperationException("Not a valid speed type");
			}
		}

		/// <summary>
		/// Uses the same target path as the start action but calls "Stop" with no colours or speed,
		/// so the block needs no Speed or Color properties.
		/// </summary>
		private static object GetCancelBlinkOperationInfo(ValueBlockActionItem targetValueActionItem, ScriptBlock scriptBlock, ScreenOutput screenOutput)
		{
			if (targetValueActionItem.PropertyNames == null)
			{
				throw CodeGenerationExceptionHelper.CreateException("PropertyNames collection cannot be null", scriptBlock, screenOutput);
			}

			targetValueActionItem.PropertyNames.Add("Color");
			targetValueActionItem.PropertyNames.Add("Value");

			return new
			{
				PathParts = new[] { "Scripts", "Blink" },
				Action = new { FunctionName = "Stop", ValueBlockInfo = CodeGeneratorHelper.GetValueBlockInfo(targetValueActionItem) },
				OperationType = "Cancel Blink"
			};
		}
	}
}
