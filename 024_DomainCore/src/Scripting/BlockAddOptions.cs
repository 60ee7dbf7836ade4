using System;
using System.Collections.Generic;

namespace Domain.Core.Scripting
{
#pragma warning disable CA1002
    /// <summary>
    /// Options used with <see cref="IScriptService.AddBlock(string, Domain.Core.Common.ScriptBlockType, string, BlockAddOptions)"/> method.
    /// </summary>
    public class BlockAddOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BlockAddOptions"/> class with default parameters.
        /// </summary>
        /// <param name="sectionIndex">The section index where to add the blocks.</param>
        /// <param name="addSection">Specifies whether to add a section if the <paramref name="sectionIndex"/> out of range.</param>
        public BlockAddOptions(int sectionIndex = -1, bool addSection = false)
        {
            // The default of -1 is the section index used when no index is given.
            SectionIndex = sectionIndex;
            AddSection = addSection;
        }

        /// <summary>
        /// Returns default options.
        /// </summary>
        /// <returns>The default <see cref="BlockAddOptions"/>.</returns>
        public static BlockAddOptions CreateDefault()
        {
            // Creates options with section index -1 and no section added.
            return new BlockAddOptions();
        }

        /// <summary>
        /// Gets or sets the section index where to add the blocks.
        /// </summary>
        public int SectionIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to add a section if the <see cref="SectionIndex"/> out of range.
        /// </summary>
        /// <remarks>
        /// If <see langword="false"/>, <see cref="IndexOutOfRangeException"/> is thrown if the <see cref="SectionIndex"/> out of range.
        /// </remarks>
        public bool AddSection { get; set; }

        /// <summary>
        /// Gets or sets the connections to be added, where the key is the old connection target id.
        /// </summary>
        public IReadOnlyDictionary<Guid, ScriptBlockConnection> ConnectionsToAdd { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to reassign the block id.
        /// </summary>
        public bool AssignNewIds { get; set; }

        /// <summary>
        /// Gets or sets the additional information to associate with the new section.
        /// </summary>
        public ScriptExtraInfo SectionExtraInfo { get; set; }
    }
#pragma warning restore CA1002
}
