/*
 * Read-only holder for what a project conversion produced: the grouped changes, the bindings, the
 * legacy text script rename and block conversion information, the after-load migration items, and
 * whether the project was legacy.
 */
using System.Collections.Generic;
using Domain.Core.BindingSystem;
using Domain.Core.Common.Compatibility;

namespace Domain.Core.Common
{
    internal class ProjectConversionResult
    {
        /// <summary>
        /// Arguments are stored as given, with no null checks and no copies of the lists, so
        /// callers share the same collections.
        /// </summary>
        public ProjectConversionResult(
            GroupedChangeInfoCollection changes,
            IList<Binding> bindings,
            AllLegacyTextScriptRenameInfo allLegacyTextScriptRenameInfo,
            TextScriptToBlockConversionInfo legacyTextScriptToBlockConversionInfo,
            IList<IAfterLoadMigrationItem> afterLoadMigrationItems,
            bool isLegacyProject)
        {
            this.Changes = changes;
            this.Bindings = bindings;
            this.AllLegacyTextScriptRenameInfo = allLegacyTextScriptRenameInfo;
            this.LegacyTextScriptToBlockConversionInfo = legacyTextScriptToBlockConversionInfo;
            this.AfterLoadMigrationItems = afterLoadMigrationItems;
            this.IsLegacyProject = isLegacyProject;
        }

        public GroupedChangeInfoCollection Changes { get; }
        public IList<Binding> Bindings { get; }
        public AllLegacyTextScriptRenameInfo AllLegacyTextScriptRenameInfo { get; }
        public TextScriptToBlockConversionInfo LegacyTextScriptToBlockConversionInfo { get; }
        public IList<IAfterLoadMigrationItem> AfterLoadMigrationItems { get; }
        public bool IsLegacyProject { get; }
    }
}
