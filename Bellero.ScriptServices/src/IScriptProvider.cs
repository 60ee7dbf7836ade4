using Bellero.ScriptServices.Interfaces;

namespace Bellero.ScriptServices
{
    /// <summary>
    /// Runs script files and reads the global environment of the script engine.
    /// </summary>
    public interface IScriptProvider
    {
        /// <summary>
        /// Runs the script file <paramref name="filePath"/> and gives the value it returns, or null when it returns
        /// nothing (or nil). Every call runs the file again, so each caller gets tables of its own.
        /// </summary>
        /// <param name="filePath">Path of the .lua file.</param>
        /// <param name="forceReload">Compile the file again even when a compiled copy is kept.</param>
        /// <param name="keepCompiled">Keep the compiled file for later calls.</param>
        IScriptTable Get(string filePath, bool forceReload, bool keepCompiled);

        /// <summary>
        /// The global <paramref name="name"/>, or the global environment itself for an empty name; null when the
        /// global is nil.
        /// </summary>
        IScriptTable GetGlobal(string name);
    }
}
