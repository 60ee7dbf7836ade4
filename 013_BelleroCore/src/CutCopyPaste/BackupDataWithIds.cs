/*
 * Backup data that also carries the Guid ids of the objects it covers.
 */
using System;
using System.Collections.Generic;

namespace Bellero.Core.CutCopyPaste
{
    public abstract class BackupDataWithIds : BackupData
    {
        public abstract ICollection<Guid> Ids { get; set; }
        
    }
}
