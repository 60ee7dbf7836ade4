namespace Domain.Core.PropertySystem
{
    /// <summary>
    /// Defines a property reader for driver properties.
    /// </summary>
    /// <seealso cref="PropertyDefinitionReader" />
    /// <seealso cref="Domain.Core.PropertySystem.IPropertyDefinitionReader" />
    internal interface IDriverPropertyDefinitionReader
    {
        /// <summary>
        /// Reads the driver type definitions from the given directory.
        /// </summary>
        IEnumerable<DriverTypeInformation> ReadDefinitions(string dir);

        /// <summary>
        /// Enum definitions collected by the reader, looked up by name.
        /// </summary>
        IDictionary<string, EnumDefinition> EnumDefinition { get; }
    }
}
