/*
 * Supplies the DriverDefinition through a single parameterless method.
 */
namespace Domain.Core.PropertySystem
{
    internal interface IDriverDefinitionStore
    {
        DriverDefinition GetDrivers();
    }
}
