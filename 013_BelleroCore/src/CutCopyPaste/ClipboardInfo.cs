/*
 * Describes one readable clipboard copy: its ClipboardData record, the path of the root backup
 * file, and a path for each extra per-type backup file.
 */
using System.Collections.Generic;
using Domain.Core.Common;

namespace Bellero.Core.CutCopyPaste
{
    public class ClipboardInfo
    {
        public ClipboardData ClipboardData { get; set; }
        public string ClipboardFilePath { get; set; }

        public IDictionary<ObjectType, string> ManifoldClipboardFilePaths { get; } = new Dictionary<ObjectType, string> { };
    }
}
