using System;
using System.Collections.Generic;

using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.ScreenDesign
{
    /// <summary>
    ///     Represents a collection of <see cref="IChangeInfo" /> that also tracks the objects added and removed
    ///     by screen navigation changes.
    /// </summary>
    public class ScreenNavigationChangeInfoCollection : ChangeInfoCollection
    {
        private readonly Dictionary<Guid, PropertyObject> _addedObjects = new Dictionary<Guid, PropertyObject>();
        private readonly Dictionary<Guid, PropertyObject> _removedObject = new Dictionary<Guid, PropertyObject>();

        /// <summary>
        ///     Creates a new instance of <see cref="ScreenNavigationChangeInfoCollection"/>.
        /// </summary>
        /// <param name="storeInfo">The <see cref="StoreInfo"/> to which the changes are applied to.</param>
        /// <param name="screenUniqueId">Unique id of the screen.</param>
        public ScreenNavigationChangeInfoCollection(StoreInfo storeInfo, Guid? screenUniqueId) : base(storeInfo,
            screenUniqueId)
        {
        }

        /// <summary>
        ///     Gets or sets a value indicating whether to assign a new ID to the screen after restoration.
        /// </summary>
        public bool AssignNewId { get; set; }

        /// <summary>
        /// Contains string format of localized variables and scripts
        /// in which the localized variable and scripts will be restored as JSON
        /// </summary>
        public string? BackUpPathForLocalVariableAndScriptRestore { get; set; }


        /// <summary>
        ///     Retrieve the dictionary of added objects.
        /// </summary>
        /// <returns>The added objects keyed by their unique id.</returns>
        public IReadOnlyDictionary<Guid, PropertyObject> GetAddedObjects()
        {
            return _addedObjects;
        }

        /// <summary>
        ///     Retrieve the dictionary of removed objects.
        /// </summary>
        /// <returns>The removed objects keyed by their unique id.</returns>
        public IReadOnlyDictionary<Guid, PropertyObject> GetRemovedObjects()
        {
            return _removedObject;
        }

        /// <summary>
        ///     Adds Add or Remove <see cref="ChangeType"/> to this instance.
        /// </summary>
        /// <param name="changeType">The type of the change.</param>
        /// <param name="changeInfo">The change information.</param>
        /// <param name="propertyObject">The object that was added or removed.</param>
        /// <returns>This instance.</returns>
        internal ScreenNavigationChangeInfoCollection Add(ChangeType changeType, ChangeInfo changeInfo,
            PropertyObject propertyObject)
        {
            // Records the change in the base collection first, then tracks the object if it was
            // added or deleted.
            Add(changeType, changeInfo);
            switch (changeType)
            {
                case ChangeType.Add:
                    // Dictionary.Add throws if the same unique id is added twice. Change types
                    // other than Add and Delete are not tracked here.
                    _addedObjects.Add(propertyObject.UniqueId, propertyObject);
                    break;
                case ChangeType.Delete:
                    _removedObject.Add(propertyObject.UniqueId, propertyObject);
                    break;
            }

            return this;
        }

        /// <summary>
        /// Adds the Range of <see cref="ScreenNavigationChangeInfoCollection"/>.
        /// </summary>
        /// <param name="changes">The <see cref="ScreenNavigationChangeInfoCollection"/> whose change to be added.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="changes"/> is null.</exception>
        public void AddRange(ScreenNavigationChangeInfoCollection changes)
        {
            if (changes == null)
            {
                throw new ArgumentNullException(nameof(changes));
            }

            // Merges the tracked objects before the base changes; an id already present throws,
            // which can leave the merge partly done.
            foreach (KeyValuePair<Guid, PropertyObject> addChange in changes.GetAddedObjects())
            {
                _addedObjects.Add(addChange.Key, addChange.Value);
            }

            foreach (KeyValuePair<Guid, PropertyObject> removeChange in changes.GetRemovedObjects())
            {
                _removedObject.Add(removeChange.Key, removeChange.Value);
            }
            base.AddRange(changes);
        }

        /// <summary>
        /// Frozen so the shared Empty instance cannot be modified.
        /// </summary>
        private static ScreenNavigationChangeInfoCollection CreateEmpty()
        {
            var instance = new ScreenNavigationChangeInfoCollection(new StoreInfo(), null);
            instance.Freeze();
            return instance;
        }

        /// <summary>
        ///     Represents empty <see cref="ScreenNavigationChangeInfoCollection"/>.
        /// </summary>
        public static readonly ScreenNavigationChangeInfoCollection Empty = CreateEmpty();
    }
}
