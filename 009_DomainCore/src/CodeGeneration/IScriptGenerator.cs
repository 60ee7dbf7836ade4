using System.Threading.Tasks;
using Domain.Core.Scripting;

namespace Domain.Core.CodeGeneration
{
    /// <summary>
    /// Represent a generator for trigger script and ExecuteFunctionTriggerAction script
    /// </summary>
    internal interface IScriptGenerator
    {
        /// <summary>
        /// Get info for ScriptBlock of trigger
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock of trigger</param>
        /// <param name="scriptName">Name of trigger</param>
        /// <param name="screenOutput">Screen Output</param>
        /// <returns>An awaitable task that will return dynamic object represent generated resource info</returns>
        Task<dynamic> GetScriptInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput);


        /// <summary>
        /// Get info for ScriptBlock of ExecuteFunctionTriggerAction.
        /// </summary>
        /// <param name="scriptBlock">ScriptBlock of action</param>
        /// <param name="scriptName">Name of action</param>
        /// <param name="screenOutput">Screen Output</param>
        /// <returns>An awaitable task that will return dynamic object represent generated resource info.</returns>
        Task<dynamic> GetActionInfoAsync(ScriptBlock scriptBlock, string scriptName, ScreenOutput screenOutput);
    }
}
