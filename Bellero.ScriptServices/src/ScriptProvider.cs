using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bellero.ScriptServices.Core;
using Bellero.ScriptServices.Interfaces;
using Bellero.ScriptServices.Interfaces.Services;
using MoonSharp.Interpreter;

namespace Bellero.ScriptServices
{
    /// <summary>
    /// The program's script engine: one Lua environment whose globals come from the top-level .lua files of
    /// <see cref="FilePaths.CommonScriptsPath"/>, run once in file-name order when the provider starts. Script files
    /// run in that environment and give back the value they return; scripts call the .NET objects handed to them
    /// (methods with ':', properties, and names a type only knows through its string indexer).
    /// </summary>
    public sealed class ScriptProvider : IScriptProvider, IScriptTableFactory
    {
        private static readonly Lazy<ScriptProvider> LazyInstance =
            new Lazy<ScriptProvider>(() => new ScriptProvider(FilePaths.CommonScriptsPath));

        private readonly Script _script;

        /// <summary>
        /// Compiled script files by full path.
        /// </summary>
        private readonly Dictionary<string, DynValue> _compiledFiles = new Dictionary<string, DynValue>(StringComparer.Ordinal);

        static ScriptProvider()
        {
            ScriptValues.Configure();
        }

        /// <summary>
        /// Starts an engine whose globals come from the top-level .lua files of <paramref name="commonScriptsPath"/>;
        /// a missing folder gives an environment with the standard libraries only.
        /// </summary>
        internal ScriptProvider(string commonScriptsPath)
        {
            // The scripts draw and compute; they get no file or process access.
            _script = new Script(CoreModules.Preset_SoftSandbox);

            if (!Directory.Exists(commonScriptsPath))
            {
                return;
            }

            lock (ScriptValues.Sync)
            {
                foreach (var file in Directory.EnumerateFiles(commonScriptsPath, "*.lua", SearchOption.TopDirectoryOnly)
                                              .OrderBy(f => f, StringComparer.Ordinal))
                {
                    _script.Call(Compile(file));
                }
            }
        }

        /// <summary>
        /// The engine of the program, started on first use.
        /// </summary>
        public static ScriptProvider Instance => LazyInstance.Value;

        public IScriptTable Get(string filePath, bool forceReload, bool keepCompiled)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            var fullPath = Path.GetFullPath(filePath);
            lock (ScriptValues.Sync)
            {
                if (forceReload || !_compiledFiles.TryGetValue(fullPath, out var chunk))
                {
                    chunk = Compile(fullPath);
                }

                if (keepCompiled)
                {
                    _compiledFiles[fullPath] = chunk;
                }
                else
                {
                    _compiledFiles.Remove(fullPath);
                }

                return ScriptTable.Create(_script, _script.Call(chunk));
            }
        }

        public IScriptTable GetGlobal(string name)
        {
            lock (ScriptValues.Sync)
            {
                var value = string.IsNullOrEmpty(name) ? DynValue.NewTable(_script.Globals) : _script.Globals.Get(name);
                return ScriptTable.Create(_script, value);
            }
        }

        public IScriptTable CreateTable()
        {
            lock (ScriptValues.Sync)
            {
                return new ScriptTable(_script, DynValue.NewTable(_script));
            }
        }

        public IScriptTable Wrap(object value)
        {
            if (value is IScriptTable scriptTable)
            {
                return scriptTable;
            }

            lock (ScriptValues.Sync)
            {
                return ScriptTable.Create(_script, ScriptValues.ToScript(_script, value));
            }
        }

        /// <summary>
        /// Compiles a file as a chunk of this engine's global environment, named by its path in error messages.
        /// </summary>
        private DynValue Compile(string filePath)
        {
            return _script.LoadString(File.ReadAllText(filePath), null, filePath);
        }
    }
}
