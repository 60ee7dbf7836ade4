using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.UserManagement
{
    /// <summary>
    /// The <see cref="UserGroup"/> class declares the privileges available
    /// to the <see cref="User"/>.
    /// </summary>
    [PropertyObjectChildren(nameof(Users))]
    public class UserGroup : PropertyObject
    {
        PropertyObjectCollectionWrapper<User> _childrenWrapper;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserGroup" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <exception cref="System.ArgumentNullException">name</exception>
        internal UserGroup(string name) : base(ObjectType.UserGroup, name:name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
        }

        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>
        /// The level.
        /// </value>
        public int Level
        {
            get => GetPropertyValue<int>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Gets or sets the remote access right.
        /// </summary>
        /// <value>
        /// The remote access right.
        /// </value>
        public RemoteAccessRight RemoteAccessRight
        {
            // The value is stored as an int, and any int casts to RemoteAccessRight, including
            // values that have no named member.
            get => (RemoteAccessRight) GetPropertyValue<int>();
            set => SetPropertyValue((int) value);
        }

        [DataMember]
        public long Order { get; set; }

        [DataMember]
        public ICollection<User> Users => _childrenWrapper ?? (_childrenWrapper = new PropertyObjectCollectionWrapper<User>(Children));
    }
}
