using System.Collections.Generic;

namespace Domain.Core.Scripting
{
#pragma warning disable CA1002
    /// <summary>
    /// Adds a collection of int indexes, fixed at construction, to the inherited restore switches.
    /// The reference is stored as given.
    /// </summary>
    public class SectionRestoreOptions : ScriptBlockRestoreOptions
    {
        public SectionRestoreOptions(ICollection<int> sectionIndexes)
        {
            SectionIndexes = sectionIndexes;
        }

        public ICollection<int> SectionIndexes { get; }
    }
#pragma warning restore CA1002
}
