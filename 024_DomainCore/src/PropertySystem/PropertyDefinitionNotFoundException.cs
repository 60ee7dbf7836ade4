/*
 * Defines the exception raised when a property definition cannot be found, keeping the object
 * type, type name and property name next to a readable message. Constructors that take no custom
 * message build that message through FormatError, which picks one of three wordings depending on
 * which parts are known. All three values are written to and read back from SerializationInfo
 * under fixed keys, so the fields survive serialization of the exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Domain.Core.Common;

namespace Domain.Core.PropertySystem {
    [Serializable]
    public class PropertyDefinitionNotFoundException : Exception {
        public ObjectType? ObjectType { get; }
        public String TypeName { get; }
        public String PropertyName { get; }

        /// <summary>
        /// Only the property name is known here, so ObjectType and TypeName stay null.
        /// </summary>
        public PropertyDefinitionNotFoundException( String propertyName )
            : base( FormatError( null, null, propertyName ) ) {
            this.PropertyName = propertyName;
        }

        public PropertyDefinitionNotFoundException( String propertyName, String message )
            : base( message ) {
            this.PropertyName = propertyName;
        }

        public PropertyDefinitionNotFoundException( ObjectType objectType, String typeName, String propertyName )
            : base( FormatError( objectType, typeName, propertyName ) ) {
            this.ObjectType = objectType;
            this.TypeName = typeName;
            this.PropertyName = propertyName;
        }

        /// <summary>
        /// With no object type the type name is ignored. For example, objectType Screen, typeName
        /// "" and propertyName "Left" give "'Screen' does not have a property with name 'Left'.",
        /// while typeName "Main" gives "'Screen.Main' does not have a property with name 'Left'."
        /// </summary>
        private static String FormatError( ObjectType? objectType, String typeName, String propertyName ) {
            if ( objectType == null )
                return "Property '" + propertyName + "' not found.";

            return String.IsNullOrEmpty( typeName )
                ? String.Format( "'{0}' does not have a property with name '{1}'.", objectType, propertyName )
                : String.Format( "'{0}.{1}' does not have a property with name '{2}'.", objectType, typeName, propertyName );
        }

        [ExcludeFromCodeCoverage]
        protected PropertyDefinitionNotFoundException( SerializationInfo info, StreamingContext context )
            : base( info, context ) {
            if ( info == null )
                throw new ArgumentNullException( nameof( info ) );

            // The key names must match those written in GetObjectData.
            this.ObjectType = ( ObjectType? )info.GetValue( "ObjectType", typeof( ObjectType? ) );
            this.TypeName = info.GetString( "TypeName" );
            this.PropertyName = info.GetString( "PropertyName" );
        }

        public override void GetObjectData( SerializationInfo info, StreamingContext context ) {
            if ( info == null )
                throw new ArgumentNullException( "info" );

            info.AddValue( "ObjectType", this.ObjectType );
            info.AddValue( "TypeName", this.TypeName );
            info.AddValue( "PropertyName", this.PropertyName );

            // The base call adds the standard exception data alongside the three custom values.
            base.GetObjectData( info, context );
        }
    }
}
