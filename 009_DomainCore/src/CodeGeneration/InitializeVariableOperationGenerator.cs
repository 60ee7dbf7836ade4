/*
 * Produces fixed descriptors for variable initialization: the script name and type are both
 * "InitializeVariable", and the action calls SetInitialValues on Scripts/InitializeVariable.
 * Neither method reads the block or script name beyond checking the arguments for null.
 */
using System;
using System.Threading.Tasks;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
	/// <summary>
	/// To Generate Initialize Variable Operation
	/// </summary>
	internal class InitializeVariableOperationGenerator : IScriptGenerator
	{
		#region IScriptGenerator members
		/// <inheritdoc />
		public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			if (scriptBlock == null) throw new ArgumentNullException(nameof(scriptBlock));
			if (screenOutput == null) throw new ArgumentNullException(nameof(screenOutput));
			var result = new
			{
				ScriptName = "InitializeVariable",
				Type = "InitializeVariable"
			};
			// The result is already computed, so a completed task is returned without any
			// asynchronous work.
			return Task.FromResult<object>(result);
		}

		/// <inheritdoc />
		public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			if (scriptBlock == null) throw new ArgumentNullException(nameof(scriptBlock));
			if (screenOutput == null) throw new ArgumentNullException(nameof(screenOutput));
			var result = new
			{
				Chain = new[] { "Scripts", "InitializeVariable" },
				Function = new { Name = "SetInitialValues" },
				ProcessImage = "Initialize Variable"
			};
			return Task.FromResult<object>(result);
		}
		#endregion
	}
}
