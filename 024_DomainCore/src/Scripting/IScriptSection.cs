/*
 * A section of script blocks with an index, a trigger block, extra info and a unique id.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.Scripting
{
    public interface IScriptSection : IReadOnlyList<ScriptBlock>
    {
        int Index { get; }

        ScriptBlock Trigger { get; }

        ScriptExtraInfo ExtraInfo { get; set; }

        Guid UniqueId { get; set; }
    }
}
