/*
 * Describes one property change for change listeners: the property name, store, screen, change
 * type and affected object ids, plus a success flag filled in after the change is attempted.
 */
using Domain.Core.Common;
using System;
using System.Collections.Generic;

namespace Bellero.Core
{
    public class PropertyChangeInfo
    {
        /// <summary>
        /// Shared instance with an empty name, a new StoreInfo, no screen, change type None and no
        /// object ids, sent when no specific change is described.
        /// </summary>
        public static readonly PropertyChangeInfo NoChange = new PropertyChangeInfo();
        private readonly Guid? _screenUniqueId;

        public PropertyChangeInfo(string propertyName, StoreInfo storeInfo, Guid? screenUniqueId, PropertyChangeType changeType)
        {
            // The property name and store are required; the screen id may be null.
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            StoreInfo = storeInfo ?? throw new ArgumentNullException(nameof(storeInfo));
            _screenUniqueId = screenUniqueId;
            ChangeType = changeType;
        }

        private PropertyChangeInfo()
        {
            // Replaces the list from the property initializer with an empty array for the NoChange
            // instance.
            ObjectUniqueIds = Array.Empty<Guid>();
            PropertyName = string.Empty;
            StoreInfo = new StoreInfo();
            _screenUniqueId = null;
            ChangeType = PropertyChangeType.None;
            Success = false;
        }

        public IList<Guid> ObjectUniqueIds { get; } = new List<Guid>();

        public string PropertyName { get; }

        public StoreInfo StoreInfo { get; }

        public Guid? ScreenUniqueId => _screenUniqueId;

        public PropertyChangeType ChangeType { get; }

        /// <summary>
        /// Starts false and is set once the change is known to have been applied.
        /// </summary>
        public bool Success { get; set; }
    }
}
