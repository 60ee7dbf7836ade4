using System.Collections.Generic;
using Domain.Core.Common;
using Domain.Core.PropertySystem;

namespace Bellero.Core.PropertyInspector
{
    /// <summary>
    /// Represents a property item context for numeric values.
    /// </summary>
    public class NumericValuePropertyEditorItemContext : PropertyEditorItemContext, INumericValuePropertyEditorItemContext
    {
        /// <summary>
        /// Gets the min value.
        /// </summary>
        /// <value>
        /// The min value.
        /// </value>
        public object MinValue { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericValuePropertyEditorItemContext"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="fullName">The full name.</param>
        /// <param name="type">The type.</param>
        /// <param name="propertyObjects">The property objects.</param>
        /// <param name="primaryPropertyDefinition">The primary property definition.</param>
        public NumericValuePropertyEditorItemContext( string name, string fullName, string type, IList<PropertyObject> propertyObjects, PropertyDefinition primaryPropertyDefinition )
            : base( name, fullName, type, propertyObjects, primaryPropertyDefinition )
        {
        }

        /// <summary>
        /// Checks and prepares the specified property object for work of this context.
        /// </summary>
        /// <param name="propertyObject">The property object.</param>
        /// <param name="editorContext">The editor context.</param>
        /// <param name="primaryObject">Indicated if the current <see cref="PropertyObject"/> is the primary one.</param>
        /// <remarks>Can be overridden by derived types.</remarks>
        /// <returns>
        /// True, if the specified object cannot be used in this context; otherwise, false.
        /// </returns>
        protected override bool CheckAndPrepareForObjectOverride( PropertyObject propertyObject, PropertyEditorContext editorContext, bool primaryObject )
        {
            // The minimum is gathered for each object as the context is prepared, so the primary
            // object must come first to seed it.
            SetMinValue( propertyObject, primaryObject, PrimitiveType );

            // An object whose property has no primitive type cannot be used by this context.
            return PrimitiveType != PrimitiveType.None;
        }

        /// <summary>
        /// Sets the min value.
        /// </summary>
        /// <param name="propertyObject">The property object.</param>
        /// <param name="primaryObject">Indicated if this property object is the primary one.</param>
        /// <param name="primitiveType">The type of the primitive.</param>
        protected void SetMinValue( PropertyObject propertyObject, bool primaryObject, PrimitiveType primitiveType )
        {
            if ( propertyObject == null )
            {
                throw new System.ArgumentNullException( nameof( propertyObject ) );
            }

            switch ( primitiveType )
            {
                case PrimitiveType.SByte:
                case PrimitiveType.Byte:
                case PrimitiveType.Int16:
                case PrimitiveType.Int32:
                case PrimitiveType.Int64:
                case PrimitiveType.UInt16:
                case PrimitiveType.UInt32:
                case PrimitiveType.UInt64:
                case PrimitiveType.Float:
                case PrimitiveType.Double:
                    break;
                default:
                    // Other types only get a minimum if their enum value lies above Decimal and no
                    // higher than 103.
                    if ( primitiveType <= PrimitiveType.Decimal || (int)primitiveType > 103 )
                    {
                        return;
                    }

                    break;
            }

            var value = propertyObject.GetValue( this.FullName );

            if ( value is BindingValue bindingValue )
            {
                // For a bound value the fallback value is used as the numeric value.
                value = bindingValue.FallbackValue;
            }

            // The primary object sets the minimum; each further object lowers it to the smaller of
            // the two.
            this.MinValue = primaryObject ? value : GetMinimum( value, this.MinValue, primitiveType );
        }

        private static object GetMinimum( object value1, object value2, PrimitiveType primitiveType )
        {
            // Once any object has no value, the combined minimum stays null for the rest.
            if ( value1 == null || value2 == null )
            {
                return null;
            }

            var min1 = PrimitiveValueConverter.TryConvert( primitiveType, value1 );
            var min2 = PrimitiveValueConverter.TryConvert( primitiveType, value2 );

            if ( min1 == null && min2 == null )
            {
                return null;
            }

            // A value that cannot convert makes the combined minimum unknown rather than ignoring
            // that object.
            if ( min1 == null || min2 == null )
            {
                return null;
            }

            // On a tie the earlier minimum is kept.
            return min1.CompareTo(min2) >= 0 ? min2 : min1;
        }
    }
}
