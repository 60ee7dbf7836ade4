using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Contains options that can be passed to <see cref="Store.Restore"/> and <see cref="Store.RestoreAsync"/>.
    /// </summary>
    public class PropertyObjectRestoreOptions
    {
        /// <summary>
        ///     Contains the backup of localized resources.
        /// </summary>
        public IDictionary<Guid, List<PropertyFileNameMap>> ResourceBackup { get; private set; } = new Dictionary<Guid, List<PropertyFileNameMap>>();

        /// <summary>
        ///     Gets or sets the path for backup of localized resources.
        /// </summary>
        public string? ResourceBackupPath { get; set; }

        /// <summary>
        ///     Contains the backup of object property.
        /// </summary>
        public IDictionary<string, object> ObjectBackup { get; private set; } = new Dictionary<string, object>();

        /// <summary>
        ///     Sets the backup of localized resources.
        /// </summary>
        /// <param name="backup">The backup of localized resources.</param>
        /// <returns><see cref="PropertyObjectRestoreOptions"/> with resource backup set.</returns>
        public PropertyObjectRestoreOptions WithResourcesBackup(IDictionary<Guid, List<PropertyFileNameMap>> backup)
        {
            ResourceBackup = backup ?? new Dictionary<Guid, List<PropertyFileNameMap>>();
            return this;
        }

        /// <summary>
        ///     Sets the backup of Object property.
        /// </summary>
        /// <param name="backup">The backup of object property.</param>
        /// <returns><see cref="PropertyObjectRestoreOptions"/> with object backup set.</returns>
        public PropertyObjectRestoreOptions WithObjectBackup(IDictionary<string, object> backup)
        {
            ObjectBackup = backup ?? new Dictionary<string, object>();
            return this;
        }
    }
}
