/*
 * Plain search data: a list of block id and source path pairs, plus a selected source path and
 * source type.
 */
using System.Collections.Generic;
using System;

namespace Bellero.Core.Events
{
    public class EditorSearchInfo
    {
        /// <summary>
        /// Starts as null, not as an empty list.
        /// </summary>
        public IList<BlockIdAndSourcePathInfo> SearchBlockIdsWithSelectedSourcePathInScreen { get; set; } = null;
        public string SelectedSourcePath { get; set; }
        public string SourceType { get; set; }
    }

    /// <summary>
    /// Immutable once constructed.
    /// </summary>
    public class BlockIdAndSourcePathInfo
    {
        public BlockIdAndSourcePathInfo(Guid blockId, string sourcePath)
        {
            BlockId = blockId;
            SourcePath = sourcePath;
        }

        public Guid BlockId { get; }
        public string SourcePath { get; }
    }
}
