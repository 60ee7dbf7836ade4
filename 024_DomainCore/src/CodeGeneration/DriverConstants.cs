/*
 * Names for driver sections: plural, singular and a DriversW variant.
 */
namespace Domain.Core.CodeGeneration
{
    public static class DriverConstants
    {
        public const string Drivers = "Drivers";
        public const string Driver = "Driver";
        public const string DriversW = "DriversW";
    }
}
