using System;
using System.Collections.Generic;

namespace Domain.Core.Scripting
{
    /// <summary>
    /// Lookup by id throws when the block is missing; use TryGetObject to get null instead.
    /// </summary>
    public interface IScriptSectionCollection : IReadOnlyList<IScriptSection>
    {
        /// <summary>
        /// Gets script block with UniqueObjectId
        /// </summary>
        /// <exception cref="KeyNotFoundException"></exception>
        ScriptBlock this[Guid objectId] { get; }

        /// <summary>
        /// Gets script block with objectId.
        /// returns null if not found.
        /// </summary>
        ScriptBlock TryGetObject(Guid objectId);

        /// <summary>
        /// Gives the section holding the object with this id.
        /// </summary>
        IScriptSection TryGetSection(Guid objectId);

        /// <summary>
        /// Goes through the blocks of every section.
        /// </summary>
        IEnumerable<ScriptBlock> EnumerateBlocks();
    }
}
