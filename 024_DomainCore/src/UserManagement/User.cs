using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Domain.Core.UserManagement
{
    /// <summary>
    /// The <see cref="User"/> class represent a user in the system.
    /// <see cref="User"/> are spanned by the <see cref="UserGroup"/> class which is a
    /// a wrapper for a number of <see cref="User"/> and declares the privileges 
    /// available to the <see cref="User"/>.
    /// </summary>
    public class User : PropertyObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="User"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <exception cref="System.ArgumentNullException">name</exception>
        internal User(string name) : base(ObjectType.User, name:name)
        {
            // This check runs after the base constructor has already received the name.
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get => GetPropertyValue<string>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has hashed password.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has hashed password; otherwise, <c>false</c>.
        /// </value>
        public bool HasHashedPassword
        {
            get => GetPropertyValue<bool>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Gets or sets the last update.
        /// </summary>
        /// <value>
        /// The last update.
        /// </value>
        public DateTime LastUpdate
        {
            get => GetPropertyValue<DateTime>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password
        {
            get => GetPropertyValue<string>();
            set => SetPropertyValue(value);
        }

        /// <summary>
        /// This is a plain field that is not stored as a property value, so it is not kept in sync
        /// with GroupId.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// Gets or sets the UserGroup Id of the user.
        /// </summary>
        /// <value>
        /// User group id of the user.
        /// </value>
        public Guid GroupId
        {
            // Drives ParentIds, so a user always reports exactly one parent, which is the empty
            // Guid if no group has been set.
            get => GetPropertyValue<Guid>();
            set => SetPropertyValue(value);
        }

        [DataMember]
        public long Order { get; set; }

        /// <summary>
        /// Gets a list of parents including parent id.
        /// </summary>
        /// <seealso cref="PropertyObject.ParentIds"/>
        /// <value>
        /// The parent ids.
        /// </value>
        public override IList<Guid> ParentIds => new[] { GroupId };
    }
}
