using Domain.Core.Common;
using System.Collections.Generic;

namespace Bellero.Core.CutCopyPaste
{
    public class PathBackupData : BackupData
    {
        public override ObjectType ObjectType { get; set; }
        public override Dictionary<string, string> Metadata { get; set; }

        /// <summary>
        /// This collection should be relative paths.
        /// </summary>
        public IList<string> Paths { get; set; }
    }
}
