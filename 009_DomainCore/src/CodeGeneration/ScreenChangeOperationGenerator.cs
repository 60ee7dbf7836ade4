using System;
using System.Threading.Tasks;
using Domain.Core.PropertySystem;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
	/// <summary>
	/// Screen change operation generator.
	/// </summary>
	internal class ScreenChangeOperationGenerator : IScriptGenerator
	{
		#region Private fields
		private readonly IScriptService _scriptService;
		private readonly ScriptGeneratorFactory _scriptGeneratorFactory;
		private readonly string _screenChangeType;
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ScreenChangeOperationGenerator"/> class.
		/// </summary>
		/// <param name="scriptService">The script service.</param>
		/// <param name="scriptGeneratorFactory">The script generator factory.</param>
		/// <param name="screenChangeType">Type of screen change.</param>
		public ScreenChangeOperationGenerator(IScriptService scriptService, ScriptGeneratorFactory scriptGeneratorFactory, string screenChangeType)
		{
			_scriptService = scriptService ?? throw new ArgumentNullException(nameof(scriptService));
			_scriptGeneratorFactory = scriptGeneratorFactory ?? throw new ArgumentNullException(nameof(scriptGeneratorFactory));
			_screenChangeType = screenChangeType;
		}

		#endregion
		#region IScriptGenerator members
		/// <inheritdoc />
		public Task<object> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			if (scriptBlock == null) throw new ArgumentNullException(nameof(scriptBlock));
			if (screenOutput == null) throw new ArgumentNullException(nameof(screenOutput));
			// This comparison ignores case, but the action switch is case-sensitive. A value such
			// as "changescreen" gets ScreenChange script info and then throws in
			// GetActionInfoAsync.
			if (_screenChangeType.Equals("ChangeScreen", StringComparison.OrdinalIgnoreCase))
				return Task.FromResult<object>(new { ScriptName = "ScreenChange", Type = "ScreenChange" });
			// Every other value, including unknown types, is treated as a content change here, but
			// GetActionInfoAsync rejects unknown types.
			return Task.FromResult<object>(new { ScriptName = "ContentChange", Type = "ContentChange" });
		}

		/// <inheritdoc />
		public Task<object> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			if (scriptBlock == null) throw new ArgumentNullException(nameof(scriptBlock));
			if (screenOutput == null) throw new ArgumentNullException(nameof(screenOutput));
			return GetActionInfoInternalAsync(scriptBlock, scriptName, screenOutput);
		}

		private async Task<object> GetActionInfoInternalAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			object actionInfo;
			switch (_screenChangeType)
			{
				case "ChangeScreen":
					actionInfo = await GetScreenChangeInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
					break;
				case "ChangeContent":
					actionInfo = await GetContentChangeInfoAsync(scriptBlock, scriptName, screenOutput).ConfigureAwait(false);
					break;
				default:
					throw CodeGenerationExceptionHelper.CreateException(_screenChangeType + " is not a valid Screen Change Operation"
						, scriptBlock, screenOutput);
			}
			return actionInfo;
		}

		/// <summary>
		/// Gets the content change info.
		/// </summary>
		/// <param name="scriptBlock">The script block.</param>
		/// <param name="scriptName">Name of the script.</param>
		/// <param name="screenOutput">The screen output.</param>
		/// <returns>A task that represents the content change info.</returns>
		private async Task<object> GetContentChangeInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			// The content id comes from the block attached under "ContentId", so it can be a
			// computed value rather than a constant.
			var contentIdValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
					_scriptGeneratorFactory, scriptBlock, scriptName, "ContentId", screenOutput)
				.ConfigureAwait(false));
			var result = new
			{
				Chain = new[] { "Scripts", "ContentChange" },
				Function = new { Name = "setContentId", value = contentIdValueInfo },
				ProcessImage = "ContentChange"
			};
			return result;
		}

		/// <summary>
		/// Gets the screen change info.
		/// </summary>
		/// <param name="scriptBlock">The script block.</param>
		/// <param name="scriptName">Name of the script.</param>
		/// <param name="screenOutput">The screen output.</param>
		/// <returns>A task that represents the screen change info.</returns>
		private async Task<object> GetScreenChangeInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput)
		{
			// The target screen id comes from the block attached under "ScreenChangeId" and is
			// passed to setScreenId.
			var screenChangeIdValueInfo = CodeGeneratorHelper.GetValueInfoForAttachedBlock(await CodeGeneratorHelper.GetAttachedObjectInfoAsync(_scriptService,
					_scriptGeneratorFactory, scriptBlock, scriptName, "ScreenChangeId", screenOutput)
				.ConfigureAwait(false));
			var result = new
			{
				Chain = new[] { "Scripts", "ScreenChange" },
				Function = new { Name = "setScreenId", value = screenChangeIdValueInfo },
				ProcessImage = "ScreenChange"
			};
			return result;
		}
		#endregion
	}
}
