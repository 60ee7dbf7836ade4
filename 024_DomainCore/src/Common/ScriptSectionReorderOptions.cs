/*
 * Carries a screen id together with the list of section index moves for that screen.
 */
using System;
using System.Collections.Generic;

namespace Domain.Core.Common
{
    public class ScriptSectionReorderOptions
    {
        public ScriptSectionReorderOptions(Guid screenId, IList<ScriptSectionIndexInfo> updatedSectionIndices)
        {
            this.ScreenId = screenId;
            // The caller's list reference is kept as is, so later edits to that list show through.
            this.UpdatedSectionIndices = updatedSectionIndices;
        }

        public Guid ScreenId { get; }

        public IList<ScriptSectionIndexInfo> UpdatedSectionIndices { get; }
    }
}
