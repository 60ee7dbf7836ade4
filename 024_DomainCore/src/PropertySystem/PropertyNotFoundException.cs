/*
 * Defines the exception raised when a named object lacks a requested property. It stores the
 * object and property names. When no custom message is supplied, the message comes from
 * FormatError. Both names are written to and read back from SerializationInfo under matching keys.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Domain.Core.PropertySystem {
    [Serializable]
    public class PropertyNotFoundException : Exception {
        public String ObjectName { get; }

        public String PropertyName { get; }

        public PropertyNotFoundException( String objectName, String propertyName )
            : base( FormatError( objectName, propertyName ) ) {
            this.ObjectName = objectName;
            this.PropertyName = propertyName;
        }

        /// <summary>
        /// The caller's message is used as it is; the names are still kept for callers that inspect
        /// them.
        /// </summary>
        public PropertyNotFoundException( String objectName, String propertyName, String message )
            : base( message ) {
            this.ObjectName = objectName;
            this.PropertyName = propertyName;
        }

        [ExcludeFromCodeCoverage]
        protected PropertyNotFoundException( SerializationInfo info, StreamingContext context )
            : base( info, context ) {
            if ( info == null )
                throw new ArgumentNullException( nameof( info ) );

            this.ObjectName = info.GetString( "ObjectName" );
            this.PropertyName = info.GetString( "PropertyName" );
        }

        /// <summary>
        /// For example, object "Pump1" and property "Speed" give "Object 'Pump1' does not have a
        /// property with name 'Speed'."
        /// </summary>
        private static String FormatError( String objectName, String propertyName ) {
            return "Object '" + objectName + "' does not have a property with name '" + propertyName + "'.";
        }

        public override void GetObjectData( SerializationInfo info, StreamingContext context ) {
            if ( info == null )
                throw new ArgumentNullException( nameof( info ) );

            info.AddValue( "ObjectName", this.ObjectName );
            info.AddValue( "PropertyName", this.PropertyName );

            base.GetObjectData( info, context );
        }
    }
}
