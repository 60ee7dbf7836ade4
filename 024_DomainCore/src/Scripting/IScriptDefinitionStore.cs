/*
 * Lists script block definitions or finds one by block type and name.
 */
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.Scripting
{
    public interface IScriptDefinitionStore
    {
        ICollection<ScriptBlockDefinition> GetScriptDefinitions();

        ScriptBlockDefinition GetScriptDefinition(ScriptBlockType type, string name);
    }
}
