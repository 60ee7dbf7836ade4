/*
 * Lightweight descriptors that identify an object by type and Guid, with an optional sub-type name
 * and screen id; ObjectInfo adds a settable property collection. Constructors chain from fewest to
 * most arguments, each adding one value, so anything not passed stays null.
 */
using System;

namespace Domain.Core.Common
{
    public class ObjectInfoBase
    {
        #region pubic properties

        public ObjectType Type { get; }

        public string? SubTypeName { get; }

        public Guid UniqueId { get; }

    public Guid? ScreenUniqueId { get; }

    #endregion

    #region constructors and destructors

    /// <summary>
    /// SubTypeName and ScreenUniqueId stay null with this overload.
    /// </summary>
    public ObjectInfoBase(ObjectType type, Guid uniqueId)
        {
            Type = type;
            UniqueId = uniqueId;
        }

        public ObjectInfoBase(ObjectType type, string subTypeName, Guid uniqueId)
            : this(type, uniqueId)
        {
            SubTypeName = subTypeName;
        }

        public ObjectInfoBase(ObjectType type, string subTypeName, Guid uniqueId, Guid? screenUniqueId)
            : this(type, subTypeName, uniqueId)
        {
            ScreenUniqueId = screenUniqueId;
        }

        #endregion
    }

    /// <seealso cref="ObjectInfoBase" />
    public class ObjectInfo : ObjectInfoBase
    {
        #region pubic properties

        /// <summary>
        /// No constructor sets this, so it is null until assigned.
        /// </summary>
        public PropertyInfoCollection? Properties { get; set; }

        #endregion

        #region constructors and destructors

        public ObjectInfo(ObjectType type, Guid uniqueId)
            : base(type, uniqueId)
        {
        }

        public ObjectInfo(ObjectType type, string subTypeName, Guid uniqueId)
            : base(type, subTypeName, uniqueId)
        {
        }

        /// <summary>
        /// The screen id here is a non-nullable Guid, so instances built this way always have
        /// ScreenUniqueId set, possibly to Guid.Empty.
        /// </summary>
        public ObjectInfo(ObjectType type, string subTypeName, Guid uniqueId, Guid screenUniqueId)
            : base(type, subTypeName, uniqueId, screenUniqueId)
        {
        }

        #endregion
    }
}
