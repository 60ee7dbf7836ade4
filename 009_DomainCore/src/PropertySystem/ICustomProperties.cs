namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Indicates a <see cref="PropertyObject"/> support custom properties, which are not defined in the property definition.
    /// </summary>
    public interface ICustomProperties
    {
        /// <summary>
        /// Stores values that are not in the property definition, keyed by name.
        /// </summary>
        void SetCustomPropertyValues(Dictionary<string, object> additionalData);
    }
}
