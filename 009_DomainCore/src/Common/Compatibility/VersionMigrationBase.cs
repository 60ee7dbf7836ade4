/*
 * Base for per-version migration sets: subclasses supply the target version and register their
 * items in the constructor with AddMigration, and callers read them back through
 * GetMigrationItems.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Domain.Core.Common.Compatibility
{
    public abstract class VersionMigrationBase:IVersionMigration
    {
        private readonly IList<IMigrationItem> _migrations;

        protected VersionMigrationBase()
        {
            _migrations = new List<IMigrationItem>();
        }

        public abstract Version CompatibilityVersion { get; }

        public IReadOnlyCollection<IMigrationItem> GetMigrationItems()
        {
            // The wrapper is read-only for callers but still tracks the underlying list, so it
            // also reflects items added after the call.
            return new ReadOnlyCollection<IMigrationItem>(_migrations);
        }

        protected void AddMigration(IMigrationItem migration)
        {
            // Rejecting null here means GetMigrationItems never hands out a null item.
            if (migration == null) throw new ArgumentNullException(nameof(migration));
            _migrations.Add(migration);
        }
    }
}
