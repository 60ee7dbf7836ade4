/*
 * Data shapes for the editor's save messages. Type selects the operation, Data holds one
 * dictionary per section, and the index arrays describe deletions and moves.
 */
using System.Collections.Generic;

namespace Bellero.TextScriptAgent.MessageHandlers
{
    public class SaveDataInfo
    {
        public bool RefreshEditor { get; set; }
        public IList<Dictionary<string, object>> Data { get; set; }
        public int[] DeletedIndex { get; set; }

        public RearrangedIndexInfo[] RearrangedIndex { get; set; }

        public string Type { get; set; }
    }

    /// <summary>
    /// Pairs a section's current position with its target position for one move.
    /// </summary>
    public class RearrangedIndexInfo
    {
        public int OldIndex { get; set; }
        public int NewIndex { get; set; }
    }
}
