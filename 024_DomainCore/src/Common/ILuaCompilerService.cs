/*
 * Compiles a set of Lua files with the given CompilationOptions.
 */
using System.Collections.Generic;

namespace Domain.Core.Common
{
    public interface ILuaCompilerService
    {
        void Compile(IEnumerable<string> files, CompilationOptions compilationOptions);
    }
}
