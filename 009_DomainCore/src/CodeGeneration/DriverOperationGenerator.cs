/*
 * Produces the code-generation model for an external-device script block: a fixed "Talviza" class
 * and file name, and an action that copies the block's Operation and PortType strings under the
 * "Scripts"/"Talviza" path. Both properties are required, and Operation is checked first; a
 * missing one raises a missing-property code-generation exception tied to the block.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Domain.Core.Common;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
	[SuppressMessage("ReSharper", "CA1812", Justification = "Instantiated by the Autofac Configuration")]
	internal class DriverOperationGenerator : IScriptGenerator
	{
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

			return Task.FromResult((object)new { ClassName = "Talviza", FileName = "Talviza" });
		}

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

			if (!scriptBlock.TryGetValue("Operation", out string operationType))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "Operation", screenOutput);
			}

			if (!scriptBlock.TryGetValue("PortType", out string portType))
			{
				throw CodeGenerationExceptionHelper.CreateMissingPropertyTypeException(scriptBlock, "PortType", screenOutput);
			}

			// The two strings are passed through unchanged, with no check of their values.
			return Task.FromResult((object)new { PathParts = new[] { "Scripts", "Talviza" }, Action = new { OperationType = operationType, PortType = portType }, OperationType = "ExternalDevice" });
		}
	}
}
