namespace Domain.Core.ValidationSystem
{
    /// <summary>
    /// Condition checker for device address properties, whose choices come from the device address
    /// choice selector.
    /// </summary>
    public interface IDeviceAddressConditionChecker : IConditionChecker
    {
    }
}
