/*
 * Presents a PropertyObject as a collection of PropertyInfo entries. It combines entries stored in
 * the base collection with entries built on demand from the object's live properties. The
 * constructor seeds the base collection with UniqueId, Name, FullName and an object-metadata
 * entry. Lookups check these stored entries first and only then ask the PropertyObject, converting
 * what it finds through ToPropertyInfo. Derived classes can change the metadata, value and type
 * name through the three virtual hooks.
 */
using System;
using System.Collections.Generic;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem {
    public class PropertyInfoCollectionWrapper : PropertyInfoCollection, IPropertyObjectPropertyInfoCollection {
        #region IPropertyObjectPropertyInfoCollection

        PropertyObject IPropertyObjectPropertyInfoCollection.PropertyObject => PropertyObject;

        #endregion

        /// <summary>
        /// Required and never null; the constructor rejects null.
        /// </summary>
        protected PropertyObject PropertyObject { get; }

        public Guid? ScreenId { get; }

        public PropertyInfoCollectionWrapper( PropertyObject propertyObject, Guid? screenId = null ) {
            PropertyObject = propertyObject ?? throw new ArgumentNullException( nameof( propertyObject ) );
            ScreenId = screenId;
            // CreateMetadata is virtual and is called from this constructor, so an override runs
            // before the body of a derived class's constructor.
            AddDefaultProperties( propertyObject );
        }

        private void AddDefaultProperties( PropertyObject propertyObject ) {
            Add( new PropertyInfo( "UniqueId", this.PropertyObject.UniqueId, PrimitiveType.Guid ) );
            Add( new PropertyInfo( "Name", this.PropertyObject.Name, PrimitiveType.String ) );
            Add( new PropertyInfo( "FullName", this.PropertyObject.FullName, PrimitiveType.String ) );

            // Stores the metadata under the ObjectMetadata key with type String.
            SetValue( PropertyExtensions.ObjectMetadata, CreateMetadata( propertyObject ), PrimitiveType.String );
        }

        protected virtual ObjectMetadata CreateMetadata( PropertyObject propertyObject ) {
            return ObjectMetadata.FromPropertyObject( propertyObject, ScreenId );
        }

        #region PropertyInfoCollection

        /// <summary>
        /// Throws KeyNotFoundException when the object has no such property, and also when the
        /// property is neither single-valued nor a list, because ToPropertyInfo returns null for
        /// those.
        /// </summary>
        public override PropertyInfo this[String propertyFullName] {
            get {
                if ( base.TryGetValue( propertyFullName, out var value ) )
                    return value;

                var property = this.PropertyObject.GetProperty( propertyFullName );
                if ( property == null )
                    throw new KeyNotFoundException();

                value = ToPropertyInfo( property, propertyFullName );
                if ( value == null )
                    throw new KeyNotFoundException();

                return value;
            }
            // Writes only to the base collection and never to the PropertyObject.
            set => base[propertyFullName] = value;
        }

        public override Boolean Any() => ( this.PropertyObject.Properties.Count > 0 ) || ( ItemsCollection?.Count > 0 );

        public override Boolean ContainsKey( String propertyFullName ) => base.ContainsKey( propertyFullName ) || ( this.PropertyObject.GetProperty( propertyFullName ) != null );

        public override Boolean TryGetValue( String propertyFullName, out PropertyInfo propertyInfo ) {
            if ( base.TryGetValue( propertyFullName, out propertyInfo ) )
                return true;

            var property = this.PropertyObject.GetProperty( propertyFullName );
            propertyInfo = property != null ? ToPropertyInfo( property, propertyFullName ) : null;

            return propertyInfo != null;
        }

        /// <summary>
        /// Names that the object does not have fall through to the base collection. A list property
        /// is not replaced, and the method returns false. When a BindingValue replaces a value, it
        /// takes the old value as its fallback. If the old value was itself a binding, it takes
        /// that binding's fallback, so the plain value is kept.
        /// </summary>
        internal override Boolean ReplaceValueInternal( string propertyFullName, object value ) {
            var inputProperty = this.PropertyObject.GetProperty( propertyFullName );
            if ( inputProperty == null )
                return base.ReplaceValueInternal( propertyFullName, value );

            var singleValueProperty = inputProperty as ISingleValueProperty;
            if ( singleValueProperty == null )
                return false;

            var oldValue = inputProperty.GetValue();
            if ( value is BindingValue newBindingValue )
                newBindingValue.FallbackValue = oldValue is BindingValue oldBinding ? oldBinding.FallbackValue : oldValue;

            singleValueProperty.SetValue( value );

            return true;
        }

        /// <summary>
        /// A single value is passed through GetPropertyType, while a list is reported as an Int32
        /// holding its element count. Any other kind of property yields null, which callers treat
        /// as not found.
        /// </summary>
        private PropertyInfo ToPropertyInfo( IProperty property, String propertyFullName ) {
            String propertyType;
            object value;

            if ( property is ISingleValueProperty singleValueProperty ) {
                value = singleValueProperty.GetValue();
                propertyType = GetPropertyType( propertyFullName, property.Type );
            } else if ( property is IListProperty listProperty ) {
                propertyType = "Int32";
                value = listProperty.Count;
            } else {
                return null;
            }

            value = TransformValue( property, value );

            // The result property will always be of ISingleValueProperty
            return new PropertyInfo( propertyFullName, value, propertyType );
        }

        protected virtual object TransformValue( IProperty property, object value ) {
            return value;
        }

        protected virtual String GetPropertyType( String propertyFullName, String providedType ) {
            return providedType;
        }

        /// <summary>
        /// Yields the stored entries first, then every property of the object that converts to a
        /// PropertyInfo, using each property's own FullName as the key.
        /// </summary>
        public override IEnumerator<PropertyInfo> GetEnumerator() {
            foreach ( var item in Items )
                yield return item.Value;

            foreach ( var property in this.PropertyObject.EnumerateAllProperties() ) {
                var value = ToPropertyInfo( property, property.FullName );
                if ( value != null )
                    yield return value;
            }
        }

        #endregion
    }
}
