namespace Domain.Core.Widgets
{
    /// <summary>
    /// An element that shows an address and may accept input for it.
    /// </summary>
    public interface IAddressSpecific
    {
        bool IsInputModeEnabled { get; set; }
    }
}
