using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;

namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Base of the properties that hold member properties (struct and list properties). The members
    /// are kept by name like the properties of a property object; each member added gets this
    /// property as its parent, so its full name is this property's full name plus its own name,
    /// e.g. "Brush.Color" or "Items[2]".
    /// </summary>
    [DebuggerDisplay("Name: {FullName}, Count: {Count}")]
    internal abstract class CollectionPropertyBase : PropertyCollection, IProperty
    {
        private string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionPropertyBase"/> class.
        /// </summary>
        /// <param name="propertyObject">Property Object.</param>
        /// <param name="name">The name of the property.</param>
        /// <param name="type">The type of the property.</param>
        /// <param name="properties">Member properties.</param>
        /// <param name="listStartIndex">The index the first list element is named with.</param>
        protected CollectionPropertyBase(PropertyObject propertyObject, string name, string type, IEnumerable<IProperty> properties, int listStartIndex)
            : base(propertyObject, properties, listStartIndex)
        {
            Name = name;
            Type = type ?? throw new ArgumentNullException(nameof(type));
        }

        /// <inheritdoc/>
        public string Name
        {
            get => _name;
            private set => _name = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <inheritdoc/>
        [IgnoreDataMember]
        public string FullName => Parent != null ? Parent.FullName.AppendPropertyName(Name) : Name;

        /// <inheritdoc/>
        public string Type { get; }

        /// <inheritdoc/>
        [IgnoreDataMember]
        public IProperty Parent { get; private set; }

        /// <inheritdoc/>
        [IgnoreDataMember]
        PropertyObject IProperty.ParentPropertyObject => PropertyObject;

        /// <inheritdoc/>
        [IgnoreDataMember]
        bool IProperty.IsAddedInCollection { get; set; }

        /// <summary>
        /// A collection property is default when every member property is default.
        /// </summary>
        public virtual bool IsDefault()
        {
            return this.All(p => p.IsDefault());
        }

        /// <summary>
        /// The value of a collection property is the property itself, so
        /// <c>GetValue("Brush")</c> returns the struct and <c>GetValue("Items")</c> the list.
        /// </summary>
        public object GetValue()
        {
            return this;
        }

        /// <summary>
        /// Restores the default value of every member property.
        /// </summary>
        public bool ResetValue()
        {
            // Every member is reset even when an earlier one reports false.
            var result = true;
            foreach (var property in this)
            {
                result &= property.ResetValue();
            }

            return result;
        }

        /// <summary>
        /// Delegates to the owner property object, like a single value property does.
        /// </summary>
        public object GetDefaultValue()
        {
            var propertyObject = PropertyObject;
            return propertyObject == null ? null : PropertyHelper.GetDefaultValue(propertyObject, FullName);
        }

        protected override void OnPropertyAdded(IProperty property)
        {
            property.SetParent(this, PropertyObject);
        }

        protected override void OnPropertyRemoved(IProperty property)
        {
            // A removed member keeps its owner object but is no longer under this property.
            property.SetParent(null, PropertyObject);
        }

        #region IProperty

        /// <inheritdoc />
        void IProperty.SetName(string name)
        {
            Name = name;
        }

        /// <inheritdoc />
        void IProperty.SetParent(IProperty parent, PropertyObject propertyObject)
        {
            Parent = parent;
            PropertyObject = propertyObject;

            // The members follow the owner object of their parent.
            foreach (var property in this)
            {
                property.SetParent(this, propertyObject);
            }
        }

        #endregion
    }
}
