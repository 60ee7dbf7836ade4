using System;
using System.Collections.Generic;

namespace Domain.Core.Serialization
{
    /// <summary>
    /// Specifies options used to control the deserialization of <see cref="PropertySystem.PropertyObject"/>.
    /// </summary>
    public class PropertyObjectConverterOptions
    {
        #region Property deserialization handling

        /// <summary>
        /// Keys are compared with the default ordinal, case-sensitive string comparer, so "Text"
        /// and "text" are separate registrations.
        /// </summary>
        private readonly IDictionary<string, IDeserializationPropertyValueConverter> _deserializationConverters
            = new Dictionary<string, IDeserializationPropertyValueConverter>();

        /// <summary>
        /// Registers a property deserialization value converter for the specified property type.
        /// </summary>
        /// <param name="propertyType">The property type to use with this converter.</param>
        /// <param name="converter">The converter instance.</param>
        public void RegisterPropertyTypeDeserializationConverter(
            string propertyType, IDeserializationPropertyValueConverter converter)
        {
            // A null key would make the dictionary throw anyway; checking first gives the caller's
            // parameter name.
            if (propertyType == null) throw new ArgumentNullException(nameof(propertyType));

            // Registering the same property type again replaces the earlier converter rather than
            // throwing.
            _deserializationConverters[propertyType] = converter ?? throw new ArgumentNullException(nameof(converter));
        }

        /// <summary>
        /// Gets the <see cref="IDeserializationPropertyValueConverter"/>
        /// for the specified value type from the unified converter collection.
        /// </summary>
        /// <param name="propertyType">Property type to use with this converter.</param>
        public IDeserializationPropertyValueConverter GetPropertyTypeDeserializationConverter(string propertyType)
            => _deserializationConverters.TryGetValue(propertyType, out var result) ? result : null;
        #endregion
    }
}
